using System;
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>
	/// The pendant's fonts: the number is the size in points, a "b" marks bold.
	/// </summary>
	public class TpsFont
	{
		private const string Family = "Tahoma";

		public static readonly Font Font8b = new Font(Family, 8f, FontStyle.Bold);
		public static readonly Font Font10 = new Font(Family, 10f, FontStyle.Regular);
		public static readonly Font Font10b = new Font(Family, 10f, FontStyle.Bold);
		public static readonly Font Font11b = new Font(Family, 11f, FontStyle.Bold);
		public static readonly Font Font12b = new Font(Family, 12f, FontStyle.Bold);
		public static readonly Font Font13 = new Font(Family, 13f, FontStyle.Regular);
		public static readonly Font Font13b = new Font(Family, 13f, FontStyle.Bold);
		public static readonly Font Font14 = new Font(Family, 14f, FontStyle.Regular);
		public static readonly Font Font14b = new Font(Family, 14f, FontStyle.Bold);
		public static readonly Font Font16b = new Font(Family, 16f, FontStyle.Bold);
	}

	/// <summary>
	/// A pendant font named as in TpsFont ("Font12b"), for designer code.
	/// </summary>
	public class DesignerFont
	{
		private Font _font;

		/// <summary>
		/// The TpsFont field of that name.
		/// </summary>
		public DesignerFont(string name)
		{
			System.Reflection.FieldInfo fi = typeof(TpsFont).GetField(name);
			if(fi == null)
			{
				throw new ArgumentException("No pendant font " + name, "name");
			}
			_font = (Font)fi.GetValue(null);
		}

		/// <summary>
		/// The font.
		/// </summary>
		public Font Font
		{
			get { return _font; }
		}
	}
}
