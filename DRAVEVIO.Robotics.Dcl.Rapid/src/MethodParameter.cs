/*
 * Named, typed values passed to and returned from Method callbacks, plus the list that holds them.
 * A MethodParameter pairs a name and a RapidDataType with a settable object value. For the
 * multiPose type that value is itself a MethodParameterCollection, which is why cloning recurses
 * between MethodParameter.Clone and MethodParameterCollection.CloneDeep. The collection adds typed
 * indexing and lookup by name, which the calibration code uses to fetch its inputs and results.
 */
namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    using System;
    using System.Collections;
    using DRAVEVIO.Robotics.Controllers;
    using DRAVEVIO.Robotics.Controllers.RapidDomain;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics;

    public class MethodParameter : FPBase
    {
        #region Fields
        private string _name;
        private object _value;
        /// <summary>
        /// Name and type are fixed at construction; only Value can change afterwards.
        /// </summary>
        private RapidDataType _type;
        #endregion

        #region Properties

        /// <summary>
        /// Get the method parameter name 
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Get/Set the value of the parameter
        /// </summary>
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Get the method parameter type
        /// </summary>
        public RapidDataType Type
        {
            get { return _type; }
        }
        #endregion

        #region Constructors
        public MethodParameter()
        {
            // The parameterless form yields a String parameter named "No Name" with a null value.
            Init("No Name", RapidDataType.String, null);
        }

        public MethodParameter(string name, RapidDataType type)
        {
            Init(name, type, null);
        }

        public MethodParameter(string name, RapidDataType type, object value)
        {
            Init(name, type, value);
        }

        private void Init(string name, RapidDataType type, object value)
        {
            _name = name;
            _type = type;
            _value = value;
        }
        #endregion

        #region Public methods
        public MethodParameter Clone()
        {
            try
            {
                // The copy gets the same value reference, so for most types the original and the
                // copy share one value object.
                MethodParameter p = new MethodParameter(_name, _type, _value);

                if (p.Type == RapidDataType.multiPose)
                {
                    // A multiPose value must be a MethodParameterCollection, or the cast fails and
                    // the error goes to the catch. Its copy is deep, so changing points in the
                    // clone leaves the original's points untouched.
                    p.Value = ((MethodParameterCollection)p.Value).CloneDeep();
                }

                return p;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Clone", e);
            }

            return null;            
        }
        #endregion
    }

    public class MethodParameterCollection : ArrayList
    {
        #region Constructor
        public MethodParameterCollection()
        {
            DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this);
        }
        #endregion

        #region Public methods - Collection
        /// <summary>
        /// Shallow copy: a new collection with the same items in the same order, while the items
        /// themselves are not copied.
        /// </summary>
        public MethodParameterCollection Clone()
        {
            try
            {
                Array items;
                items = System.Array.CreateInstance(typeof(object), base.Count);
                CopyTo(items, 0);

                MethodParameterCollection q = new MethodParameterCollection();

                foreach (Object p in items)
                {
                    q.Add(p);
                }

                return q;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Clone", ex);
            }

            return null;
        }

        public MethodParameterCollection CloneDeep()
        {
            try
            {
                Array items;
                items = System.Array.CreateInstance(typeof(object), base.Count);
                CopyTo(items, 0);

                MethodParameterCollection q = new MethodParameterCollection();

                // Each item is cast to MethodParameter and cloned, so the recursion also reaches
                // nested point collections of multiPose items. An item of any other type makes the
                // cast throw.
                foreach (MethodParameter p in items)
                {
                    q.Add(p.Clone());
                }

                return q;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloneDeep", ex);
            }

            return null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Typed read and write access. A bad index or an item that is not a MethodParameter is
        /// reported through ExceptionHelp and yields null if that call returns.
        /// </summary>
        public new MethodParameter this[int index]
        {
            get
            {
                try
                {
                    return (MethodParameter)base[index];
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_this", ex);
                }

                return null;
            }

            set
            {
                try
                {
                    base[index] = value;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set_this", ex);
                }
            }
        }

        //Additional command:
        public MethodParameter GetParamItem(string paramName)
        {
            try
            {
                foreach (MethodParameter para in this)
                {
                    // Names compare with case-sensitive ordinal equality, and the first match wins
                    // when names repeat.
                    if (para.Name == paramName)
                    {
                        return para;
                    }
                }

                //When string is not found, warm the developer : 
                DclConsole.WriteLine("[Dcl.MethodParameterCollection] Warning: unable to find the parameter '{0}'", paramName);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetParamItem", ex);
            }

            // A missing name gives null after the warning, so callers must have added the
            // parameter beforehand.
            return null;
        }
        #endregion
    }
}
