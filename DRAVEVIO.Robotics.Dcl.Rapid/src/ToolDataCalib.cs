/*
 * Calibrates a tool data value on the controller and writes the result back. The constructor reads
 * the value once and sets the stationary flag, which then shapes both the method list and the
 * commands sent. CalibrationMethods builds its list lazily; each method routes its run step to
 * RunToolCalibration and its commit step to CommitToolCalibration. The run step sends approach
 * points to the command server at _url under "Calib" and parses the translation and error figures.
 * ToolZ and ToolXZ then send a second command for the orientation. The collection the run step
 * returns is what the commit step reads from me.Result, so run must come first.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using System.Text;
	using System.Globalization;
	using DRAVEVIO.Robotics.Controllers.RapidDomain;
	using DRAVEVIO.Robotics.Dcl.Internal;

	/// <summary>
	/// Class used for calibration of tool data. For internal use only.
	/// </summary>
	internal class ToolDataCalib : DataCalibBase
	{
		/// <summary>
		/// Specifies the stationary tcp
		/// </summary>
		private bool _stationaryTCP;

		/// <summary>
		/// Specifies a collection of calibration methods that can be executed.
		/// </summary>
		private MethodCollection _calibrationMethods = null;

		/// <summary>
		/// Data read-only property that gets the stationary TCP flag.
		/// </summary>
		public bool Stationary
		{
			get
			{
				return _stationaryTCP;
			}
		}

		/// <summary>
		///  Initializes the instance of the ToolDataCalib class with the default initial parameters.
		/// </summary>
		/// <param name="dataInfo">Object that contains a link to the rapid data</param>
		public ToolDataCalib(RapidDataInfo dataInfo) : base(dataInfo)
		{
			try
			{
				// Read data to check if the Tool is Stationary
				using (RapidData rd = new RapidData(dataInfo))
				{
					string currentData = rd.Read(RapidData.ValueType.VAR);
					RapidDataConverter.FormatDataSupportCollection formats = RapidDataConverter.GetSubValues2(currentData, false);
					// The comparison ignores case, so "false" or "False" also marks the tool
					// stationary, and any other first sub-value leaves the flag false. The flag is
					// set only here, so it is fixed before CalibrationMethods is first built.
					_stationaryTCP = string.Compare(formats[0].Text, "FALSE", true) == 0;
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException rex)
			{
				// Exceptions of the library's own type are passed to ReThrowException, and any
				// other failure during the read or parse is passed to GenerateException.
				ExceptionHelp.ReThrowException(this, "ToolDataCalib", rex);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ToolDataCalib", e);
			}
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
					// Built on first access only; later reads return the cached collection, so the
					// stationary flag in force at that moment decides the method list for the
					// object's lifetime.
					if (_calibrationMethods == null)
					{
						_calibrationMethods = new MethodCollection();

						MethodParameterCollection pointsArrayParam = new MethodParameterCollection();

						// Input parameter : pointsPos
						pointsArrayParam.Add(new MethodParameter("Point1", RapidDataType.ROBTARGET));
						pointsArrayParam.Add(new MethodParameter("Point2", RapidDataType.ROBTARGET));
						pointsArrayParam.Add(new MethodParameter("Point3", RapidDataType.ROBTARGET));
						pointsArrayParam.Add(new MethodParameter("Point4", RapidDataType.ROBTARGET));

						// The same numPointsParam and pointsArrayParam objects are added to all
						// three methods, not separate copies.
						MethodParameter numPointsParam = new MethodParameter("NumPoints", RapidDataType.NUM, 4);

						Method met = new Method("TCP", "TCP", "UAS_RAPID_EDIT");
						met.RunMethodCallback = new RunMethodDelegate(RunToolCalibration);
						met.CommitMethodCallback = new CommitMethodDelegate(CommitToolCalibration);
						// Input parameter : numPoints
						met.Parameters.Add(numPointsParam);
						// Input parameter : points
						met.Parameters.Add(new MethodParameter("Points", RapidDataType.ARRAY, pointsArrayParam));

						_calibrationMethods.Add(met);

						// elongZParam is also reused by ToolXZ below, so both methods hold the
						// same ElongZ parameter object.
						MethodParameter elongZParam = new MethodParameter("ElongZ", RapidDataType.ROBTARGET);
						met = new Method("ToolZ", "TCPZ", "UAS_RAPID_EDIT");
						met.RunMethodCallback = new RunMethodDelegate(RunToolCalibration);
						met.CommitMethodCallback = new CommitMethodDelegate(CommitToolCalibration);
						// Input parameter : numPoints
						met.Parameters.Add(numPointsParam);
						// Input parameter : points
						met.Parameters.Add(new MethodParameter("Points", RapidDataType.ARRAY, pointsArrayParam));
						// Input parameter : elongZ
						met.Parameters.Add(elongZParam);

						// ToolZ is built in every case but only offered for a non-stationary tool,
						// so a stationary tool gets two methods (TCP, ToolXZ) and a moving tool
						// gets three.
						if (!_stationaryTCP)
						{
							_calibrationMethods.Add(met);
						}

						MethodParameter elongXParam = new MethodParameter("ElongX", RapidDataType.ROBTARGET);
						met = new Method("ToolXZ", "TCPXZ", "UAS_RAPID_EDIT");
						met.RunMethodCallback = new RunMethodDelegate(RunToolCalibration);
						met.CommitMethodCallback = new CommitMethodDelegate(CommitToolCalibration);
						// Input parameter : numPoints
						met.Parameters.Add(numPointsParam);
						// Input parameter : points
						met.Parameters.Add(new MethodParameter("Points", RapidDataType.ARRAY, pointsArrayParam));
						// Input parameter : elongX
						met.Parameters.Add(elongXParam);
						// Input parameter : elongZ
						met.Parameters.Add(elongZParam);

						_calibrationMethods.Add(met);
					}
				}
				catch(Exception e)
				{
					// Clearing the cache after a failure makes the next read try to build the list
					// again instead of returning a half-filled one.
					_calibrationMethods = null;
					ExceptionHelp.GenerateException(this, "CalibrationMethods", e);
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
		private MethodReadyEventArgs RunToolCalibration(Method method, MethodParameterCollection parameters)
		{
			try
			{
				// Starts as a failed result; it is replaced only once the first calibration answer
				// has been parsed.
				MethodReadyEventArgs e = new MethodReadyEventArgs(null, false);
				RobTarget thirdPoint;
				string pointStr;

				// Get number of points
				int numPoints = (int)parameters.GetParamItem("NumPoints").Value;

				// Get the input parameters
				MethodParameterCollection points = (MethodParameterCollection)parameters.GetParamItem("Points").Value;

				// A zero count or a missing Points collection stops the run before anything is
				// sent to the controller.
				if (numPoints == 0 || points == null)
				{
					throw new ArgumentException("[Dcl.DataCalibration] Error: There are no approach points to calculate the TCP");
				}

				StringBuilder sbPoints = new StringBuilder();
				// Passing null as the second collection makes AppendPointsArray write only the
				// translation and rotation of each approach point.
				AppendPointsArray(points, null, numPoints, sbPoints);
				// Takes the last approach point, at index numPoints - 1 (points[3] when numPoints
				// is 4); it is used later as the second pose of the orientation command.
				thirdPoint = (RobTarget)((MethodParameter)points[numPoints - 1]).Value;

				StringBuilder sb2 = new StringBuilder();
				sb2.Append("-Method ");
				if (_stationaryTCP)
				{
					sb2.Append("StationaryTCP");
				}
				else
				{
					// For a moving tool with four points the command reads "-Method TCP -Tolerance
					// 1e-006 -Points 4 POSE" followed by the points. Each point already starts
					// with a space, so no space is needed after POSE.
					sb2.Append("TCP -Tolerance 1e-006");
				}
				sb2.Append(" -Points ");
				sb2.Append(numPoints.ToString());
				sb2.Append(" POSE");
				sb2.Append(sbPoints.ToString());

				string result = string.Empty;
				using (CmdServer cmdTcp = CmdServer.CreateCmdServer())
				{
					// Calculate the TCP
					try
					{
						cmdTcp.Get(_url, "Calib", sb2.ToString(), out result);
					}
					catch (DRAVEVIO.Robotics.GeneralException rex)
					{
						ReturnCodeRobAPI rc = (ReturnCodeRobAPI)rex.HResult;
						switch (rc)
						{
							// RAPID_INTERNAL_ERROR goes to GenerateException for a stationary tool
							// and to ReThrowException for a moving one; every other return code
							// goes to ReThrowException.
							case ReturnCodeRobAPI.RAPID_INTERNAL_ERROR:
								if (_stationaryTCP)
								{
									ExceptionHelp.GenerateException(this, "RunToolCalibration", rex);
								}
								else
								{
									ExceptionHelp.ReThrowException(this, "RunToolCalibration", rex);
								}
								break;
							default:
								ExceptionHelp.ReThrowException(this, "RunToolCalibration", rex);
								break;
						}
					}

					string [] resultArray = result.Split(',');

					// A wrong field count is only logged and parsing goes on. A shorter array then
					// fails on indexing and ends in the outer general catch.
					if (resultArray.Length != 6)
					{
						DclConsole.WriteLine("[Dcl.DataCalibration] Error in result value when calling " +
							"CalibrateTcp / CalibrateStationaryTCP. Expected '<x, y, z, maxerror, minerror, meanerror>' " +
							"and received '{0}'", result);
					}

					// Remove '<' and '>'
					if (resultArray[0].StartsWith("<"))
					{
						// Strips the enclosing brackets, so "<12.5" becomes "12.5" and "0.01>"
						// becomes "0.01".
						resultArray[0] = resultArray[0].Substring(1);
					}

					if (resultArray[resultArray.Length - 1].EndsWith(">"))
					{
						resultArray[resultArray.Length - 1] = resultArray[resultArray.Length - 1].Substring(0, resultArray[resultArray.Length - 1].Length - 1);
					}

					Pos pos = new Pos();
					// A fixed en-US format makes '.' the decimal separator whatever the thread's
					// culture is.
					NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;

					// Creating the TCP
					pos.X = float.Parse(resultArray[0], NumberStyles.Float, nfi);
					pos.Y = float.Parse(resultArray[1], NumberStyles.Float, nfi);
					pos.Z = float.Parse(resultArray[2], NumberStyles.Float, nfi);

					MethodParameterCollection errorParam = new MethodParameterCollection();
					errorParam.Add(new MethodParameter("maxError", RapidDataType.NUM, float.Parse(resultArray[3], NumberStyles.Float, nfi)));
					errorParam.Add(new MethodParameter("minError", RapidDataType.NUM, float.Parse(resultArray[4], NumberStyles.Float, nfi)));
					errorParam.Add(new MethodParameter("meanError", RapidDataType.NUM, float.Parse(resultArray[5], NumberStyles.Float, nfi)));
					errorParam.Add(new MethodParameter("TCP", RapidDataType.POS, pos));

					// The result holds the TCP and the error figures before any orientation work,
					// and the Orient entry is added to this same collection afterwards.
					e = new MethodReadyEventArgs(errorParam, true);

					// Calculate the Orientation of the TCP

					bool isToolXZ = (method.Name == "ToolXZ");
					bool isToolZ =  (method.Name == "ToolZ");

					// The orientation step runs only for methods named ToolXZ or ToolZ; the plain
					// TCP method returns after the first command.
					if (isToolXZ || isToolZ)
					{
						StringBuilder sb = new StringBuilder();
						sbPoints = new StringBuilder();
						// The first pose of the orientation command is the computed TCP
						// translation with a default-constructed rotation.
						RobTarget tcp = new RobTarget();
						tcp.Trans = pos;

						// Poses are sent in this order: TCP, last approach point, ElongX (ToolXZ
						// only) and ElongZ. This gives three poses for ToolZ and four for ToolXZ,
						// which matches the counts written below.
						sbPoints.Append(" ");
						pointStr = RapidDataConverter.CreateValues(
                            new string[2]{tcp.Trans.ToString(), tcp.Rot.ToString()});
						sbPoints.Append(RapidDataConverter.FormatDataString(pointStr));
						sbPoints.Append(" ");
						pointStr = RapidDataConverter.CreateValues(
                            new string[2]{thirdPoint.Trans.ToString(), thirdPoint.Rot.ToString()});
						sbPoints.Append(RapidDataConverter.FormatDataString(pointStr));

						if (isToolXZ)
						{
							// Get ElongX
							MethodParameter elongXParam = method.Parameters.GetParamItem("ElongX");
							// ElongX and ElongZ are looked up in the method's own parameters
							// rather than in the passed parameter collection, and a missing entry
							// is simply left out of the command.
							if (elongXParam != null)
							{
								sbPoints.Append(" ");
								pointStr = RapidDataConverter.CreateValues(new string[2]{
                                                                                            ((RobTarget)elongXParam.Value).Trans.ToString(), 
                                                                                            ((RobTarget)elongXParam.Value).Rot.ToString()});
								sbPoints.Append(RapidDataConverter.FormatDataString(pointStr));
							}
						}

						// get ElongZ
						MethodParameter elongZParam = method.Parameters.GetParamItem("ElongZ");
						if (elongZParam != null)
						{
							sbPoints.Append(" ");
							pointStr = RapidDataConverter.CreateValues(
                                new string[2]{
                                                 ((RobTarget)elongZParam.Value).Trans.ToString(), 
                                                 ((RobTarget)elongZParam.Value).Rot.ToString()});
							sbPoints.Append(RapidDataConverter.FormatDataString(pointStr));
						}

						if (isToolZ)
						{
							sb.Append("-Method ToolZ -Points 3 POSE ");
						}
						else
						{
							if (_stationaryTCP)
							{
								sb.Append("-Method StationaryToolXZ -Points 4 POSE ");
							}
							else
							{
								sb.Append("-Method ToolXZ -Points 4 POSE ");
							}
						}
						sb.Append(sbPoints.ToString());

						try
						{
							cmdTcp.Get(_url, "Calib", sb.ToString(), out result);
						}
						catch (DRAVEVIO.Robotics.GeneralException rex)
						{
							ReturnCodeRobAPI rc = (ReturnCodeRobAPI)rex.HResult;
							// RAPID_INTERNAL_ERROR, SYNTAX_ERROR and RAPID_COMM_ERROR go to
							// ReThrowException, and any other code from the orientation command
							// goes to GenerateException.
							if (rc == ReturnCodeRobAPI.RAPID_INTERNAL_ERROR ||
								rc == ReturnCodeRobAPI.SYNTAX_ERROR ||
								rc == ReturnCodeRobAPI.RAPID_COMM_ERROR)
							{
								ExceptionHelp.ReThrowException(this, "RunToolCalibration", rex);
							}
							else
							{
								ExceptionHelp.GenerateException(this, "RunToolCalibration", rex);
							}
						}

						resultArray = result.Split(',');

						// Seven fields are expected, but only indices 3 to 6, the quaternion, are
						// used; the translation already came from the first command.
						if (resultArray.Length != 7)
						{
							DclConsole.WriteLine("[Dcl.DataCalibration] Error in result value when calling " +
								"CalibrateTcp. Expected '<x, y, z, q1, q2, q3, q4>' and received '{0}'", result);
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

						Orient orient = new Orient();
						orient.Q1 = float.Parse(resultArray[3], NumberStyles.Float, nfi);
						orient.Q2 = float.Parse(resultArray[4], NumberStyles.Float, nfi);
						orient.Q3 = float.Parse(resultArray[5], NumberStyles.Float, nfi);
						orient.Q4 = float.Parse(resultArray[6], NumberStyles.Float, nfi);

						// Calculate orient
						errorParam.Add(new MethodParameter("Orient", RapidDataType.ORIENT, orient));
					}
				}

				return e;
			}
			catch(DRAVEVIO.Robotics.GeneralException rex)
			{
				ExceptionHelp.ReThrowException(this, "RunToolCalibration", rex);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "RunToolCalibration", e);
			}
			return new MethodReadyEventArgs(null, false);
		}

		/// <summary>
		/// This method commits the calibration method for the data calibration.
		/// </summary>
		/// <param name="method">The executed method (not used)</param>
		/// <param name="me">The input parameters for committing this method including the result from the previously
		/// run method</param>
		private void CommitToolCalibration(Method method, MethodReadyEventArgs me)
		{
			// The cast of me.Result sits outside the try, so a failure there is not passed to the
			// exception helpers below.
			MethodParameterCollection mpc = (MethodParameterCollection)me.Result;

			try
			{
				using (RapidData rd = new RapidData(_rapidDataInfo))
				{
					// Get values from the rd
					string currentData = rd.Read(RapidData.ValueType.VAR);
					string q2, q3, trans;

					// The current value is split into three sub-values; the second is the one
					// being replaced, and the first and third are kept as read.
					RapidDataConverter.FormatDataSupportCollection formats = RapidDataConverter.GetSubValues2(currentData, true);
					q2 = formats[0].ToString(RapidDataDefinition.RapidDataFormat.DRAVEVIO);
					trans = formats[1].ToString(RapidDataDefinition.RapidDataFormat.DRAVEVIO);
					q3 = formats[2].ToString(RapidDataDefinition.RapidDataFormat.DRAVEVIO);

					MethodParameter mp;
					Pos pos;
					// The TCP entry produced by the run step is required here. Orient is present
					// only after a ToolZ or ToolXZ run.
					mp = mpc.GetParamItem("TCP");
					pos = (Pos)mp.Value;
					mp = mpc.GetParamItem("Orient");
					if (mp != null)
					{
						Orient orient = (Orient)mp.Value;

						Pose pose = new Pose();
						pose.Trans = pos;
						pose.Rot = orient;

						RapidDataConverter.FormatDataSupport formatData = formats[1];
						// With an orientation present, the whole second sub-value is replaced by
						// the new pose built from the TCP and the computed orientation.
						formatData.Text = pose.ToString();

						trans = formatData .ToString(RapidDataDefinition.RapidDataFormat.DRAVEVIO);
					}
					else
					{
						// Without an orientation, the second sub-value is split again and only its
						// first part is replaced by the TCP. Its second part, the existing
						// rotation, is kept as it was.
						RapidDataConverter.FormatDataSupportCollection pseudoPose = RapidDataConverter.GetSubValues2(trans, true);
						RapidDataConverter.FormatDataSupport formatData = pseudoPose[0];
						formatData.Text = pos.ToString();
						string[] poseStr =	{formatData.ToString(RapidDataDefinition.RapidDataFormat.DRAVEVIO),
												pseudoPose[1].ToString(RapidDataDefinition.RapidDataFormat.DRAVEVIO)};

						trans = RapidDataConverter.CreateValues(poseStr);
					}

					// The sub-values are reassembled in their original order, so only the second
					// one differs from what was read.
					string[] resultData = {q2, trans, q3};
					string newValue = RapidDataConverter.CreateValues(resultData);

					// Write tool to controller
					rd.Write(newValue, RapidData.ValueType.VAR);
					// The written text is added to the run result as newValue, so the caller can
					// see exactly what was stored.
					mpc.Add(new MethodParameter("newValue", RapidDataType.STRING, newValue));
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException rex)
			{
				ExceptionHelp.ReThrowException(this, "CommitToolCalibration", rex);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "CommitToolCalibration", e);
			}
		}
	}
}
