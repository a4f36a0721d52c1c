// Stand-in for the robot controller's PC SDK RAPID value types (pos, orient, pose, robtarget), working
// on RAPID value text such as "[[0,0,100],[1,0,0,0]]".
namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
	using System;
	using DRAVEVIO.Robotics.VirtualController;

	public class Pos
	{
		public float X;
		public float Y;
		public float Z;

		public override string ToString()
		{
			return "[" + VcModel.Fmt(X) + "," + VcModel.Fmt(Y) + "," + VcModel.Fmt(Z) + "]";
		}
	}

	public class Orient
	{
		public float Q1 = 1;
		public float Q2;
		public float Q3;
		public float Q4;

		public override string ToString()
		{
			return "[" + VcModel.Fmt(Q1) + "," + VcModel.Fmt(Q2) + "," + VcModel.Fmt(Q3) + "," + VcModel.Fmt(Q4) + "]";
		}
	}

	public class Pose
	{
		public Pos Trans = new Pos();
		public Orient Rot = new Orient();

		public override string ToString()
		{
			return "[" + Trans.ToString() + "," + Rot.ToString() + "]";
		}
	}

	public class RobTarget
	{
		public Pos Trans = new Pos();
		public Orient Rot = new Orient();

		public override string ToString()
		{
			return "[" + Trans.ToString() + "," + Rot.ToString() + ",[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]";
		}
	}
}

namespace DRAVEVIO.Robotics.VirtualController
{
	using System.Collections.Generic;
	using System.Text;

	/// <summary>Splits RAPID value text at the commas of its top level.</summary>
	public static class RapidText
	{
		/// <summary>The top-level parts of "[a,[b,c],"d,e"]" (outer brackets removed): a, [b,c], "d,e". Whitespace is kept.</summary>
		public static List<string> Split(string value)
		{
			List<string> parts = new List<string>();
			string s = value.Trim();
			if (s.StartsWith("[") && s.EndsWith("]"))
				s = s.Substring(1, s.Length - 2);
			if (s.Trim().Length == 0)
				return parts;
			int depth = 0, start = 0;
			bool quoted = false;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '"')
					quoted = !quoted;
				else if (!quoted && c == '[')
					depth++;
				else if (!quoted && c == ']')
					depth--;
				else if (!quoted && depth == 0 && c == ',')
				{
					parts.Add(s.Substring(start, i - start));
					start = i + 1;
				}
			}
			parts.Add(s.Substring(start));
			return parts;
		}

		/// <summary>The numbers of a value, brackets dropped: "[[1,2],[3]]" gives 1, 2, 3.</summary>
		public static List<double> Numbers(string value)
		{
			List<double> list = new List<double>();
			foreach (string p in value.Split(new char[] { '[', ']', ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
				list.Add(double.Parse(p, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture));
			return list;
		}

		/// <summary>Replaces one top-level part (by index) of a RAPID value.</summary>
		public static string Replace(string value, int index, string part)
		{
			List<string> parts = Split(value);
			parts[index] = part;
			return "[" + string.Join(",", parts.ToArray()) + "]";
		}

		/// <summary>Whether text is a value of the same type as template, a value of the datum: a record or
		/// array has as many components, each of the kind of the template's (num, bool, string); a template
		/// part of another kind (a type name, a constant) or an empty one takes any text.</summary>
		public static bool Fits(string template, string text)
		{
			string t = template.Trim(), v = text.Trim();
			if (t.StartsWith("["))
			{
				List<string> tp = Split(t), vp = Split(v);
				if (!v.StartsWith("[") || !v.EndsWith("]") || tp.Count != vp.Count)
					return false;
				for (int i = 0; i < tp.Count; i++)
					if (!Fits(tp[i], vp[i]))
						return false;
				return true;
			}
			if (t.StartsWith("\""))
				return v.Length > 1 && v.StartsWith("\"") && v.EndsWith("\"") && v.IndexOf('"', 1) == v.Length - 1;
			if (IsBool(t))
				return IsBool(v);
			double d;
			if (double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
				return double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
			return true;
		}

		private static bool IsBool(string text)
		{
			return string.Compare(text, "TRUE", true) == 0 || string.Compare(text, "FALSE", true) == 0;
		}

		/// <summary>A RAPID value held as text (the PC SDK's IRapidData).</summary>
		public class Value : DRAVEVIO.Robotics.Controllers.RapidDomain.IRapidData
		{
			private string _text;

			public Value(string text)
			{
				_text = text;
			}

			/// <summary>Replaces the value; text that is not a value of the same type is refused.</summary>
			public void FillFromString(string value)
			{
				if (!Fits(Template, value))
					throw new System.ArgumentException("Not a valid value: " + value);
				_text = value;
			}

			/// <summary>A value of the type: the value itself, or one of the atomic type.</summary>
			protected virtual string Template
			{
				get { return _text; }
			}

			public override string ToString()
			{
				return _text;
			}
		}

		// The value classes of the atomic RAPID types, named as the PC SDK names them: callers pick
		// an editor by the class name of a record's components.
		public class Num : Value { public Num(string text) : base(text) { } protected override string Template { get { return "0"; } } }
		public class Dnum : Value { public Dnum(string text) : base(text) { } protected override string Template { get { return "0"; } } }
		public class Bool : Value { public Bool(string text) : base(text) { } protected override string Template { get { return "TRUE"; } } }
		public class String : Value { public String(string text) : base(text) { } protected override string Template { get { return "\"\""; } } }

		/// <summary>A value of the RAPID type named, as the class of that type where it has one.</summary>
		public static Value Of(string type, string text)
		{
			switch (type)
			{
				case "num": return new Num(text);
				case "dnum": return new Dnum(text);
				case "bool": return new Bool(text);
				case "string": return new String(text);
				default: return new Value(text);
			}
		}
	}
}
