namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	using System;
	using System.Text;
	using DRAVEVIO.Robotics.Controllers.RapidDomain;

    /// <summary>
	/// Base class for data calibration for internal use only.
	/// </summary>
	public abstract class DataCalibBase : FPBase
	{
		/// <summary>
		/// Specifies the url of the connected controller.
		/// </summary>
		protected string _url;

		/// <summary>
		/// This represents a link to a rapid data.
		/// </summary>
		protected RapidDataInfo _rapidDataInfo;

		/// <summary>
		/// Data read-only property that gets extra information about a rapid data. See RapidDataInfo.
		/// </summary>
		public RapidDataInfo RapidDataInfo
		{
			get
			{
				return _rapidDataInfo;
			}
		}

		/// <summary>
		/// Data read-only property that gets the name of this data calibration.
		/// </summary>
		public string Name
		{
			get
			{
				return _rapidDataInfo.Name;
			}
		}

		/// <summary>
		///  Initializes the instance of the DataCalibBase class with the default initial parameters.
		/// </summary>
		/// <param name="dataInfo">Object that contains a link to the rapid data</param>
		/// <exception cref="System.ArgumentException"><paramref name="dataInfo"/> is an empty rapid data key.</exception>
		public DataCalibBase(RapidDataInfo dataInfo)
		{
			_rapidDataInfo = dataInfo;
			// The key's second '/' segment becomes the task part of the service URL. For example,
			// key "a/T1/b" gives ControllerUrl + "/RAPID/T1".
			string [] tmp = dataInfo.Url.Split('/');
			if (tmp.Length > 1)
			{
				_url = DclBase.ControllerUrl + "/RAPID/" + tmp[1];
			}
			else
			{
				// A key with no '/' splits into one element, so there is no second segment to use.
				throw new ArgumentException("DataCalibBase.DataCalibBase() : dataInfo is an empty rapid data key");
			}
		}

		/// <summary>
		/// Appends an array of points as string to a StringBuilder object
		/// </summary>
		/// <param name="pointsParam">The initial points</param>
		/// <param name="pointsParam2">The moved points</param>
		/// <param name="maxPoints">The number of points to append</param>
		/// <param name="sbPoints">The StringBuilder where to append the points</param>
		protected void AppendPointsArray(MethodParameterCollection pointsParam, MethodParameterCollection pointsParam2, int maxPoints, StringBuilder sbPoints)
		{
			try
			{
				int index = 0;
				MethodParameter point2;
				string pointStr;

				// The same index picks the moved point from pointsParam2, so both collections must
				// list their points in matching order. Entries that are neither ROBTARGET nor Pose
				// are skipped but still advance index.
				foreach(MethodParameter point in pointsParam)
				{
					if (index >= maxPoints)
						break;

					if (point.Type == RapidDataType.ROBTARGET || point.Type == RapidDataType.Pose)
					{
						// Each point entry starts with one space, so the finished text always
						// starts with a space.
						sbPoints.Append(" ");

						if (pointsParam2 != null)
						{
							point2 = (MethodParameter)pointsParam2[index];

							// With moved points, each entry holds four values in this order:
							// original translation, original rotation, moved translation, moved
							// rotation.
							pointStr = RapidDataConverter.CreateValues
                                (
                                    new string[4]{
                                                     ((RobTarget)point.Value).Trans.ToString(), 
                                                     ((RobTarget)point.Value).Rot.ToString(), 
                                                     ((RobTarget)point2.Value).Trans.ToString(), 
                                                     ((RobTarget)point2.Value).Rot.ToString()
                                                 }
                                 );
						}
						else
						{
							pointStr = RapidDataConverter.CreateValues
                            (
                                new string[2]{
                                                 ((RobTarget)point.Value).Trans.ToString(), 
                                                 ((RobTarget)point.Value).Rot.ToString()
                                             }
                            );
						}

						sbPoints.Append(RapidDataConverter.FormatDataString(pointStr));
					}

					index++;
				}
			}
			catch(Exception e)
			{
				// Any failure is passed to ExceptionHelp with this method's name.
				ExceptionHelp.GenerateException(this, "AppendPointsArray", e);
			}
		}
	}
}
