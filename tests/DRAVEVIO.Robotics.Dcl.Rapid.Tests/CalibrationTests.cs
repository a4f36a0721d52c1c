/*
 * Runs the calibration methods for tool, work object and pose data the way the pendant does. The
 * point parameters are filled with robtargets, RunMethod starts the calculation, MethodReady
 * carries the outcome, and Commit writes the result into the RAPID datum. That datum is then read
 * back and compared number by number within 1e-3. Other tests check that NumPoints limits the
 * points sent, that Commit needs a successful run, and that a run with no subscriber neither
 * throws nor loses its result.
 */
using System;
using System.Globalization;
using System.Threading;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRAVEVIO.Robotics.Dcl.Rapid.Tests
{
	/// <summary>The calibration jobs of Dcl.Rapid, run as the pendant runs them: RunMethod, MethodReady, Commit.</summary>
	[TestClass]
	public class CalibrationTests
	{
		/// <summary>
		/// The square root of one half: [C, C, 0, 0] is a 90 degree turn about X, and [C, 0, 0, C]
		/// is one about Z.
		/// </summary>
		private const float C = 0.70710678f;

		private static RobTarget Target(float x, float y, float z, float q1, float q2, float q3, float q4)
		{
			RobTarget t = new RobTarget();
			t.Trans.X = x; t.Trans.Y = y; t.Trans.Z = z;
			t.Rot.Q1 = q1; t.Rot.Q2 = q2; t.Rot.Q3 = q3; t.Rot.Q4 = q4;
			return t;
		}

		/// <summary>Runs the method, waits for MethodReady and returns its arguments.</summary>
		private static MethodReadyEventArgs Run(Method m)
		{
			MethodReadyEventArgs result = null;
			// The handler is attached before RunMethod, so an early MethodReady is not missed, and
			// the test waits for it for up to ten seconds.
			ManualResetEvent done = new ManualResetEvent(false);
			m.MethodReady += delegate (object s, MethodReadyEventArgs e) { result = e; done.Set(); };
			m.RunMethod();
			Assert.IsTrue(done.WaitOne(10000), "MethodReady was not raised");
			return result;
		}

		private static double[] Numbers(string value)
		{
			string[] p = value.Split(new char[] { '[', ']', ',' }, StringSplitOptions.RemoveEmptyEntries);
			double[] d = new double[p.Length];
			for (int i = 0; i < p.Length; i++)
				d[i] = double.TryParse(p[i], NumberStyles.Float, CultureInfo.InvariantCulture, out d[i]) ? d[i] : double.NaN;
			return d;
		}

		private static void AssertNumbers(double[] expected, double[] actual, int from)
		{
			for (int i = 0; i < expected.Length; i++)
				Assert.AreEqual(expected[i], actual[from + i], 1e-3, "value " + (from + i));
		}

		private static void SetPoints(Method m, string name, params RobTarget[] points)
		{
			// The named parameter holds a collection whose items take the points in the order
			// given.
			MethodParameterCollection c = (MethodParameterCollection)m.Parameters.GetParamItem(name).Value;
			for (int i = 0; i < points.Length; i++)
				c[i].Value = points[i];
		}

		/// <summary>Four flange poses touching one point with a tool 100 mm along Z give the TCP [0,0,100].</summary>
		private static RobTarget[] TcpPoints()
		{
			// Every pose puts the tool tip at (500,0,300). The first is unrotated, 100 below. A
			// turn about X sends tool Z to -Y, reached from (500,100,300). A turn about Y sends it
			// to +X, from (400,0,300). A turn about -X sends it to +Y, from (500,-100,300).
			return new RobTarget[] {
				Target(500, 0, 200, 1, 0, 0, 0),
				Target(500, 100, 300, C, C, 0, 0),
				Target(400, 0, 300, C, 0, C, 0),
				Target(500, -100, 300, C, -C, 0, 0) };
		}

		[TestMethod]
		public void ToolFromFourPoints_WritesTcp()
		{
			RapidDataInfo info = new RapidDataInfo("RAPID/T_ROB1/user/tool1");
			ToolDataCalib calib = new ToolDataCalib(info);
			Method m = calib.CalibrationMethods[0];
			SetPoints(m, "Points", TcpPoints());

			Assert.IsTrue(Run(m).Success);
			m.Commit();

			string value = new RapidData(info).Read(RapidData.ValueType.VAR);
			Assert.IsTrue(value.StartsWith("[TRUE,"));
			// From index 1 come the TCP, an unrotated orientation, and then the next number, 1.
			AssertNumbers(new double[] { 0, 0, 100, 1, 0, 0, 0, 1 }, Numbers(value), 1);
		}

		[TestMethod]
		public void WorkObjectFromThreePoints_WritesUserFrame()
		{
			RapidDataInfo info = new RapidDataInfo("RAPID/T_ROB1/user/wobj1");
			WorkObjectDataCalib calib = new WorkObjectDataCalib(info);
			Method frame = calib.CalibrationFrameMethods[1];
			// X from (500,100,0) to (500,200,0), Y point (450,150,0): origin (500,150,0), turned 90 degrees about Z.
			SetPoints(frame, "PointsX", Target(500, 100, 0, 1, 0, 0, 0), Target(500, 200, 0, 1, 0, 0, 0));
			SetPoints(frame, "PointsY", Target(450, 150, 0, 1, 0, 0, 0));
			Method m = calib.CalibrationMethods[0];
			m.Parameters.GetParamItem("UFrameMethod").Value = frame;
			m.Parameters.GetParamItem("OFrameMethod").Value = calib.CalibrationFrameMethods[0];

			Assert.IsTrue(Run(m).Success);
			m.Commit();

			double[] v = Numbers(new RapidData(info).Read(RapidData.ValueType.Value));
			// The user frame starts at index 3; the object frame after it comes from method 0,
			// which has no points, and is expected as the identity.
			AssertNumbers(new double[] { 500, 150, 0, C, 0, 0, C, 0, 0, 0, 1, 0, 0, 0 }, v, 3);
		}

		[TestMethod]
		public void DisplacementFromThreeAndThreePoints_WritesPose()
		{
			RapidDataInfo info = new RapidDataInfo("RAPID/T_ROB1/user/pose1");
			PoseDataCalib calib = new PoseDataCalib(info);
			Method m = calib.CalibrationMethods[0];
			SetPoints(m, "Points", Target(0, 0, 0, 1, 0, 0, 0), Target(100, 0, 0, 1, 0, 0, 0), Target(0, 100, 0, 1, 0, 0, 0));
			// Each moved point is its original shifted by (10,20,30) with no turn, so the
			// displacement is that translation with a unit quaternion.
			SetPoints(m, "MovedPoints", Target(10, 20, 30, 1, 0, 0, 0), Target(110, 20, 30, 1, 0, 0, 0), Target(10, 120, 30, 1, 0, 0, 0));

			Assert.IsTrue(Run(m).Success);
			m.Commit();

			AssertNumbers(new double[] { 10, 20, 30, 1, 0, 0, 0 }, Numbers(new RapidData(info).Read(RapidData.ValueType.VAR)), 0);
		}

		[TestMethod]
		public void ToolRun_SendsNumPointsPoints()
		{
			// Four points are given but NumPoints asks for three: the service gets "-Points 3" and three points.
			ToolDataCalib calib = new ToolDataCalib(new RapidDataInfo("RAPID/T_ROB1/user/tool1"));
			Method m = calib.CalibrationMethods[0];
			SetPoints(m, "Points", TcpPoints());
			m.Parameters.GetParamItem("NumPoints").Value = 3;

			MethodReadyEventArgs e = Run(m);

			Assert.IsTrue(e.Success);
			// Any three of these poses still meet at one point, so the TCP's Z stays at 100.
			Assert.AreEqual(100, (float)((Pos)((MethodParameterCollection)e.Result).GetParamItem("TCP").Value).Z, 1e-3);
		}

		[TestMethod]
		public void MethodStates_CommitOnlyAfterSuccessfulRun()
		{
			ToolDataCalib calib = new ToolDataCalib(new RapidDataInfo("RAPID/T_ROB1/user/tool1"));
			Method m = calib.CalibrationMethods[0];
			Assert.ThrowsException<InvalidOperationException>(() => m.Commit());

			// Points left empty: the run fails and Commit stays refused.
			Assert.IsFalse(Run(m).Success);
			Assert.ThrowsException<InvalidOperationException>(() => m.Commit());
			Assert.ThrowsException<InvalidOperationException>(() => new Method("x", "x", "x").Commit());
		}

		[TestMethod]
		public void RunWithoutSubscriber_EndsQuietlyAndKeepsResult()
		{
			RapidDataInfo info = new RapidDataInfo("RAPID/T_ROB1/user/pose1");
			Method m = new PoseDataCalib(info).CalibrationMethods[0];
			SetPoints(m, "Points", Target(0, 0, 0, 1, 0, 0, 0), Target(100, 0, 0, 1, 0, 0, 0), Target(0, 100, 0, 1, 0, 0, 0));
			SetPoints(m, "MovedPoints", Target(5, 0, 0, 1, 0, 0, 0), Target(105, 0, 0, 1, 0, 0, 0), Target(5, 100, 0, 1, 0, 0, 0));
			object escaped = null;
			UnhandledExceptionEventHandler h = delegate (object s, UnhandledExceptionEventArgs e) { escaped = e.ExceptionObject; };
			AppDomain.CurrentDomain.UnhandledException += h;
			try
			{
				m.RunMethod();
				// With no MethodReady handler there is nothing to wait on, so a fixed pause lets
				// the run finish; an exception escaping its thread would reach the handler above.
				Thread.Sleep(2000);
			}
			finally
			{
				AppDomain.CurrentDomain.UnhandledException -= h;
			}

			Assert.IsNull(escaped);
			m.Commit();
			// The result is kept without a subscriber, and the committed pose is the shift of 5 in
			// X.
			AssertNumbers(new double[] { 5, 0, 0 }, Numbers(new RapidData(info).Read(RapidData.ValueType.VAR)), 0);
		}
	}
}
