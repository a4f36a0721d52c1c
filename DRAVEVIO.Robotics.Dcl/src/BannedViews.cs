using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Only the part of the name from "TpsView" onward is stored, lowercased. Example:
	/// "App.TpsViewMain" is stored as "tpsviewmain". "TpsView" itself must match case exactly. The
	/// list is not synchronized.
	/// </summary>
	public abstract class BannedViews 
	{					
		#region Member variables
		private static ArrayList _bannedViews = new ArrayList();
		#endregion Member variables

		public static bool IsBanned(string view)
		{
			bool ret = false;
			int index = view.IndexOf("TpsView"); // view substring starts at TpsView in the full string
            
			if (index >= 0)
			{
				string l_view = view.Substring(index).ToLower();

				foreach (string v in _bannedViews)
				{
					if (v == l_view)
					{
						ret = true;
						break;
					}
				}
			}
			return ret;	
		}

		public static void Add(string view)
		{
			int index = view.IndexOf("TpsView"); // view substring starts at TpsView in the full string
			
			if (index >= 0)
			{
				string l_view = view.Substring(index).ToLower();

				// Keeps the list free of duplicates.
				if (!IsBanned(view))
				{
					_bannedViews.Add(l_view);
				}
			}
		}
	}
}
