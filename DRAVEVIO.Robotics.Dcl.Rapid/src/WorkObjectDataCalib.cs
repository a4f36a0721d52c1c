/*
 * Calibrates a RAPID work object's user and object frames through the controller and writes the
 * results back. The constructor reads the stored value once to learn whether the user frame is
 * program-defined and which unit holds it. CalibrationFrameMethods supplies templates describing
 * how one frame is measured, and CalibrationMethods supplies a Method whose UFrameMethod and
 * OFrameMethod parameters take such templates. Running that Method calls RunWorkObjCalibration,
 * which uses RunFrameCalibration for each frame not set to "NoChange" and collects poses under
 * "User" and "Object". Commit then calls CommitWorkObjectCalibration to rewrite the two pose
 * members.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    using System;
    using System.Globalization;
    using System.Text;
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Controllers;
    using DRAVEVIO.Robotics.Controllers.RapidDomain;
    using DRAVEVIO.Robotics.Controllers.EventLogDomain;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Dcl.Internal;

    internal class WorkObjectDataCalib : DataCalibBase
    {
        #region Fields
        /// <summary>
        /// True when sub-value 1 of the work object reads "TRUE" in any letter case.
        /// </summary>
        private bool _ufProg;
        /// <summary>
        /// Sub-value 2 of the work object with its first and last characters removed; an empty
        /// string makes Moveable false.
        /// </summary>
        private string _ufMec;
        private object _ufMecInfo;
        /// <summary>
        /// Starts as a new Pose and changes only through the UserFrame setter while Moveable holds.
        /// </summary>
        private Pose _userFrame;

        //The collections of methods to calibrate:
        private MethodCollection _calibrationMethods = null;
        /// <summary>
        /// Built on the first read of CalibrationFrameMethods and reused afterwards. It is reset to
        /// null if building fails, so the next read tries again.
        /// </summary>
        private MethodCollection _calibrationFrameMethods = null;
        #endregion

        #region Properties
        /// <summary>
        ///  Get if frame is defined on a program.
        /// </summary>
        public bool UfProg
        {
            get { return _ufProg; }
        }

        /// <summary>
        /// Get the defined user frame source.
        /// In the case the user frame is defined on a program, UfMec will have no value.
        /// </summary>
        public string UfMec
        {
            get { return _ufMec; }
        }

        /// <summary>
        /// Get/Set a generic object defining extra information about the User Frame source.
        /// In the case the UfMec is a mechanical unit, the RobTarget will be assigned here.
        /// </summary>
        public object UfMecInfo
        {
            get { return _ufMecInfo; }
            set { _ufMecInfo = value; }
        }

        /// <summary>
        /// Get if the user frame is defined in relation to a mechanical unit (UfProg is false and UfMec is not empty).
        /// If true, then the defined frame is the 'UserFrame' 
        /// If false, then the 'UserFrame' is in relation to the world.
        /// </summary>
        public bool Moveable
        {
            // True only when _ufProg is false and the unit name is non-empty; a program-defined
            // frame or an empty name gives false.
            get { return (!_ufProg && _ufMec != string.Empty); }
        }

        /// <summary>
        /// Gets/Sets the UserFrame value
        /// </summary>
        public Pose UserFrame
        {
            get { return _userFrame; }
            set
            { 
                // Assignments are ignored while Moveable is false, so a caller-set frame never
                // reaches RunWorkObjCalibration for a fixed user frame.
                if (Moveable)
                    _userFrame = value;
            }
        }
        #endregion
        #region Methods
        public WorkObjectDataCalib(RapidDataInfo dataInfo)
            : base(dataInfo)
        {
            try
            {
                using (RapidData rd = new RapidData(dataInfo))
                {
                    // Reads the whole work object value as one string, which GetSubValues2 splits
                    // into top-level members; indexes 1 and 2 are used here.
                    string bufString = rd.Read(RapidData.ValueType.Value);

                    RapidDataConverter.FormatDataSupportCollection bufs =
                        RapidDataConverter.GetSubValues2(bufString, false);

                    _ufProg = (String.Compare(bufs[1].Text, "TRUE", true) == 0);
                    // The next step drops one character at each end, so a 7-character text keeps
                    // its 5 inner characters; text shorter than two characters stays as read.
                    _ufMec = bufs[2].Text;
                    //Remove '\' ...
                    if (_ufMec.Length >= 2) _ufMec = _ufMec.Substring(1, _ufMec.Length - 2);
                }

                _ufMecInfo = null;
                // UserFrame returns this default until a moveable frame is assigned.
                _userFrame = new Pose();
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                // GeneralException goes to ReThrowException and other errors to GenerateException;
                // the private calibration methods below use the same split.
                ExceptionHelp.ReThrowException(this, "WorkObjectDataCalib", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "WorkObjectDataCalib", ex);
            }
        }

        /// <summary>
        /// Collection of methods used for calibrate the frame (num of points, selection of points, ..)
        /// </summary>
        public MethodCollection CalibrationFrameMethods
        {
            get
            {
                try
                {
                    if (null == _calibrationFrameMethods)
                    {
                        // Once built, every read returns this same instance, so edits to its
                        // methods' parameters are visible to every later reader.
                        _calibrationFrameMethods = new MethodCollection();

                        //No change method
                        Method m = new Method("NoChange", string.Empty, string.Empty);
                        // "NoChange" has no parameters; the calibration code compares a frame
                        // method's Name with this text to skip that frame.
                        _calibrationFrameMethods.Add(m);

                        MethodParameterCollection pX1 = new MethodParameterCollection();
                        MethodParameterCollection pY1 = new MethodParameterCollection();

                        pX1.Add(new MethodParameter("PointX1", RapidDataType.Pose));
                        pX1.Add(new MethodParameter("PointX2", RapidDataType.Pose));
                        pY1.Add(new MethodParameter("PointY1", RapidDataType.Pose));

                        // Template for measuring a frame from points. Its defaults ask for two X
                        // points and one Y point, held as Pose parameters in the PointsX and
                        // PointsY collections, which RunFrameCalibration reads by these exact
                        // names.
                        m = new Method("WobjFrameCalib", string.Empty, "UAS_RAPID_EDIT");

                        // The counts are boxed ints; RunFrameCalibration casts them straight to
                        // int, so a value of another numeric type would fail the cast.
                        m.Parameters.Add(new MethodParameter("NumPointsX", RapidDataType.Num, 2));
                        m.Parameters.Add(new MethodParameter("NumPointsY", RapidDataType.Num, 1));
                        m.Parameters.Add(new MethodParameter("PointsX", RapidDataType.multiPose, pX1));
                        m.Parameters.Add(new MethodParameter("PointsY", RapidDataType.multiPose, pY1));
                        // No RunMethodCallback or CommitMethodCallback is set here;
                        // RunWorkObjCalibration reads only the Name and Parameters of such a
                        // method.
                        _calibrationFrameMethods.Add(m);
                    }
                }
                catch (Exception e)
                {
                    // Clearing the field keeps a half-built collection from being returned later;
                    // the next read rebuilds it from scratch.
                    _calibrationFrameMethods = null;
                    ExceptionHelp.GenerateException(this, "get_CalibrationFrameMethods", e);
                }

                return _calibrationFrameMethods;
            }
        }

        /// <summary>
        /// Collection of methods to calibrate the WorkObject
        /// </summary>
        public MethodCollection CalibrationMethods
        {
            get
            {
                try
                {
                    if (null == _calibrationMethods)
                    {
                        //Create the Calibrate WorkObj method and its delegates:
                        _calibrationMethods = new MethodCollection();
                        // Both parameters start with null values, and the caller must set each to
                        // a Method, such as one from CalibrationFrameMethods, before running.
                        Method m = new Method("FramesCalib", "Wobj", "UAS_RAPID_EDIT");

                        //Parameters of the method:
                        m.Parameters.Add(new MethodParameter("UFrameMethod", RapidDataType.Method));
                        m.Parameters.Add(new MethodParameter("OFrameMethod", RapidDataType.Method));

                        //Assign delegates to run the calibration and commit the result.
                        m.RunMethodCallback = new RunMethodDelegate(RunWorkObjCalibration);
                        // Both delegates are bound to this instance, so running and committing act
                        // on this work object's RAPID data and URL.
                        m.CommitMethodCallback = new CommitMethodDelegate(CommitWorkObjectCalibration);

                        //Add the created method to the collection:
                        _calibrationMethods.Add(m);
                    }
                }
                catch (Exception e)
                {
                    _calibrationMethods = null;
                    ExceptionHelp.GenerateException(this, "get_CalibrationMethods", e);
                }

                return _calibrationMethods;
            }
        }

        #region Private methods
        /// <summary>
        ///  Calibration of a specific frame.
        /// </summary>
        /// <param name="meRes">Previous frame calibration methodreadya event arguments</param>
        /// <param name="args">'User' or 'Object', depends on the kind of frame to calibrate</param>
        /// <param name="userFrameRobTarget">When calling for object frame, must be 
        /// the target coordinates and orientation made by the user frame calibration.</param>
        private void RunFrameCalibration(Method method, MethodParameterCollection parameters, 
            ref MethodReadyEventArgs meRes, string args, object userFrameRobTarget)
        {
            try
            {

                // Counts and point lists come from the frame method's own parameters, laid out as
                // in CalibrationFrameMethods.
                int np = (int)parameters.GetParamItem("NumPointsX").Value;
                MethodParameterCollection pp = (MethodParameterCollection)parameters.GetParamItem("PointsX").Value;
                int np_y = (int)parameters.GetParamItem("NumPointsY").Value;
                MethodParameterCollection pp_y = (MethodParameterCollection)parameters.GetParamItem("PointsY").Value;

                // Zero points on either axis or a missing list stops the calibration with an
                // ArgumentException, which the outer catch reports through GenerateException.
                if (np == 0 || np_y == 0 || pp == null || pp_y == null)
                {
                    throw new ArgumentException("[Dcl.DataCalibration] " +
                        "Error: There are no pointsX or pointsY points to calculate the {0} frame", args);
                }

                StringBuilder buf = new StringBuilder();
                int total_points = 0;

                //Prepare the robtarget of defined user frame, when calculating the object frame:
                //Data will be received as a string of pattern: pos(x,y,z) orient(q1, q2, q3, q4)
                if (userFrameRobTarget != null)
                {
                    // The user frame from the earlier step is written first as a position and
                    // orientation pair, and it counts as one extra point.
                    string valueRobTarget = RapidDataConverter.CreateValues(new string[] {
                        ((RobTarget)userFrameRobTarget).Trans.ToString(),
                        ((RobTarget)userFrameRobTarget).Rot.ToString() });

                    buf.Append(RapidDataConverter.FormatDataString(valueRobTarget));
                    total_points++;
                }

                // X points are appended first and then Y points, after any user frame target.
                AppendPointsArray(pp, null, np, buf);
                AppendPointsArray(pp_y, null, np_y, buf);

                // Example: an object frame with the default counts gives 1 + 2 + 1 = 4 points, and
                // a user frame gives 2 + 1 = 3.
                total_points += (np + np_y);

                StringBuilder cmdArguments = new StringBuilder();
                cmdArguments.Append("-Method ");

                // A user frame target switches the method to "ObjectInFrame"; otherwise args names
                // it, giving for example "-Method User -Origin 2 -Points 3 POSE " followed by the
                // point data.
                if (null != userFrameRobTarget)
                    cmdArguments.Append("ObjectInFrame");
                else
                    cmdArguments.Append(args);

                cmdArguments.Append(" -Origin 2 -Points ");
                cmdArguments.Append(total_points.ToString());
                cmdArguments.Append(" POSE ");
                cmdArguments.Append(buf.ToString());

                string res = string.Empty;
                using (CmdServer cmdServ = CmdServer.CreateCmdServer())
                {
                    // The "Calib" command is sent to the controller at _url, and its reply lands
                    // in res.
                    try
                    {
                        //Tries to run the calibration methods:
                        cmdServ.Get(this._url, "Calib", cmdArguments.ToString(), out res);
                    }
                    catch (DRAVEVIO.Robotics.GeneralException ex)
                    {
                        ReturnCodeRobAPI code = (ReturnCodeRobAPI)ex.HResult;

                        // Not-found and no-calibration-data codes go to ReThrowException so the
                        // caller sees the controller's code; all other controller errors go
                        // through GenerateException.
                        if (code == ReturnCodeRobAPI.RAPID_ERR_PROG_NOTFOUND ||
                            code == ReturnCodeRobAPI.RAPID_ERR_MOD_NOTFOUND ||
                            code == ReturnCodeRobAPI.RAPID_ERR_SYM_NOTFOUND ||
                            code == ReturnCodeRobAPI.RAPID_LOC_NOT_FOUND ||
                            code == ReturnCodeRobAPI.RAPIDSYMBOLACCESS_ERR_NOT_FOUND ||
                            code == ReturnCodeRobAPI.CMCALIB_ERR_NOCALIBDATA)
                        {
                            ExceptionHelp.ReThrowException(this, "RunFrameCalibration", ex);
                        }
                        else
                            ExceptionHelp.GenerateException(this, "RunFrameCalibration", ex);

                    }

                    //Split the result in seven pieces: x, y, z, q1, q2, q3, q4
                    string[] qs = res.Split(new char[] { ',' });

                    // The reply is expected as seven comma-separated numbers; any other count is
                    // only written to DclConsole, and parsing continues.
                    if (7 != qs.Length)
                    {
                        DclConsole.WriteLine("[Dcl.DataCalibration] Error in result value when calling Calibrate {0}. " +
                            "Expected 'x, y, z, q1, q2, q3, q4' and received '{1}'", args, res);
                    }

                    // Angle brackets around the whole reply are trimmed from the first and last
                    // pieces, so "<1,2,3,1,0,0,0>" parses as seven plain numbers.
                    if (qs[0].StartsWith("<"))
                        qs[0] = qs[0].Substring(1);

                    if (qs[qs.Length - 1].EndsWith(">"))
                        qs[qs.Length - 1] = qs[qs.Length - 1].Substring(0, qs[qs.Length - 1].Length - 1);

                    Pose retValue = new Pose();
                    // The en-US number format makes '.' the decimal separator whatever the current
                    // culture is.
                    NumberFormatInfo defFormatInfo = new CultureInfo("en-US", false).NumberFormat;

                    retValue.Trans.X = float.Parse(qs[0], System.Globalization.NumberStyles.Float, defFormatInfo);
                    retValue.Trans.Y = float.Parse(qs[1], System.Globalization.NumberStyles.Float, defFormatInfo);
                    retValue.Trans.Z = float.Parse(qs[2], System.Globalization.NumberStyles.Float, defFormatInfo);
                    retValue.Rot.Q1 = float.Parse(qs[3], System.Globalization.NumberStyles.Float, defFormatInfo);
                    retValue.Rot.Q2 = float.Parse(qs[4], System.Globalization.NumberStyles.Float, defFormatInfo);
                    retValue.Rot.Q3 = float.Parse(qs[5], System.Globalization.NumberStyles.Float, defFormatInfo);
                    retValue.Rot.Q4 = float.Parse(qs[6], System.Globalization.NumberStyles.Float, defFormatInfo);

                    //Here we return a parameter collection holding the calculated frame, named by the kind of frame: 
                    MethodParameterCollection meParams = new MethodParameterCollection();

                    // The first frame calibrated creates the result collection and marks success.
                    // A later call with the same meRes appends to that collection, so one result
                    // can hold both "User" and "Object".
                    if (null == meRes.Result)
                    {
                        meRes = new MethodReadyEventArgs(meParams, true);
                    }
                    else
                    {
                        meParams = (MethodParameterCollection)meRes.Result;
                    }

                    // The pose is stored under the frame kind given in args, typed robTarget but
                    // holding a Pose value, which callers cast back to Pose.
                    meParams.Add(new MethodParameter(args, RapidDataType.robTarget, retValue));
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "RunFrameCalibration", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "RunFrameCalibration", ex);
            }
        }


        /// <summary>
        ///  Controller response when requested a work object calibration
        /// </summary>
        private MethodReadyEventArgs RunWorkObjCalibration(Method method, MethodParameterCollection parameters)
        {
            try
            {
                // Starts as a failed, empty result; it becomes successful only when
                // RunFrameCalibration calculates at least one frame.
                MethodReadyEventArgs res = new MethodReadyEventArgs(null, false);

                MethodParameter pu = method.Parameters.GetParamItem("UFrameMethod");
                Method muf = (Method)pu.Value;

                Pose userFrame = new Pose();

                // A moveable frame takes the pose set through UserFrame and never calibrates the
                // user frame, whatever UFrameMethod names.
                if (Moveable == true)
                {
                    userFrame = UserFrame;
                }
                else //Specific things are not  moveable, so nothing was specified by the user
                {
                    // For a fixed frame with "NoChange", the current user frame is read back from
                    // the controller so the object frame can still be calibrated relative to it.
                    if (muf.Name == "NoChange")
                    {
                        //Get the current value ...
                        using (RapidData rd = new RapidData(this._rapidDataInfo))
                        {
                            string bufString = rd.Read(RapidData.ValueType.Value);

                            RapidDataConverter.FormatDataSupportCollection bufs =
                                RapidDataConverter.GetSubValues2(bufString, false);

                            //Remove the first '\' and last '\', '[' and ']'
                            string buf = RapidDataConverter.FormatDataString(bufs[3].Text);
                            // Drops the bracket characters at both ends before splitting; the
                            // seven pieces are x, y, z and then four quaternion parts.
                            buf = buf.Substring(1, buf.Length - 2);

                            string[] qs = buf.Split(new char[] { ',' });
                            NumberFormatInfo defFormatInfo = new CultureInfo("en-US", false).NumberFormat;

                            userFrame.Trans.X = float.Parse(qs[0], System.Globalization.NumberStyles.Float, defFormatInfo);
                            userFrame.Trans.Y = float.Parse(qs[1], System.Globalization.NumberStyles.Float, defFormatInfo);
                            userFrame.Trans.Z = float.Parse(qs[2], System.Globalization.NumberStyles.Float, defFormatInfo);
                            userFrame.Rot.Q1 = float.Parse(qs[3], System.Globalization.NumberStyles.Float, defFormatInfo);
                            userFrame.Rot.Q2 = float.Parse(qs[4], System.Globalization.NumberStyles.Float, defFormatInfo);
                            userFrame.Rot.Q3 = float.Parse(qs[5], System.Globalization.NumberStyles.Float, defFormatInfo);
                            userFrame.Rot.Q4 = float.Parse(qs[6], System.Globalization.NumberStyles.Float, defFormatInfo);
                        }
                    }
                    else
                    {
                        //Run the calibration ...
                        RunFrameCalibration(muf, muf.Parameters, ref res, "User", null);

                        // A failed user frame calibration ends the run before the object frame is
                        // attempted.
                        if (!res.Success)
                            return res;

                        // The pose comes from the "User" entry that RunFrameCalibration appended
                        // to the result collection.
                        pu = ((MethodParameterCollection)res.Result).GetParamItem("User");
                        userFrame = (Pose)pu.Value;
                    }
                }

                //Also calculate the object frame
                pu = method.Parameters.GetParamItem("OFrameMethod");
                Method mOf = ((Method)pu.Value);

                // When both frame methods are "NoChange", or the frame is moveable and this one is
                // "NoChange", res stays (null, false), and Method.Commit then refuses to run.
                if (mOf.Name != "NoChange")
                {
                    // The user frame, whether set, read back or calibrated, is passed as a
                    // RobTarget so RunFrameCalibration places it first in the point list.
                    RobTarget targetUserFrame = new RobTarget();
                    targetUserFrame.Trans = userFrame.Trans;
                    targetUserFrame.Rot = userFrame.Rot;

                    RunFrameCalibration(mOf, mOf.Parameters, ref res, "Object", targetUserFrame);
                }

                return res;
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "RunWorkObjCalibration", ex);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "RunWorkObjCalibration", e);
            }

            // Reached only when an exception was reported and GenerateException returned; the run
            // then counts as failed.
            return new MethodReadyEventArgs(null, false);
        }

        /// <summary>
        ///   Actually change the framework values.
        /// </summary>
        private void CommitWorkObjectCalibration(Method method, MethodReadyEventArgs me)
        {
            try
            {
                // The result collection built during the run; Method.Commit calls this only after
                // a successful run, when this collection exists.
                MethodParameterCollection pRes = (MethodParameterCollection)me.Result;

                using (RapidData rd = new RapidData(this._rapidDataInfo))
                {
                    string bufString = rd.Read(RapidData.ValueType.Value);

                    // The value is read again here, so members 0 to 2 keep whatever the controller
                    // holds now; members 3 and 4 are the user and object frames.
                    RapidDataConverter.FormatDataSupportCollection bufs =
                        RapidDataConverter.GetSubValues2(bufString, true);

                    //Each pose gets stored in a member string ( in this pattern, pose x y z q1 q2 q3 q4)
                    string valueUfPose = bufs[3].ToString(RapidDataDefinition.RapidDataFormat.Value);
                    string valueOfPose = bufs[4].ToString(RapidDataDefinition.RapidDataFormat.Value);

                    //We check if we must calibrate the user frame:
                    MethodParameter p = method.Parameters.GetParamItem("UFrameMethod");
                    Method mOF = ((Method)p.Value);

                    // A moveable frame's user pose is never written, even when it was used for the
                    // object calibration; for a fixed frame the new "User" pose replaces member 3.
                    if (mOF.Name != "NoChange" && !Moveable)
                    {
                        p = pRes.GetParamItem("User");
                        RapidDataConverter.FormatDataSupport ufData = bufs[3];
                        ufData.Text = ((Pose)p.Value).ToString();
                        valueUfPose = ufData.ToString(RapidDataDefinition.RapidDataFormat.Value);
                    }

                    //We check if we must calibrate the Object frame:
                    p = method.Parameters.GetParamItem("OFrameMethod");
                    mOF = ((Method)p.Value);

                    // Only a calibrated object frame replaces member 4; "NoChange" keeps the value
                    // just read.
                    if (mOF.Name != "NoChange")
                    {
                        p = pRes.GetParamItem("Object");
                        RapidDataConverter.FormatDataSupport ofData = bufs[4];
                        ofData.Text = ((Pose)p.Value).ToString();
                        valueOfPose = ofData.ToString(RapidDataDefinition.RapidDataFormat.Value);
                    }

                    //Create the full value string:
                    string newValue = RapidDataConverter.CreateValues(
                        new string[] { bufs[0].ToString(RapidDataDefinition.RapidDataFormat.Value), 
                                       bufs[1].ToString(RapidDataDefinition.RapidDataFormat.Value), 
                                       bufs[2].ToString(RapidDataDefinition.RapidDataFormat.Value),
                                       valueUfPose,
                                       valueOfPose});

                    //Commit the new value to the controller:                    
                    rd.Write(newValue, RapidData.ValueType.Value);

                    // The written string is appended to the same result collection that Method
                    // holds, so after Commit it can be read back under "newValue".
                    pRes.Add(new MethodParameter("newValue", RapidDataType.String, newValue));
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "CommitWorkObjectCalibration", ex);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CommitWorkObjectCalibration", e);
            }
        }
        #endregion

        #endregion
    }
}
