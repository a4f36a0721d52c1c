namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using System.Collections;
	using System.Text;
	using DRAVEVIO.Robotics.VirtualController;

	/// <summary>Kinds of values that calibration methods pass. Names spelled two ways have equal values.</summary>
	public enum RapidDataType
	{
		NUM = 0,
		Num = NUM,
		String = 1,
		STRING = String,
		POS = 2,
		ORIENT = 3,
		POSE = 4,
		Pose = POSE,
		ROBTARGET = 5,
		robTarget = ROBTARGET,
		ARRAY = 6,
		multiPose = 7,
		Method = 8
	}

	public class RapidDataDefinition
	{
		/// <summary>DRAVEVIO writes a part back as it was read (whitespace kept); Value gives the bare value. Equal values.</summary>
		public enum RapidDataFormat
		{
			DRAVEVIO = 0,
			Value = DRAVEVIO
		}
	}

	public class RapidDataConverter
	{
		/// <summary>One top-level part of a RAPID value.</summary>
		public class FormatDataSupport
		{
			private string _before = string.Empty;
			private string _after = string.Empty;
			private string _text;

			public FormatDataSupport(string part, bool keepFormat)
			{
				_text = part.Trim();
				if (keepFormat)
				{
					_before = part.Substring(0, part.Length - part.TrimStart().Length);
					_after = part.Substring(part.TrimEnd().Length);
				}
			}

			public string Text
			{
				get { return _text; }
				set { _text = value; }
			}

			public string ToString(RapidDataDefinition.RapidDataFormat format)
			{
				return _before + _text + _after;
			}

			public override string ToString()
			{
				return _text;
			}
		}

		public class FormatDataSupportCollection : ArrayList
		{
			public new FormatDataSupport this[int index]
			{
				get { return (FormatDataSupport)base[index]; }
			}
		}

		/// <summary>The top-level parts of a RAPID value; keepFormat keeps the whitespace around each part.</summary>
		public static FormatDataSupportCollection GetSubValues2(string value, bool keepFormat)
		{
			FormatDataSupportCollection c = new FormatDataSupportCollection();
			foreach (string p in RapidText.Split(value))
				c.Add(new FormatDataSupport(p, keepFormat));
			return c;
		}

		/// <summary>A RAPID record value from its parts: "[a,b,c]".</summary>
		public static string CreateValues(string[] values)
		{
			return "[" + string.Join(",", values) + "]";
		}

		/// <summary>The flat form the controller's services take: quotes and inner brackets removed,
		/// "[[1,2,3],[1,0,0,0]]" gives "[1,2,3,1,0,0,0]".</summary>
		public static string FormatDataString(string value)
		{
			StringBuilder sb = new StringBuilder("[");
			foreach (char c in value)
				if (c != '[' && c != ']' && c != '"')
					sb.Append(c);
			return sb.Append(']').ToString();
		}
	}
}
