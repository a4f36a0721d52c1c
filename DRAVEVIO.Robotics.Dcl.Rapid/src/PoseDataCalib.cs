namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using System.Text;
	using System.Globalization;
	using DRAVEVIO.Robotics.Controllers.RapidDomain;
	using DRAVEVIO.Robotics.Dcl.Internal;

    /// <summary>
	/// Class used for calibration of pose data. For internal use only.
	/// </summary>
	internal class PoseDataCalib : DataCalibBase
	{
		/// <summary>
		/// Specifies a collection of calibration methods that can be executed.
		/// </summary>
		private MethodCollection _calibrationMethods = null;

		/// <summary>
		///  Initializes the instance of the PoseDataCalib class with the default initial parameters.
		/// </summary>
		/// <param name="dataInfo">Object that contains a link to the rapid data</param>
		public PoseDataCalib(RapidDataInfo dataInfo) : base(dataInfo)
		{
		}

		/// <summary>
		/// Data read-only property that gets the calibration methods used by the data calibration.
		/// </summary>
		public MethodCollection CalibrationMethods
		{
			get
			{
				try
				{
					// The methods are built on first access and then cached. Later reads return
					// the same collection.
					if (_calibrationMethods == null)
					{
						_calibrationMethods = new MethodCollection();

						MethodParameterCollection pointsArrayParam = new MethodParameterCollection();
						MethodParameterCollection pointsArrayMovedParam = new MethodParameterCollection();

						// Input parameter : pointsPos
						pointsArrayParam.Add(new MethodParameter("Point1", RapidDataType.ROBTARGET));
						pointsArrayParam.Add(new MethodParameter("Point2", RapidDataType.ROBTARGET));
						pointsArrayParam.Add(new MethodParameter("Point3", RapidDataType.ROBTARGET));

						// Input parameter : movedPointsPos
						pointsArrayMovedParam.Add(new MethodParameter("PointMoved1", RapidDataType.ROBTARGET));
						pointsArrayMovedParam.Add(new MethodParameter("PointMoved2", RapidDataType.ROBTARGET));
						pointsArrayMovedParam.Add(new MethodParameter("PointMoved3", RapidDataType.ROBTARGET));

						Method met = new Method("PoseCalib", "Dis", "UAS_CALIBRATE");
						met.RunMethodCallback = new RunMethodDelegate(RunPoseCalibration);
						met.CommitMethodCallback = new CommitMethodDelegate(CommitPoseCalibration);
						// Input parameter : numPoints
						met.Parameters.Add(new MethodParameter("NumPoints", RapidDataType.NUM, 3));
						// Input parameter : points
						met.Parameters.Add(new MethodParameter("Points", RapidDataType.ARRAY, pointsArrayParam));
						// Input parameter : movedPoints
						met.Parameters.Add(new MethodParameter("MovedPoints", RapidDataType.ARRAY, pointsArrayMovedParam));

						_calibrationMethods.Add(met);
					}
				}
				catch(Exception e)
				{
					// Reset so that a partly built collection is never cached; the next read tries
					// again.
					_calibrationMethods = null;
					ExceptionHelp.GenerateException(this, "get_CalibrationMethods", e);
				}
				return _calibrationMethods;
			}
		}

		/// <summary>
		/// This method runs the calibration method for the data calibration.
		/// </summary>
		/// <param name="method">The executed method (not used)</param>
		/// <param name="parameters">The input parameters for executing this method</param>
		/// <returns>MethodReadyEventArgs with a method parameter collection "Result" with the result of the run</returns>
		private MethodReadyEventArgs RunPoseCalibration(Method method, MethodParameterCollection parameters)
		{
			try
			{
				MethodReadyEventArgs e = new MethodReadyEventArgs(null, false);

				// Get number of points
				int numPoints = (int)parameters.GetParamItem("NumPoints").Value;

				// Get the input parameters
				MethodParameterCollection points = (MethodParameterCollection)parameters.GetParamItem("Points").Value;
				MethodParameterCollection points2 = (MethodParameterCollection)parameters.GetParamItem("MovedPoints").Value;

				// Missing input is rejected before any request reaches the calculation service.
				if (numPoints == 0 || points == null || points2 == null)
				{
					throw new ArgumentException("[Dcl.DataCalibration] Error: There are no initial or moved points to calculate the pose data");
				}

				StringBuilder sbPoints = new StringBuilder();
				AppendPointsArray(points, points2, numPoints, sbPoints);

				StringBuilder sb2 = new StringBuilder();
				// The command reads "-Method Displacement -Points 3 POSE2 " followed by the point
				// entries. Each entry already starts with a space, so two spaces follow POSE2.
				sb2.Append("-Method Displacement -Points ");
				sb2.Append(numPoints.ToString());
				sb2.Append(" POSE2 ");
				sb2.Append(sbPoints.ToString());

				string result;
				using (CmdServer cmdPose = CmdServer.CreateCmdServer())
				{
					cmdPose.Get(_url, "Calib", sb2.ToString(), out result);

					// The reply is expected to hold ten comma-separated values wrapped in '<' and
					// '>': x, y, z, q1-q4, then max, min and mean error. A different count is only
					// logged, and parsing goes on.
					string [] resultArray = result.Split(',');

					if (resultArray.Length != 10)
					{
						DclConsole.WriteLine("[Dcl.DataCalibration] Error in result value when calling " +
							"CalibratePose. Expected 'x, y, z, q1, q2, q3, q4, maxerror, minerror, " +
							"meanerror' and received '{0}'", result);
					}

					// Remove '<' and '>'
					if (resultArray[0].StartsWith("<"))
					{
						resultArray[0] = resultArray[0].Substring(1);
					}

					if (resultArray[resultArray.Length - 1].EndsWith(">"))
					{
						resultArray[resultArray.Length - 1] = resultArray[resultArray.Length - 1].Substring(0, resultArray[resultArray.Length - 1].Length - 1);
					}

					Pose p = new Pose();
					// en-US parsing reads the service's '.' decimals the same way whatever the
					// current culture is; "1.5" must not be read with a ',' decimal separator.
					NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;

					// Creating the pose
					p.Trans.X = float.Parse(resultArray[0], NumberStyles.Float, nfi);
					p.Trans.Y = float.Parse(resultArray[1], NumberStyles.Float, nfi);
					p.Trans.Z = float.Parse(resultArray[2], NumberStyles.Float, nfi);
					p.Rot.Q1 = float.Parse(resultArray[3], NumberStyles.Float, nfi);
					p.Rot.Q2 = float.Parse(resultArray[4], NumberStyles.Float, nfi);
					p.Rot.Q3 = float.Parse(resultArray[5], NumberStyles.Float, nfi);
					p.Rot.Q4 = float.Parse(resultArray[6], NumberStyles.Float, nfi);

					// Creating error parameter collection
					MethodParameterCollection errorParam = new MethodParameterCollection();
					// The error values follow the seven pose values, at indexes 7 to 9.
					errorParam.Add(new MethodParameter("maxError", RapidDataType.NUM, float.Parse(resultArray[7], NumberStyles.Float, nfi)));
					errorParam.Add(new MethodParameter("minError", RapidDataType.NUM, float.Parse(resultArray[8], NumberStyles.Float, nfi)));
					errorParam.Add(new MethodParameter("meanError", RapidDataType.NUM, float.Parse(resultArray[9], NumberStyles.Float, nfi)));
					// CommitPoseCalibration finds the pose by its POSE type, not by this name.
					errorParam.Add(new MethodParameter("pose", RapidDataType.POSE, p));

					e = new MethodReadyEventArgs(errorParam, true);
				}

				// Success is reported only when every value above has parsed.
				return e;
			}
			catch (DRAVEVIO.Robotics.GeneralException rex)
			{
				// Communication and internal controller errors are rethrown through ExceptionHelp.
				// All other codes are wrapped by GenerateException.
				ReturnCodeRobAPI rc = (ReturnCodeRobAPI)rex.HResult;
				switch (rc)
				{
					case ReturnCodeRobAPI.RAPID_INTERNAL_ERROR:
					case ReturnCodeRobAPI.PATH_TRANSPORT_COMM_ERROR:
					case ReturnCodeRobAPI.CB_REMOTE_SERVER_UNREACHABLE:
					case ReturnCodeRobAPI.RAPID_COMM_ERROR:
						ExceptionHelp.ReThrowException(this, "RunPoseCalibration", rex);
						break;
					default:
						ExceptionHelp.GenerateException(this, "RunPoseCalibration", rex);
						break;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "RunPoseCalibration", ex);
			}
			// Reached only when a handler returns without throwing. It reports a failed run with
			// no result.
			return new MethodReadyEventArgs(null, false);
		}

		/// <summary>
		/// This method commits the calibration method for the data calibration.
		/// </summary>
		/// <param name="method">The executed method (not used)</param>
		/// <param name="me">The input parameters for committing this method including the result from the previously
		/// run method</param>
		private void CommitPoseCalibration(Method method, MethodReadyEventArgs me)
		{
			try
			{
				MethodParameterCollection mpc = (MethodParameterCollection)me.Result;

				// Get the result pose
				Pose resPos = new Pose();
				// The first POSE-typed parameter is used. If there is none, a default Pose is
				// written.
				foreach(MethodParameter mp in mpc)
				{
					if (mp.Type == RapidDataType.POSE)
					{
						resPos = (Pose)mp.Value;
						break;
					}
				}

				string newValue = resPos.ToString();
				using (RapidData rd = new RapidData(_rapidDataInfo))
				{
					// Write pose to controller
					rd.Write(newValue, RapidData.ValueType.VAR);
				}
				// "newValue" is added only after the write has returned, so callers see exactly
				// what was written.
				mpc.Add(new MethodParameter("newValue", RapidDataType.STRING, newValue));
			}
			catch(DRAVEVIO.Robotics.GeneralException rex)
			{
				// Controller exceptions go through ReThrowException; anything else is wrapped by
				// GenerateException.
				ExceptionHelp.ReThrowException(this, "CommitPoseCalibration", rex);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "CommitPoseCalibration", e);
			}
		}
	}
}
