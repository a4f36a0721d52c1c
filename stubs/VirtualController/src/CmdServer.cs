// Stand-in for the robot controller's command server. Its "Calib" service computes tool (TCP and
// orientation), work-object frame and displacement results from the points it is given.
namespace DRAVEVIO.Robotics.Dcl.Internal
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using DRAVEVIO.Robotics.VirtualController;

	public class CmdServer : IDisposable
	{
		public static CmdServer CreateCmdServer()
		{
			return new CmdServer();
		}

		/// <summary>Runs a service. The call is recorded in the model as a ServiceCall item.</summary>
		public void Get(string url, string service, string arguments, out string result)
		{
			VcItem call = new VcItem("ServiceCall", VcModel.Root);
			call["url"] = url;
			call["name"] = service;
			call["arguments"] = arguments;
			if (service != "Calib")
				throw new ArgumentException("CmdServer: unknown service " + service);
			result = Calib.Run(arguments);
			VcModel.Set(call, "result", result);
		}

		public void Dispose()
		{
		}
	}
}

namespace DRAVEVIO.Robotics.VirtualController
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using System.Text.RegularExpressions;

	/// <summary>
	/// The calibration maths. Arguments: "-Method M [-Tolerance t] [-Origin o] -Points n POSE|POSE2 [..] [..]".
	/// Each [..] holds x,y,z,q1,q2,q3,q4 (POSE2: then the moved x,y,z,q1..q4). Quaternions are q1 = w.
	/// Replies: "&lt;v1,v2,...&gt;".
	/// </summary>
	public static class Calib
	{
		public static string Run(string args)
		{
			string method = Arg(args, "-Method");
			int n = int.Parse(Arg(args, "-Points"), CultureInfo.InvariantCulture);
			List<double[]> pts = new List<double[]>();
			foreach (Match m in Regex.Matches(args, @"\[([^\[\]]*)\]"))
				pts.Add(RapidText.Numbers(m.Value).ToArray());
			if (pts.Count != n)
				throw new ArgumentException(string.Format("Calib: -Points {0} but {1} points given", n, pts.Count));
			switch (method)
			{
				case "TCP":
				case "StationaryTCP":
					return Tcp(pts, method == "StationaryTCP");
				case "ToolZ":
				case "ToolXZ":
				case "StationaryToolXZ":
					return ToolOrient(pts, method != "ToolZ");
				case "User":
				case "Object":
					return Reply(Frame(pts, 0));
				case "ObjectInFrame":
					return Reply(InFrame(pts[0], Frame(pts, 1)));
				case "Displacement":
					return Displacement(pts);
			}
			throw new ArgumentException("Calib: unknown method " + method);
		}

		private static string Arg(string args, string name)
		{
			Match m = Regex.Match(args, Regex.Escape(name) + @"\s+(\S+)");
			if (!m.Success)
				throw new ArgumentException("Calib: missing " + name);
			return m.Groups[1].Value;
		}

		/// <summary>The same world point touched from each flange pose: R_i t + T_i = p, solved for t and p by least squares.</summary>
		private static string Tcp(List<double[]> pts, bool stationary)
		{
			double[,] ata = new double[6, 6];
			double[] atb = new double[6];
			foreach (double[] p in pts)
			{
				double[,] r = Rot(p, 3);
				for (int row = 0; row < 3; row++)
				{
					double[] a = new double[6];
					for (int c = 0; c < 3; c++)
						a[c] = r[row, c];
					a[3 + row] = -1;
					for (int i = 0; i < 6; i++)
					{
						for (int j = 0; j < 6; j++)
							ata[i, j] += a[i] * a[j];
						atb[i] += a[i] * -p[row];
					}
				}
			}
			double[] x = Solve(ata, atb);
			double[] t = { x[0], x[1], x[2] };
			double[] world = { x[3], x[4], x[5] };
			List<double> errs = new List<double>();
			foreach (double[] p in pts)
				errs.Add(Len(Sub(Add(Mul(Rot(p, 3), t), Sub3(p, 0)), world)));
			double[] res = stationary ? world : t;
			return Reply(res[0], res[1], res[2], Max(errs), Min(errs), Mean(errs));
		}

		/// <summary>Points: the TCP, the reference flange pose, [the X elongator,] the Z elongator. The tool's
		/// axes point from the reference position to the elongator positions.</summary>
		private static string ToolOrient(List<double[]> pts, bool withX)
		{
			double[] tcp = Sub3(pts[0], 0);
			double[] refPos = Sub3(pts[1], 0);
			double[,] r0 = Rot(pts[1], 3);
			double[] z = Norm(Sub(Sub3(pts[pts.Count - 1], 0), refPos));
			double[] x = withX ? Sub(Sub3(pts[2], 0), refPos) : new double[] { r0[0, 0], r0[1, 0], r0[2, 0] };
			if (Len(Cross(z, x)) < 1e-9)
				x = new double[] { r0[0, 1], r0[1, 1], r0[2, 1] };
			double[] y = Norm(Cross(z, x));
			x = Cross(y, z);
			double[,] world = Cols(x, y, z);
			double[] q = Quat(MulT(r0, world));
			return Reply(tcp[0], tcp[1], tcp[2], q[0], q[1], q[2], q[3]);
		}

		/// <summary>A frame from points on its X axis followed by one point in its XY plane (from index first).
		/// X runs from the first to the last X point; the origin is the foot of the Y point on the X axis.</summary>
		private static double[] Frame(List<double[]> pts, int first)
		{
			double[] x1 = Sub3(pts[first], 0);
			double[] x2 = Sub3(pts[pts.Count - 2], 0);
			double[] y1 = Sub3(pts[pts.Count - 1], 0);
			double[] x = Norm(Sub(x2, x1));
			double[] origin = Add(x1, Scale(x, Dot(Sub(y1, x1), x)));
			double[] y = Norm(Sub(y1, origin));
			double[] z = Cross(x, y);
			double[] q = Quat(Cols(x, y, z));
			return new double[] { origin[0], origin[1], origin[2], q[0], q[1], q[2], q[3] };
		}

		/// <summary>A frame given in world coordinates expressed in the user frame uf.</summary>
		private static double[] InFrame(double[] uf, double[] frame)
		{
			double[,] ru = Rot(uf, 3);
			double[] t = MulT(ru, Sub(Sub3(frame, 0), Sub3(uf, 0)));
			double[] q = Quat(MulT(ru, Rot(frame, 3)));
			return new double[] { t[0], t[1], t[2], q[0], q[1], q[2], q[3] };
		}

		/// <summary>The displacement D with D * original_i = moved_i, from the frames of the three original and
		/// the three moved points (origin at the first point, X towards the second).</summary>
		private static string Displacement(List<double[]> pts)
		{
			double[][] o = { Sub3(pts[0], 0), Sub3(pts[1], 0), Sub3(pts[2], 0) };
			double[][] m = { Sub3(pts[0], 7), Sub3(pts[1], 7), Sub3(pts[2], 7) };
			double[,] ro = Axes(o), rm = Axes(m);
			double[,] rd = Mul(rm, Transpose(ro));
			double[] td = Sub(m[0], Mul(rd, o[0]));
			List<double> errs = new List<double>();
			for (int i = 0; i < 3; i++)
				errs.Add(Len(Sub(Add(Mul(rd, o[i]), td), m[i])));
			double[] q = Quat(rd);
			return Reply(td[0], td[1], td[2], q[0], q[1], q[2], q[3], Max(errs), Min(errs), Mean(errs));
		}

		private static double[,] Axes(double[][] p)
		{
			double[] x = Norm(Sub(p[1], p[0]));
			double[] z = Norm(Cross(x, Sub(p[2], p[0])));
			return Cols(x, Cross(z, x), z);
		}

		private static string Reply(params double[] values)
		{
			string[] s = new string[values.Length];
			for (int i = 0; i < values.Length; i++)
				s[i] = VcModel.Fmt(Math.Abs(values[i]) < 1e-9 ? 0 : values[i]);
			return "<" + string.Join(",", s) + ">";
		}

		#region Vector maths
		private static double[] Sub3(double[] p, int at) { return new double[] { p[at], p[at + 1], p[at + 2] }; }
		private static double[] Add(double[] a, double[] b) { return new double[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] }; }
		private static double[] Sub(double[] a, double[] b) { return new double[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
		private static double[] Scale(double[] a, double s) { return new double[] { a[0] * s, a[1] * s, a[2] * s }; }
		private static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
		private static double Len(double[] a) { return Math.Sqrt(Dot(a, a)); }
		private static double[] Norm(double[] a)
		{
			double len = Len(a);
			if (len < 1e-9)
				throw new ArgumentException("Calib: the points do not determine a result");
			return Scale(a, 1 / len);
		}
		private static double[] Cross(double[] a, double[] b)
		{
			return new double[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
		}
		private static double Max(List<double> l) { double m = l[0]; foreach (double d in l) m = Math.Max(m, d); return m; }
		private static double Min(List<double> l) { double m = l[0]; foreach (double d in l) m = Math.Min(m, d); return m; }
		private static double Mean(List<double> l) { double s = 0; foreach (double d in l) s += d; return s / l.Count; }

		private static double[,] Cols(double[] x, double[] y, double[] z)
		{
			return new double[,] { { x[0], y[0], z[0] }, { x[1], y[1], z[1] }, { x[2], y[2], z[2] } };
		}

		private static double[] Mul(double[,] r, double[] v)
		{
			double[] o = new double[3];
			for (int i = 0; i < 3; i++)
				o[i] = r[i, 0] * v[0] + r[i, 1] * v[1] + r[i, 2] * v[2];
			return o;
		}

		private static double[] MulT(double[,] r, double[] v)
		{
			return Mul(Transpose(r), v);
		}

		private static double[,] Mul(double[,] a, double[,] b)
		{
			double[,] o = new double[3, 3];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					for (int k = 0; k < 3; k++)
						o[i, j] += a[i, k] * b[k, j];
			return o;
		}

		private static double[,] MulT(double[,] a, double[,] b)
		{
			return Mul(Transpose(a), b);
		}

		private static double[,] Transpose(double[,] a)
		{
			double[,] o = new double[3, 3];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					o[i, j] = a[j, i];
			return o;
		}

		/// <summary>The rotation matrix of the quaternion q1..q4 (w, x, y, z) stored at p[at..at+3].</summary>
		private static double[,] Rot(double[] p, int at)
		{
			double w = p[at], x = p[at + 1], y = p[at + 2], z = p[at + 3];
			double n = Math.Sqrt(w * w + x * x + y * y + z * z);
			w /= n; x /= n; y /= n; z /= n;
			return new double[,] {
				{ 1 - 2 * (y * y + z * z), 2 * (x * y - w * z), 2 * (x * z + w * y) },
				{ 2 * (x * y + w * z), 1 - 2 * (x * x + z * z), 2 * (y * z - w * x) },
				{ 2 * (x * z - w * y), 2 * (y * z + w * x), 1 - 2 * (x * x + y * y) } };
		}

		/// <summary>The quaternion (w first, w &gt;= 0) of a rotation matrix.</summary>
		private static double[] Quat(double[,] r)
		{
			double w, x, y, z, tr = r[0, 0] + r[1, 1] + r[2, 2];
			if (tr > 0)
			{
				double s = Math.Sqrt(tr + 1) * 2;
				w = s / 4; x = (r[2, 1] - r[1, 2]) / s; y = (r[0, 2] - r[2, 0]) / s; z = (r[1, 0] - r[0, 1]) / s;
			}
			else if (r[0, 0] > r[1, 1] && r[0, 0] > r[2, 2])
			{
				double s = Math.Sqrt(1 + r[0, 0] - r[1, 1] - r[2, 2]) * 2;
				w = (r[2, 1] - r[1, 2]) / s; x = s / 4; y = (r[0, 1] + r[1, 0]) / s; z = (r[0, 2] + r[2, 0]) / s;
			}
			else if (r[1, 1] > r[2, 2])
			{
				double s = Math.Sqrt(1 + r[1, 1] - r[0, 0] - r[2, 2]) * 2;
				w = (r[0, 2] - r[2, 0]) / s; x = (r[0, 1] + r[1, 0]) / s; y = s / 4; z = (r[1, 2] + r[2, 1]) / s;
			}
			else
			{
				double s = Math.Sqrt(1 + r[2, 2] - r[0, 0] - r[1, 1]) * 2;
				w = (r[1, 0] - r[0, 1]) / s; x = (r[0, 2] + r[2, 0]) / s; y = (r[1, 2] + r[2, 1]) / s; z = s / 4;
			}
			return w < 0 ? new double[] { -w, -x, -y, -z } : new double[] { w, x, y, z };
		}

		/// <summary>Gaussian elimination with partial pivoting.</summary>
		private static double[] Solve(double[,] a, double[] b)
		{
			int n = b.Length;
			for (int c = 0; c < n; c++)
			{
				int piv = c;
				for (int r = c + 1; r < n; r++)
					if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c]))
						piv = r;
				if (Math.Abs(a[piv, c]) < 1e-12)
					throw new ArgumentException("Calib: the points do not determine a result");
				for (int k = 0; k < n; k++)
				{
					double t = a[c, k]; a[c, k] = a[piv, k]; a[piv, k] = t;
				}
				double tb = b[c]; b[c] = b[piv]; b[piv] = tb;
				for (int r = 0; r < n; r++)
				{
					if (r == c)
						continue;
					double f = a[r, c] / a[c, c];
					for (int k = c; k < n; k++)
						a[r, k] -= f * a[c, k];
					b[r] -= f * b[c];
				}
			}
			double[] x = new double[n];
			for (int i = 0; i < n; i++)
				x[i] = b[i] / a[i, i];
			return x;
		}
		#endregion
	}
}
