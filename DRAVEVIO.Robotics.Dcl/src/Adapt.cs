using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics; 

namespace DRAVEVIO.Robotics.Dcl
{
	/**
	* @ingroup TAFDclBase
	* @brief abstract base calls. This class is not related to the MFC version of the class
	* It is intended not to be inherited to tap into the API, it is only intended to provide 
	* primitive services.
	*/
	internal abstract class Adapt
	{
		/**
		* @brief Sends trace data to DCL API Trace Output
		* @param msg Trace information.
		*/
		//-----------------------------------------------------------------------------
		[DllImport("AdaptBase.dll", EntryPoint="AdaptTrace", CharSet=CharSet.Unicode)]
		internal extern static void Trace(string msg);

		/// <summary>
		/// A private constructor on an abstract class means no type outside it can derive from it
		/// and it cannot be instantiated. Only the static Trace entry is usable.
		/// </summary>
		private Adapt()
		{
		}
	}
}
