/*
 * Stores a device's menu tree and parameter descriptions, and checks values typed for those
 * parameters. Menus refer to parameters by Id, either plainly or in an apostrophe-delimited form.
 * getMenuParameter resolves those references against the parameter array, and optionally the
 * comparison array, into arrays the caller sizes from getMenuParameterCount. Entered text is
 * checked for its datatype (checkEnteredDatatypeRange, which can rewrite integers into canonical
 * form) or its edit format (checkEnteredEditValue), then against min, max and step, and optionally
 * against a relation to another parameter's current value (checkRangeRelation with
 * rangeComparison); every check returns true on failure and false on success. Assigning Parameter
 * empties the list of changed parameters kept by setActualParameterValues and rebuilds the
 * disabled-parameter list from each enum parameter's current value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

namespace UPE
{
	/// <summary>
	/// Summary description for cParamData.
	/// </summary>
	public class cParamData : IParamData, IParamGrid
	{
		//-----------Structures----------------

		public struct zDevice_Menu
		{
			/// <summary>
			/// Compared with sMenuId by getMenuParameter and getMenuParameterCount. Ids need not be
			/// unique: every menu whose Id matches is processed.
			/// </summary>
			public string			Id;
			public string			sParentId;
			public int				nLevel;

			public string			sName;
			public string			sHelp;
			/// <summary>
			/// Its Length is what getMenuParameterCount reports, so a caller gets one slot per
			/// reference, whether or not the reference resolves.
			/// </summary>
			public zParam_Reference[] arrParameter;

                }

		public struct zDisabled_Parameters
		{
			/// <summary>
			/// The parameter Id that a relation of the enum's current value points at;
			/// disabledParameterList returns these values.
			/// </summary>
			public string   sIdDisabledParameter;
			/// <summary>
			/// Id of the enum parameter whose current value produced this entry.
			/// </summary>
			public string	sIdParameter;

		}

		public struct zParam_Description
		{
			/// <summary>
			/// May be null; disabledParameters then skips the parameter even when its
			/// representation is enum.
			/// </summary>
			public zParam_Enum[]	arrEnumValues;
			public string			sAccess;
			/// <summary>
			/// Only the exact value "enum" lets a parameter's enum relations disable other
			/// parameters.
			/// </summary>
			public string			sRepresentation;

			/// <summary>
			/// Key for every lookup here: menu references, setActualParameterValues and relation
			/// targets all match on it by plain string equality, and none of them assume it is
			/// unique.
			/// </summary>
			public string			Id;
			public string			sMenuId;
			/// <summary>
			/// Selects the branch in every check method. The names handled are bool, integer8 to
			/// integer64, unsigned8 to unsigned64, float32, float64, udt, octetString,
			/// visibleString, IPv4Address, timeOfDay4, timeOfDay6 and date7.
			/// </summary>
			public string			sDatatype;
			/// <summary>
			/// Current value as text. rangeComparison uses it as the right-hand operand of a
			/// relation, disabledParameters matches it against enum values, and the default
			/// datatype branch compares lengths with it.
			/// </summary>
			public string			sValue;

			public string			sName;
			public string			sHelp;

			public string			sUnitLabel;
			/// <summary>
			/// For octetString, the exact number of hex byte pairs; for visibleString, the maximum
			/// character count.
			/// </summary>
			public int				nByteLength;
			/// <summary>
			/// For udt, the entered value must stay below 2 to this power; 64 or more removes the
			/// limit.
			/// </summary>
			public int				nBitLength;

			public bool				bParamEnabled;

			public zParam_Relation[] arrRangeRelations;

			public zParam_Range[]	arrRanges;
		}

		public struct zParam_Enum
		{
			public string			Id;
			public string			sParamEnumId;
			/// <summary>
			/// Matched by string equality against the owning parameter's sValue to find the active
			/// enum entry.
			/// </summary>
			public string			sValue;
			public string			sDatatype;
			public string			sDefault;
			public string			sLabel;
			public string			sHelp;
			/// <summary>
			/// Each entry is either a bare parameter Id or apostrophe-delimited text, and
			/// disabledParameters reads an Id from either form. Its Length is read for every entry
			/// of an enum parameter, so it must not be null there.
			/// </summary>
			public string[]			sRelations;
		}

		public struct zParam_Range
		{
			/// <summary>
			/// Bounds and step are kept as strings, the same form in which checkRangeRelation takes
			/// them.
			/// </summary>
			public string			minVal;
			public string			maxVal;
			public string			stepVal;
			public string			defaultVal;
			public string			gainVal;
			public string			offsetVal;
		}

		public struct zParam_Reference
		{
			public bool				bEnabled;
			/// <summary>
			/// Either a plain parameter Id, or text with apostrophes in which the Id is the part
			/// between the first and second apostrophe.
			/// </summary>
			public string			sRef;
		}

		public struct zParam_Relation
		{
			public string			sParamId;
			/// <summary>
			/// rangeComparison understands lt, leq, eq, geq, gt and neq; any other text there
			/// counts as a satisfied relation.
			/// </summary>
			public string			sRelation;
		}

		//-----------Variables-----------------

		private string				sDeviceName;
		/// <summary>
		/// Read and written only through DeviceMenuCount; nothing here derives it from
		/// arrDeviceMenu.Length, so the two can disagree.
		/// </summary>
		private int					nDeviceMenuCount;
		/// <summary>
		/// Returned by both DeviceMenu and Menu, and searched by Id in the menu lookups, which need
		/// it assigned first.
		/// </summary>
		private zDevice_Menu[]		arrDeviceMenu;
		
		/// <summary>
		/// Master list of descriptions. setActualParameterValues edits sValue in place here, and
		/// the menu lookups, relation lookups and disabled list all read from it.
		/// </summary>
		private zParam_Description[] arrParameterDescription;
		/// <summary>
		/// Searched only by the three-argument getMenuParameter; it must be assigned before that
		/// overload is called.
		/// </summary>
		private zParam_Description[] arrComparisonParameterDescription;

		/// <summary>
		/// Holds boxed zDisabled_Parameters. disabledParameters empties and refills this list
		/// object each time Parameter is assigned.
		/// </summary>
		private ArrayList			arrDisabledParameters = new ArrayList();

		// Only containing differences to comparison parameters
		private zParam_Description[] arrActualParameter;

		// Try it to be dynamic
		private ArrayList			arrActualParam;

		// Paths
		private string				sParameterXmlPath;

		// XmlDOM-Object
		private XmlDocument			xmldParameterXmlDOM;
        
		/// <summary>
		/// Written by the disabledParameterList getter on each read; nothing else here reads it.
		/// </summary>
		string[] disabledParametersId;

		public cParamData()
		{
			// Only the changed-parameter list is created here. The arrays stay null until their
			// properties are set, and the methods that loop over them need that done first.
			arrActualParam = new ArrayList();
		}

		// Accessors and Mutators
		public zParam_Description[] comparisonParameterDescription
		{
			get{ return arrComparisonParameterDescription; }
			set{ arrComparisonParameterDescription = value; }
		}
		/// <summary>
		/// Rebuilds the array from arrActualParam on every get. Elements are unboxed copies, so
		/// editing them changes neither arrActualParam nor arrParameterDescription.
		/// </summary>
		public zParam_Description[] ActualParameterDescription
		{
			get
			{
				arrActualParameter = new zParam_Description[arrActualParam.Count];
				for(int i = 0; i < arrActualParam.Count; i++)
					this.arrActualParameter[i] = (zParam_Description) this.arrActualParam[i];
				return arrActualParameter; 
			}
		}
		/// <summary>
		/// DeviceMenu and Menu expose the same array; only Menu can replace it.
		/// </summary>
		public zDevice_Menu[]		DeviceMenu
		{
			get{ return arrDeviceMenu; }
		}
		public zDevice_Menu[]		Menu
		{
			get{ return arrDeviceMenu; }
			set{ arrDeviceMenu = value; }
		}
		public int					DeviceMenuCount
		{
			get{ return nDeviceMenuCount; }
			set{ nDeviceMenuCount = value; }
		}
		public string				DeviceName
		{
			get{ return sDeviceName; }
			set{ sDeviceName = value; }
		}
		/// <summary>
		/// A new array empties the changed-parameter list first. disabledParameters runs after the
		/// field is set because it reads arrParameterDescription and each element's current sValue.
		/// </summary>
		public zParam_Description[] Parameter
		{
			get{ return arrParameterDescription; }
			set
			{
				arrActualParam.Clear();
				arrParameterDescription = value;
				disabledParameters();
			}
		}
		public XmlDocument			ParameterXmlDOM
		{
			get{ return xmldParameterXmlDOM; }
			set{ xmldParameterXmlDOM = value; }
		}
		public string				ParameterXmlPath
		{
			get{ return sParameterXmlPath; }
			set{ sParameterXmlPath = value; }
		}
		/// <summary>
		/// Returns the live list, not a copy. An assigned list becomes the one that
		/// disabledParameters empties and refills on the next Parameter assignment.
		/// </summary>
		public ArrayList disabledParameter
		{
			get { return arrDisabledParameters;}
			set {arrDisabledParameters = value; }
		}

		/// <summary>
		/// Builds a fresh string array of the disabled Ids, in list order and with duplicates kept,
		/// on every read.
		/// </summary>
		public string[] disabledParameterList
		{
			get 
			{disabledParametersId = new string[arrDisabledParameters.Count];

				for ( int i =0; i <arrDisabledParameters.Count;i++ )
				{
					zDisabled_Parameters aux = (zDisabled_Parameters)arrDisabledParameters[i]; 
					disabledParametersId[i] = aux.sIdDisabledParameter;
				}
				return disabledParametersId;
			}
			// Assignments are accepted and ignored.
			set{}
		}

		/// <summary>
		/// Fills arrMenuParameters from index 0 with the descriptions referenced by the menu whose
		/// Id is sMenuId, in reference order. A reference with no matching description adds
		/// nothing, which leaves default structs at the end of the array. More matches than slots
		/// throw IndexOutOfRangeException. When no menu matches, the array is not touched.
		/// </summary>
		public void getMenuParameter(string sMenuId, ref zParam_Description[] arrMenuParameters)
		{
			int nIndex = 0;
			string[] values;
			char[] c ={'\''};

			// Get the menu
			foreach(zDevice_Menu deviceMenu in this.arrDeviceMenu)
			{
				if(deviceMenu.Id == sMenuId)
				{
					// Get the parameter-reference
					foreach(zParam_Reference sMenuParamRef in deviceMenu.arrParameter)
					{
						// Splitting on the apostrophe picks the Id to look for. A plain sRef "p"
						// gives values[0] "p", while "m'p'" gives {"m","p",""}, and the lookup
						// then uses values[1] "p".
						values = sMenuParamRef.sRef.Split(c);
						// Get the parameter-description
						foreach(zParam_Description paramDescr in this.arrParameterDescription)
						{
							// Parameter searched by menuId and Id
							if(sMenuParamRef.sRef.IndexOf('\'') == -1)
							{
								if(paramDescr.Id == values[0])
								{
									// nIndex advances once per match, so a reference that matches
									// two descriptions takes two slots.
									arrMenuParameters[nIndex] = paramDescr;
									nIndex++;
								}
							}

							// Parameter searched by menuId and refId
							else if(paramDescr.Id == values[1])
							{
								// Only text between the first and second apostrophe is compared;
								// anything after the second apostrophe is ignored.
								arrMenuParameters[nIndex] = paramDescr;
								nIndex++;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Same resolution as the one-array overload, but each reference is also looked up in
		/// arrComparisonParameterDescription. nIndex and nMenuLength advance independently, so the
		/// two arrays stay position-aligned only while every reference resolves in both lists.
		/// </summary>
		public void getMenuParameter(string sMenuId, 
			ref zParam_Description[] arrMenuParameters,
			ref zParam_Description[] arrComparisonParameters)
		{
			int nIndex = 0;
			int nMenuLength = 0;

			string[] values;
			char[] c ={'\''};

			// Get the menu
			foreach(zDevice_Menu deviceMenu in this.arrDeviceMenu)
			{
				if(deviceMenu.Id == sMenuId)
				{
					// Get the parameter-reference
					foreach(zParam_Reference sMenuParamRef in deviceMenu.arrParameter)
					{
						values = sMenuParamRef.sRef.Split(c);														
						// Get the parameter-description
						foreach(zParam_Description paramDescr in this.arrParameterDescription)
						{
							// Parameter searched by menuId and Id
							if(sMenuParamRef.sRef.IndexOf('\'') == -1)
							{
								if(paramDescr.Id == values[0])
								{
									arrMenuParameters[nIndex] = paramDescr;
									nIndex++;
								}
							}

							// Parameter searched by menuId and refId
							else if(paramDescr.Id == values[1])
							{
								arrMenuParameters[nIndex] = paramDescr;
								nIndex++;
							}
						}

						// Get Comparison parameter-description
						foreach(zParam_Description paramDescr in this.arrComparisonParameterDescription)
						{
							// Parameter searched by menuId and Id
							if(sMenuParamRef.sRef.IndexOf('\'') == -1)
							{
								if(paramDescr.Id == values[0])
								{
									// nMenuLength counts comparison matches separately from
									// nIndex; a reference missing from one list shifts later
									// entries in that array only.
									arrComparisonParameters[nMenuLength] = paramDescr;
									nMenuLength++;
								}
							}

							// Parameter searched by menuId and refId
							else if(paramDescr.Id == values[1])
							{
								arrComparisonParameters[nMenuLength] = paramDescr;
								nMenuLength++;
							}

						}

					}
				}
			}

		}
		/// <summary>
		/// Reports 0 when no menu has sMenuId; the count covers references, not resolved
		/// descriptions.
		/// </summary>
		public void getMenuParameterCount(string sMenuId, out int nMenuParameterCount)
		{
			nMenuParameterCount = 0;

			// Get the menu
			foreach(zDevice_Menu deviceMenu in this.arrDeviceMenu)
			{
				if(deviceMenu.Id == sMenuId)
				{
					// When several menus share the Id, the last one in the array sets the count.
					nMenuParameterCount = deviceMenu.arrParameter.Length;
				}
			}
		}

		// Set and unset the actual valid parameter values with a temporary flag
		public void setActualParameterValues(string sParameterId, string sActualValue, bool bOldValueFlag)
		{
			// Get the parameterIndex
			for(int i=0; i < arrParameterDescription.Length; i++)
			{
				// Every description whose Id equals sParameterId gets sActualValue as its sValue.
				// With bOldValueFlag false, an updated copy is appended to arrActualParam so that
				// ActualParameterDescription lists it; with true, earlier entries are only
				// removed. The disabled-parameter list is not rebuilt here, so it keeps reflecting
				// the values as they were when Parameter was last assigned.
				if(arrParameterDescription[i].Id == sParameterId)
				{
					// Assigning through the array index changes the stored struct itself; a
					// foreach copy would not.
					arrParameterDescription[i].sValue = sActualValue;
					zParam_Description zTempParameter;

					// Delete all old instances of the parameter
					for(int j=0; j < arrActualParam.Count; j++)
					{
						// Entries are unboxed copies, and only their Id is compared. The Add below
						// boxes a new copy, so later edits to arrParameterDescription do not alter
						// entries already stored.
						zTempParameter = (zParam_Description) arrActualParam[j];
						if(zTempParameter.Id == sParameterId)
							arrActualParam.RemoveAt(j);
					}

					// Store the new value
					if(	bOldValueFlag == false)
						arrActualParam.Add(arrParameterDescription[i]);
				}
			}
		}

		/// <summary>
		/// Checks that sActualValue parses as zParameter.sDatatype and fits its width; returns
		/// false when accepted, true otherwise. Integer types first cut a trailing comma followed
		/// only by zeros, then write back the parsed number, so the ref string comes back in
		/// canonical form. Float and udt values keep their typed text apart from the comma cut.
		/// </summary>
		public bool checkEnteredDatatypeRange(ref string sActualValue, zParam_Description zParameter, out string sFailureInfo)
		{
			// Stays null on success; the default branch also leaves it null when it fails.
			sFailureInfo = null;

			// Check if required datatype lies within the boundaries
			switch(zParameter.sDatatype)
			{
				case "bool":
					// Exactly one character, 0 or 1; anything else breaks out of the switch to the
					// closing failure.
					Regex			regEx = new Regex(@"^[0-1]{1}$");
					if(regEx.IsMatch(sActualValue))
						return false;
					break;
				case "integer8":
					// Accepts a whole number written with a comma and only zeros after it, such as
					// "-12,000"; the Remove below keeps "-12". "12,5" does not match, keeps its
					// comma and then fails the plain-digit pattern.
					regEx = new Regex(@"^[-]?[0-9]{1,3},{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					// At most three digits and an optional minus; the numeric range is checked
					// after parsing.
					regEx = new Regex(@"^[-]?[0-9]{1,3}$");
					if(regEx.IsMatch(sActualValue))
					{
							Int64 nActualVal;
						try
						{
							// Parsed as Int16 because three digits can exceed the sbyte range; the
							// comparison below keeps -128 to 127, so "200" fails.
							nActualVal = System.Convert.ToInt16(sActualValue);
							if(nActualVal <= System.Convert.ToInt16 (SByte.MaxValue) && 
								nActualVal >= System.Convert.ToInt16 (SByte.MinValue) )
							{
								// Writes back the canonical form, so "-007" becomes "-7".
								sActualValue = nActualVal.ToString();
								return false;
							}
							else
							{
								sFailureInfo = "rangeFailure";
								return true;
							}
								
						}
						catch 
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					
					
				case "integer16":
					// Five digits allow 99999; Convert.ToInt16 throws OverflowException above
					// 32767 and the catch reports rangeFailure.
					regEx = new Regex(@"^[-]?[0-9]{1,5},{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					regEx = new Regex(@"^[-]?[0-9]{1,5}$");
					if(regEx.IsMatch(sActualValue))
					{
						try
						{				
							// The conversion both limits the range and produces the canonical
							// text, so "00300" is written back as "300".
							long nActualVal = System.Convert.ToInt16(sActualValue);
								sActualValue = nActualVal.ToString();
								return false;
						}
						catch
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "integer32":
					// Ten digits can exceed Int32; values such as 3000000000 fail through the
					// overflow caught below.
					regEx = new Regex(@"^[-]?[0-9]{1,10},{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					regEx = new Regex(@"^[-]?[0-9]{1,10}$");
					if(regEx.IsMatch(sActualValue))
					{      
						try
						{
							long nActualVal = System.Convert.ToInt32(sActualValue);
							sActualValue = nActualVal.ToString();
							return false;
						}
						catch
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "integer64":
					// Nineteen digits can exceed Int64.MaxValue; the overflow from Convert.ToInt64
					// is caught as rangeFailure.
					regEx = new Regex(@"^[-]?[0-9]{1,19},{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					regEx = new Regex(@"^[-]?[0-9]{1,19}$");
					if(regEx.IsMatch(sActualValue))
					{ 
						try
						{			
							long nActualVal = System.Convert.ToInt64(sActualValue);
							sActualValue = nActualVal.ToString();
							return false;
						}
						catch
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "unsigned8":
					// No minus sign is allowed for the unsigned types, so any negative input fails
					// the pattern.
					regEx = new Regex(@"^[0-9]{1,3},{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					regEx = new Regex(@"^[0-9]{1,3}$");
					if (regEx.IsMatch(sActualValue))
					{
						try
						{
							UInt64 nActualVal = System.Convert.ToUInt16(sActualValue);
							// Parsed as UInt16 and then limited to 255, so "256" fails and "007"
							// is written back as "7".
							if(nActualVal <= System.Convert.ToUInt16(Byte.MaxValue))
							{
								sActualValue = nActualVal.ToString();
								return false;
							}
							else
							{
								sFailureInfo = "rangeFailure";
								return true;
							}
						}
						catch 
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "unsigned16":
					// Five digits can exceed 65535; Convert.ToUInt16 throws above it and the catch
					// reports rangeFailure.
					regEx = new Regex(@"^[0-9]{1,5},{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					regEx = new Regex(@"^[0-9]{1,5}$");
					if (regEx.IsMatch(sActualValue))
					{
						try
						{
							UInt64 nActualVal = System.Convert.ToUInt16(sActualValue);
							sActualValue = nActualVal.ToString();
							return false;
						}
						catch
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "unsigned32":
					// Ten digits can exceed UInt32.MaxValue; the overflow is caught as
					// rangeFailure.
					regEx = new Regex(@"^[0-9]{1,10},{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					regEx = new Regex(@"^[0-9]{1,10}$");
					if (regEx.IsMatch(sActualValue))
					{
						try
						{
							UInt64 nActualVal = System.Convert.ToUInt32(sActualValue);
							sActualValue = nActualVal.ToString();
							return false;
						}
						catch
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "unsigned64":
					// Twenty digits match the length of UInt64.MaxValue; larger numbers fail
					// through the overflow caught below.
					regEx = new Regex(@"^[0-9]{1,20},{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					regEx = new Regex(@"^[0-9]{1,20}$");
					if (regEx.IsMatch(sActualValue))
					{
						try
						{
							UInt64 nActualVal = System.Convert.ToUInt64(sActualValue);
							sActualValue = nActualVal.ToString();
							return false;
						}
						catch
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					
				case "float32":
					try
					{
						// Only test-parses with Convert and the current culture; no comma cut is
						// applied and sActualValue keeps its typed form.
						Convert.ToSingle(sActualValue);
						return false;
					}
					catch
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "float64":
					try
					{
						Convert.ToDouble(sActualValue);
						return false;
					}
					catch
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				// The limit nMaxVal is 2 to the power nBitLength, or UInt64.MaxValue from 64 bits
				// up. With nBitLength 4 the limit is 16, so 15 passes and 16 fails.
				case "udt":
					//Nominel Wert
					UInt64 nMaxVal = zParameter.nBitLength >= 64 ? UInt64.MaxValue : System.Convert.ToUInt64(
						Math.Pow( 2, Convert.ToDouble( zParameter.nBitLength )));

					// Any number of digits is allowed here; the length is limited by the UInt64
					// conversion and nMaxVal instead.
					regEx = new Regex(@"^[0-9]+,{1}[0]*$");
					if(regEx.IsMatch(sActualValue))
					{
						sActualValue = sActualValue.Remove(sActualValue.IndexOf(","), 
							sActualValue.Length-sActualValue.IndexOf(",") );
					}
					regEx = new Regex(@"^[0-9]+$");
					if (regEx.IsMatch(sActualValue))
					{
						//Actual-Unsigned
						UInt64 nActualVal;
						try
						{
							nActualVal = System.Convert.ToUInt64(sActualValue);
							// The bit-length test lets every parseable UInt64 pass from 64 bits
							// up, where nMaxVal is not a strict upper bound.
							if(nActualVal < nMaxVal || zParameter.nBitLength >= 64)
								return false;
							else
							{
								sFailureInfo = "rangeFailure";
								return true;
							}
						}
						catch	
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				default:
					// Unknown datatypes only need the same length as the current value: "abc"
					// passes against "xyz" but not against "xy". A null sValue throws here.
					if(zParameter.sValue.Length == sActualValue.Length)
						return false;
					else
						return true;
			}
		
			// Reached only from the bool branch's break; every other case returns inside the
			// switch.
			sFailureInfo = "rangeFailure";
			return true;
		}

		/// <summary>
		/// Checks the text format of string-like datatypes and returns false when sActualValue
		/// matches, true otherwise, including for datatypes not listed here. The value is never
		/// rewritten and no failure text is produced.
		/// </summary>
		public bool checkEnteredEditValue(ref string sActualValue, zParam_Description zParameter)
		{
			// Define Regex for UTC ValueDescription
			string sDay = @"((0[1-9])|([12][0-9])|(3[0-1])){1}";
			// Day accepts 01 to 31 for every month and month accepts 01 to 12; both need two
			// digits.
			string sMonth = @"((0[1-9])|(1[0-2])){1}";
			string sYear = @"[0-9]{4}";
			string sHour = @"((0[0-9])|(1[0-9])|(2[0-3])){1}";
			// Minutes and seconds accept 00 to 59.
			string sMinute = @"[012345][0-9]{1}";
			string sSecond = @"[012345][0-9]{1}";
			// An optional fraction of exactly three digits after a dot; two or four digits fail.
			string sNanoSec = @"[.]{1}[0-9]{3}";

			if(zParameter.sDatatype == "octetString")
			{
				// Needs a lowercase "0x" and exactly nByteLength hex pairs in either case. With
				// nByteLength 2, "0x1A2b" passes, while "0x1A2" and "0X1A2B" fail; with 0, only
				// "0x" passes.
				Regex regEx = new Regex(@"^0x(([0-9]|([A-F]|[a-f])){2}){"+zParameter.nByteLength+"}$");
				if(regEx.IsMatch(sActualValue))
					return false;
				else
					return true;
			}

			else if(zParameter.sDatatype == "visibleString")
			{
				// Only the length is limited, to nByteLength characters; which characters are used
				// is not checked.
				if(sActualValue.Length <= zParameter.nByteLength)
					return false;
				else 
					return true;
			}

			else if(zParameter.sDatatype == "IPv4Address")
			{
				// Each group accepts 0 to 255 without leading zeros, so 256 or 01 in any of the
				// four dotted groups fails.
				string sThreeDigits = @"(([0-9])|([1-9][0-9])|(1[0-9][0-9])|(2[0-4][0-9])|(25[0-5])){1}";
				Regex regEx = new Regex(@"^"+sThreeDigits+@"[.]{1}"+sThreeDigits+@"[.]{1}"+sThreeDigits+@"[.]{1}"+sThreeDigits+@"$");
				if(regEx.IsMatch(sActualValue))
					return false;
				else
					return true;
			}

			else if(zParameter.sDatatype == "timeOfDay6")
			{
				// Year, month and day joined by dashes, a literal T, then hours, minutes and
				// seconds with colons and the optional three-digit fraction.
				Regex regEx = new Regex(@"^"+sYear+@"[-]{1}"+sMonth+@"[-]{1}"+sDay+@"[T]{1}"+
					sHour +@"[:]{1}"+sMinute+@"[:]{1}"+sSecond+@"("+sNanoSec+"){0,1}$");
				if(regEx.IsMatch(sActualValue))
					return false;
				else
					return true;
			}

			else if(zParameter.sDatatype == "timeOfDay4")
			{
				// Time part only: hours 00 to 23, minutes and seconds 00 to 59, optional
				// three-digit fraction.
				Regex regEx = new Regex(@"^"+sHour+@"[:]{1}"+sMinute+@"[:]{1}"+sSecond+@"("+sNanoSec+"){0,1}$");
				if(regEx.IsMatch(sActualValue))
					return false;
				else
					return true;
			}

			else if(zParameter.sDatatype == "date7")
			{
				// Uses the same pattern as timeOfDay6, so the two datatypes accept the same text.
				Regex regEx = new Regex(@"^"+sYear+@"[-]{1}"+sMonth+@"[-]{1}"+sDay+@"[T]{1}"+
					sHour +@"[:]{1}"+sMinute+@"[:]{1}"+sSecond+@"("+sNanoSec+"){0,1}$");
				if(regEx.IsMatch(sActualValue))
					return false;
				else
					return true;
			}
			// Any datatype not handled above is reported as invalid.
			return true;
		}

		/// <summary>
		/// Checks that sActualValue lies within sMinValue and sMaxValue and sits on the step grid
		/// that starts at min; returns false when it does, true with rangeFailure when not. The
		/// strings are parsed with Convert and not caught, so text that would not pass
		/// checkEnteredDatatypeRange can throw here.
		/// </summary>
		public bool checkRangeRelation(
			string sActualValue, 
			string sDatatype,
			string sMaxValue, 
			string sMinValue,
			string sStepValue,
			out string sFailureInfo)
		{
			sFailureInfo = null;
			int nTest;

			switch(sDatatype)
			{
				// bool values skip the range and step test entirely.
				case "bool":
					return false;

				case "integer8":
					Int16 nIntegerActualVal;
					Int16 nIntegerMinVal;
					Int16 nIntegerMaxVal;
					Int16 nIntegerStepVal;					
					// integer8 values are held as Int16; the signed-byte limits come only from min
					// and max.
					nIntegerActualVal	= Convert.ToInt16(sActualValue);
					nIntegerMinVal		= Convert.ToInt16(sMinValue);
					nIntegerMaxVal		= Convert.ToInt16(sMaxValue);
					nIntegerStepVal		= Convert.ToInt16(sStepValue);
					// The range test runs before the subtraction, so actual minus min is never
					// negative when the step remainder is taken.
					if(nIntegerActualVal <= nIntegerMaxVal &&
						nIntegerActualVal >= nIntegerMinVal)
					{
						// With min -10, max 10 and step 5, the value 5 gives 15 % 5 = 0 and
						// passes, while 3 gives 13 % 5 = 3 and fails. The step must be nonzero,
						// because integer % 0 throws DivideByZeroException.
						nTest = (nIntegerActualVal - nIntegerMinVal) % nIntegerStepVal;
						if(nTest == 0 )
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "integer16":
					Int16 nIntegerActualVal2	= Convert.ToInt16(sActualValue);
					Int16 nIntegerMinVal2		= Convert.ToInt16(sMinValue);
					Int16 nIntegerMaxVal2		= Convert.ToInt16(sMaxValue);
					Int16 nIntegerStepVal2		= Convert.ToInt16(sStepValue);
					if(nIntegerActualVal2 <= nIntegerMaxVal2 &&
						nIntegerActualVal2 >= nIntegerMinVal2)
					{
						nTest = (nIntegerActualVal2 - nIntegerMinVal2) % nIntegerStepVal2;
						if(nTest == 0 )
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "integer32":
					Int32 nIntegerActualVal3	= Convert.ToInt32(sActualValue);
					Int32 nIntegerMinVal3		= Convert.ToInt32(sMinValue);
					Int32 nIntegerMaxVal3		= Convert.ToInt32(sMaxValue);
					Int32 nIntegerStepVal3		= Convert.ToInt32(sStepValue);
					if(nIntegerActualVal3 <= nIntegerMaxVal3 &&
						nIntegerActualVal3 >= nIntegerMinVal3)
					{
						nTest = (nIntegerActualVal3 - nIntegerMinVal3) % nIntegerStepVal3;
						if(nTest == 0 )
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "integer64":
					Int64 nIntegerActualVal4	= Convert.ToInt64(sActualValue);
					Int64 nIntegerMinVal4		= Convert.ToInt64(sMinValue);
					Int64 nIntegerMaxVal4		= Convert.ToInt64(sMaxValue);
					Int64 nIntegerStepVal4		= Convert.ToInt64(sStepValue);
					if(nIntegerActualVal4 <= nIntegerMaxVal4 &&
						nIntegerActualVal4 >= nIntegerMinVal4)
					{
						Int64 nModularVal = (nIntegerActualVal4 - nIntegerMinVal4) % nIntegerStepVal4;        
						if(nModularVal == 0 )
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "unsigned8":
					// unsigned8 and unsigned16 are both parsed as UInt16; the subtraction is done
					// in int.
					UInt16 nUnsignedActualVal	= Convert.ToUInt16(sActualValue);
					UInt16 nUnsignedMinVal		= Convert.ToUInt16(sMinValue);
					UInt16 nUnsignedMaxVal		= Convert.ToUInt16(sMaxValue);
					UInt16 nUnsignedStepVal		= Convert.ToUInt16(sStepValue);
					if(nUnsignedActualVal <= nUnsignedMaxVal &&
						nUnsignedActualVal >= nUnsignedMinVal)
					{
						nTest = (nUnsignedActualVal - nUnsignedMinVal) % nUnsignedStepVal;
						if(nTest == 0 )
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "unsigned16":
					UInt16 nUnsignedActualVal2	= Convert.ToUInt16(sActualValue);
					UInt16 nUnsignedMinVal2		= Convert.ToUInt16(sMinValue);
					UInt16 nUnsignedMaxVal2		= Convert.ToUInt16(sMaxValue);
					UInt16 nUnsignedStepVal2		= Convert.ToUInt16(sStepValue);
					if(nUnsignedActualVal2 <= nUnsignedMaxVal2 &&
						nUnsignedActualVal2 >= nUnsignedMinVal2)
					{
						nTest = (nUnsignedActualVal2 - nUnsignedMinVal2) % nUnsignedStepVal2;
						if(nTest == 0 )
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "unsigned32":
					UInt32 nUnsignedActualVal3		= Convert.ToUInt32(sActualValue);
					UInt32 nUnsignedMinVal3			= Convert.ToUInt32(sMinValue);
					UInt32 nUnsignedMaxVal3			= Convert.ToUInt32(sMaxValue);
					UInt32 nUnsignedStepVal3		= Convert.ToUInt32(sStepValue);
					if(nUnsignedActualVal3 <= nUnsignedMaxVal3 &&
						nUnsignedActualVal3 >= nUnsignedMinVal3)
					{
						// For UInt32 and UInt64 the difference cannot wrap around, since actual is
						// already known to be at least min.
						UInt32 nModularVal = (nUnsignedActualVal3 - nUnsignedMinVal3) % nUnsignedStepVal3;        
						if(nModularVal == 0 )
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "unsigned64":
					UInt64 nUnsignedActualVal4		= Convert.ToUInt64(sActualValue);
					UInt64 nUnsignedMinVal4			= Convert.ToUInt64(sMinValue);
					UInt64 nUnsignedMaxVal4			= Convert.ToUInt64(sMaxValue);
					UInt64 nUnsignedStepVal4		= Convert.ToUInt64(sStepValue);
					if(nUnsignedActualVal4 <= nUnsignedMaxVal4 &&
						nUnsignedActualVal4 >= nUnsignedMinVal4)
					{
						UInt64 nModularVal = (nUnsignedActualVal4 - nUnsignedMinVal4) % nUnsignedStepVal4;        
						if(nModularVal == 0 )
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "float32":
					if(Convert.ToSingle(sActualValue) <= Convert.ToSingle(sMaxValue) && 
						Convert.ToSingle(sActualValue) >= Convert.ToSingle(sMinValue) )
					{
						float		fFloatStepVal	= Convert.ToSingle(sStepValue);
						float		fFloatActualVal	= Convert.ToSingle(sActualValue);
						float		fFloatMinVal	=Convert.ToSingle(sMinValue);
						// The quotient counts steps from min. With min 0 and step 0.5, 1.5 gives 3
						// and passes, while 1.2 gives 2.4 and fails.
						double		nResult			= (fFloatActualVal - fFloatMinVal) / fFloatStepVal; 					
						// Rounding to three decimals lets a quotient within 0.0005 of a whole
						// number pass, such as 2.9996, which rounds to 3.000.
						if(Math.Round((double)nResult,3) % 1 == 0)
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				case "float64":
					if(Convert.ToDouble(sActualValue) <= Convert.ToDouble(sMaxValue) && 
						Convert.ToDouble(sActualValue) >= Convert.ToDouble(sMinValue) )
					{
						double		dDoubleStepVal	= Convert.ToDouble(sStepValue);
						double		dDoubleActualVal = Convert.ToDouble(sActualValue);
						double		dDoubleMinVal	=Convert.ToDouble(sMinValue);
						double		nResult1		= (dDoubleActualVal - dDoubleMinVal) / dDoubleStepVal; 					
						// Same step test in double precision, with the same three-decimal
						// tolerance.
						if(Math.Round(nResult1, 3) % 1 == 0)
							return false;
						else
						{
							sFailureInfo = "rangeFailure";
							return true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
				// udt avoids dividing by zero: a value equal to min always passes, and with a step
				// of 0 no other value does.
				case "udt":
					UInt64 nUdtActualVal		= Convert.ToUInt64(sActualValue);
					UInt64 nUdtMinValue			= Convert.ToUInt64(sMinValue);
					UInt64 nUdtMaxValue			= Convert.ToUInt64(sMaxValue);
					UInt64 nUdtStepValue		= Convert.ToUInt64(sStepValue);
					if(nUdtActualVal > nUdtMaxValue || nUdtActualVal < nUdtMinValue)
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					else
					{
						UInt64 nUdtTest = nUdtActualVal - nUdtMinValue;
						// Accepts the grid min, min+step, … up to max. With min 2, step 3 and max
						// 11, the values 2, 5, 8 and 11 pass and 7 fails.
						if (nUdtTest == 0 || (nUdtStepValue != 0 && nUdtTest % nUdtStepValue == 0))
							return false;
						sFailureInfo = "rangeFailure";
						return true;
					}
				default:
					// Unknown datatypes pass, unlike in checkEnteredEditValue.
					return false;

			}
		}

		/// <summary>
		/// Runs the same range and step test as the other overload, then compares sActualValue with
		/// the current sValue of the parameter whose Id is sRelationParamId, using the operator in
		/// sRelation. For example, with relation lt and a related value of 10, 9 passes and 10
		/// fails. Returns false only when both tests pass.
		/// </summary>
		public bool checkRangeRelation(
			string sRelation, 
			string sRelationParamId, 
			string sActualValue, 
			string sDatatype,
			string sMaxValue, 
			string sMinValue,
			string sStepValue,
			out string sRelationParamName,
			out string sFailureInfo
			)
		{
			// Both flags start true. A related Id that is never found leaves rangeRelationTest
			// true, so the call reports failure even when the step test passed; sFailureInfo then
			// stays null.
			bool rangeTest = true;
			bool rangeRelationTest = true;
			
			sRelationParamName = null;
			sFailureInfo = null;
			int nTest;

			switch(sDatatype)
			{
				case "bool":
					return false;
				case "integer8":
					Int16 nIntegerActualVal;
					Int16 nIntegerMinVal;
					Int16 nIntegerMaxVal;
					Int16 nIntegerStepVal;	
				
					nIntegerActualVal	= Convert.ToInt16(sActualValue);
					nIntegerMinVal		= Convert.ToInt16(sMinValue);
					nIntegerMaxVal		= Convert.ToInt16(sMaxValue);
					nIntegerStepVal		= Convert.ToInt16(sStepValue);
					if(nIntegerActualVal <= nIntegerMaxVal &&
						nIntegerActualVal >= nIntegerMinVal)
					{
						nTest = (nIntegerActualVal - nIntegerMinVal) % nIntegerStepVal;
						if(nTest == 0 )
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						// An out-of-range value returns here: the relation is not evaluated and
						// sRelationParamName stays null.
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						// Every description with that Id is compared, and the last one decides the
						// relation result.
						if(zParam.Id == sRelationParamId)
						{
							// The related parameter must have exactly the same datatype string;
							// otherwise a plain Exception propagates to the caller.
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							// The name is set whenever the Id is found, so a passing call can also
							// return it.
							sRelationParamName = zParam.sName;
							// rangeComparison returns true when the relation does not hold.
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								// A relation failure overwrites a rangeFailure left by the step
								// test, so when both fail the caller sees relationFailure.
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}      
					// Only a value that is on the step grid and satisfies the relation passes.
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
					
				// integer16 follows the integer8 pattern: parse, range, step remainder, then the
				// relation lookup.
				case "integer16":
					Int16 nIntegerActualVal2	= Convert.ToInt16(sActualValue);
					Int16 nIntegerMinVal2		= Convert.ToInt16(sMinValue);
					Int16 nIntegerMaxVal2		= Convert.ToInt16(sMaxValue);
					Int16 nIntegerStepVal2		= Convert.ToInt16(sStepValue);
					if(nIntegerActualVal2 <= nIntegerMaxVal2 &&
						nIntegerActualVal2 >= nIntegerMinVal2)
					{
						nTest = (nIntegerActualVal2 - nIntegerMinVal2) % nIntegerStepVal2;
						if(nTest == 0 )
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
				// integer32 uses Int32 for all four values; the flow matches integer8.
				case "integer32":
					Int32 nIntegerActualVal3	= Convert.ToInt32(sActualValue);
					Int32 nIntegerMinVal3		= Convert.ToInt32(sMinValue);
					Int32 nIntegerMaxVal3		= Convert.ToInt32(sMaxValue);
					Int32 nIntegerStepVal3		= Convert.ToInt32(sStepValue);
					if(nIntegerActualVal3 <= nIntegerMaxVal3 &&
						nIntegerActualVal3 >= nIntegerMinVal3)
					{
						nTest = (nIntegerActualVal3 - nIntegerMinVal3) % nIntegerStepVal3;
						if(nTest == 0 )
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
				// integer64 uses Int64; the flow matches integer8.
				case "integer64":
					Int64 nIntegerActualVal4	= Convert.ToInt64(sActualValue);
					Int64 nIntegerMinVal4		= Convert.ToInt64(sMinValue);
					Int64 nIntegerMaxVal4		= Convert.ToInt64(sMaxValue);
					Int64 nIntegerStepVal4		= Convert.ToInt64(sStepValue);
					if(nIntegerActualVal4 <= nIntegerMaxVal4 &&
						nIntegerActualVal4 >= nIntegerMinVal4)
					{
						Int64 nModularVal = (nIntegerActualVal4 - nIntegerMinVal4) % nIntegerStepVal4;        
						if(nModularVal == 0 )
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;

				// unsigned8 is parsed as UInt16, the same as in the other overload.
				case "unsigned8":
					UInt16 nUnsignedActualVal	= Convert.ToUInt16(sActualValue);
					UInt16 nUnsignedMinVal		= Convert.ToUInt16(sMinValue);
					UInt16 nUnsignedMaxVal		= Convert.ToUInt16(sMaxValue);
					UInt16 nUnsignedStepVal		= Convert.ToUInt16(sStepValue);
					if(nUnsignedActualVal <= nUnsignedMaxVal &&
						nUnsignedActualVal >= nUnsignedMinVal)
					{
						nTest = (nUnsignedActualVal - nUnsignedMinVal) % nUnsignedStepVal;
						if(nTest == 0 )
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
				case "unsigned16":
					UInt16 nUnsignedActualVal2	= Convert.ToUInt16(sActualValue);
					UInt16 nUnsignedMinVal2		= Convert.ToUInt16(sMinValue);
					UInt16 nUnsignedMaxVal2		= Convert.ToUInt16(sMaxValue);
					UInt16 nUnsignedStepVal2		= Convert.ToUInt16(sStepValue);
					if(nUnsignedActualVal2 <= nUnsignedMaxVal2 &&
						nUnsignedActualVal2 >= nUnsignedMinVal2)
					{
						nTest = (nUnsignedActualVal2 - nUnsignedMinVal2) % nUnsignedStepVal2;
						if(nTest == 0 )
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
				// unsigned32 uses UInt32; the subtraction stays non-negative because of the range
				// test before it.
				case "unsigned32":
					UInt32 nUnsignedActualVal3		= Convert.ToUInt32(sActualValue);
					UInt32 nUnsignedMinVal3			= Convert.ToUInt32(sMinValue);
					UInt32 nUnsignedMaxVal3			= Convert.ToUInt32(sMaxValue);
					UInt32 nUnsignedStepVal3		= Convert.ToUInt32(sStepValue);
					if(nUnsignedActualVal3 <= nUnsignedMaxVal3 &&
						nUnsignedActualVal3 >= nUnsignedMinVal3)
					{
						UInt32 nModularVal = (nUnsignedActualVal3 - nUnsignedMinVal3) % nUnsignedStepVal3;        
						if(nModularVal == 0 )
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
				// unsigned64 uses UInt64; the flow matches the other unsigned cases.
				case "unsigned64":
					UInt64 nUnsignedActualVal4		= Convert.ToUInt64(sActualValue);
					UInt64 nUnsignedMinVal4			= Convert.ToUInt64(sMinValue);
					UInt64 nUnsignedMaxVal4			= Convert.ToUInt64(sMaxValue);
					UInt64 nUnsignedStepVal4		= Convert.ToUInt64(sStepValue);
					if(nUnsignedActualVal4 <= nUnsignedMaxVal4 &&
						nUnsignedActualVal4 >= nUnsignedMinVal4)
					{
						UInt64 nModularVal = (nUnsignedActualVal4 - nUnsignedMinVal4) % nUnsignedStepVal4;        
						if(nModularVal == 0 )
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
					
				case "float32":
					if(Convert.ToSingle(sActualValue) <= Convert.ToSingle(sMaxValue) && 
						Convert.ToSingle(sActualValue) >= Convert.ToSingle(sMinValue) )
					{
						float fFloatStepVal		= Convert.ToSingle(sStepValue);
						float fFloatActualVal	= Convert.ToSingle(sActualValue);
						float fFloatMinVal		= Convert.ToSingle(sMinValue);
						// Same step quotient as in the other overload: with min 0 and step 0.25,
						// 0.75 gives 3 and passes.
						double nResult			= (fFloatActualVal - fFloatMinVal) / fFloatStepVal; 
						if(Math.Round((double)nResult,3) % 1 == 0)//wird abgerundet damit wert 14,999999999999998 genommen wird
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
				// float64 repeats the float32 test in double precision before the relation lookup.
				case "float64":
					if(Convert.ToDouble(sActualValue) <= Convert.ToDouble(sMaxValue) && 
						Convert.ToDouble(sActualValue) >= Convert.ToDouble(sMinValue) )
					{
						double dDoubleStepVal	= Convert.ToDouble(sStepValue);
						double dDoubleActualVal = Convert.ToDouble(sActualValue);
						double dDoubleMinVal	= Convert.ToDouble(sMinValue);
						double nResult			= (dDoubleActualVal - dDoubleMinVal) / dDoubleStepVal; 
						if(Math.Round(nResult,3) % 1 == 0)
							rangeTest = false;
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}
					else
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;
				// udt uses the same grid rule as the other overload: min always passes, and a step
				// of 0 allows nothing else.
				case "udt":
					UInt64 nUdtActualVal		= Convert.ToUInt64(sActualValue);
					UInt64 nUdtMinValue			= Convert.ToUInt64(sMinValue);
					UInt64 nUdtMaxValue			= Convert.ToUInt64(sMaxValue);
					UInt64 nUdtStepValue		= Convert.ToUInt64(sStepValue);
					if(nUdtActualVal > nUdtMaxValue || nUdtActualVal < nUdtMinValue)
					{
						sFailureInfo = "rangeFailure";
						return true;
					}
					else
					{
						UInt64 nUdtTest = nUdtActualVal - nUdtMinValue;
						if (nUdtTest == 0 || (nUdtStepValue != 0 && nUdtTest % nUdtStepValue == 0))
						{
							rangeTest = false;
						}
						else
						{
							sFailureInfo = "rangeFailure";
							rangeTest = true;
						}
					}


					// Check if defined relation is violated
					foreach(zParam_Description zParam in arrParameterDescription)
					{
						if(zParam.Id == sRelationParamId)
						{
							if(sDatatype != zParam.sDatatype)
								throw new Exception("The datatyps of the parameters are not equal");

							sRelationParamName = zParam.sName;
							// rangeComparison has no udt branch and returns false, so for udt the
							// relation always counts as met once the Id is found; the datatype
							// match is still enforced above.
							rangeRelationTest = rangeComparison(
								sActualValue, 
								zParam.sValue, 
								sDatatype, 
								sRelation);
							if(rangeRelationTest)
							{
								sFailureInfo = "relationFailure";
								sRelationParamName = zParam.sName;
							}
						}
					}          
					if(rangeTest == false && rangeRelationTest == false)
					{
						return false;
					}
					else 
						return true;

				// Unknown datatypes pass without any relation lookup.
				default:
					return false;

			}
		}

		/// <summary>
		/// Rebuilds arrDisabledParameters from the current sValue of every enum parameter. Each
		/// relation of the enum entry whose value matches adds one record pairing the enum
		/// parameter's Id with the Id it names. When several enum entries share the current value,
		/// each contributes, so duplicate records can appear.
		/// </summary>
		private void disabledParameters()
		{
			zDisabled_Parameters sStructure1;
			char[] cApostropheSeparator ={'\''};
			// Empties the same list object that the disabledParameter getter returns, so a caller
			// holding it sees it emptied and then refilled.
			if(arrDisabledParameters.Count > 0)
				arrDisabledParameters.RemoveRange(0,arrDisabledParameters.Count);

			for(int i=0; i < arrParameterDescription.Length; i++ )
			{
				// Only parameters with representation "enum" and an available enum-description can have dependencies
				if(arrParameterDescription[i].sRepresentation == "enum" &&
					arrParameterDescription[i].arrEnumValues != null)
				{
					// Every enum entry is examined; only those that match the current value and
					// have relations add records.
					for(int j=0; j < arrParameterDescription[i].arrEnumValues.Length; j++ )
					{
						// Only relations of the actual parameter-value are important
						if(arrParameterDescription[i].arrEnumValues[j].sRelations.Length > 0 &&
							arrParameterDescription[i].sValue == arrParameterDescription[i].arrEnumValues[j].sValue )
						{
							for(int k=0; k < arrParameterDescription[i].arrEnumValues[j].sRelations.Length; k++)
							{
								// Only explicit relations will disable parameters 
								if(arrParameterDescription[i].arrEnumValues[j].sRelations[k].IndexOf("'") != -1)
								{
									string[] strTemp;

									// Splitting on the apostrophe and taking the second-to-last
									// piece gives the text before the final apostrophe. "a'b'"
									// gives {"a","b",""} and keeps "b", while "a'b" gives
									// {"a","b"} and keeps "a".
									strTemp = arrParameterDescription[i].arrEnumValues[j].sRelations[k].Split(cApostropheSeparator);
									sStructure1.sIdParameter			= arrParameterDescription[i].Id;
									sStructure1.sIdDisabledParameter	= strTemp[strTemp.Length-2];
								}
								else
								{
									// Text without an apostrophe is used as the disabled Id
									// unchanged.
									sStructure1.sIdParameter			= arrParameterDescription[i].Id;
									sStructure1.sIdDisabledParameter	= 
										arrParameterDescription[i].arrEnumValues[j].sRelations[k];
								}
								// sStructure1 is a struct, so Add boxes a copy; reusing the local
								// for the next relation does not change records already stored.
								arrDisabledParameters.Add(sStructure1);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks sActualValue against sRelationValue with the operator in sRelation and returns
		/// true when the relation is violated, false when it holds. An unknown datatype (including
		/// bool and udt) or an unknown operator falls through to false. Both strings go through
		/// Convert, which turns a null string into 0 and throws on text it cannot parse.
		/// </summary>
		private bool rangeComparison(
			string sActualValue,
			string sRelationValue,
			string sDatatype,
			string sRelation)
		{
			// Declaration of variables
			Int16		nIntegerActualValue		= 0;
			Int32		nIntegerActualValue32	= 0;
			Int64		nIntegerActualValue64	= 0;
			UInt16		nUnsignedActualValue	= 0;
			UInt32		nUnsignedActualValue32	= 0;
			UInt64		nUnsignedActualValue64	= 0;
			float		nFloatActualValue		= 0;
			double		nDoubleActualValue		= 0;

			Int16		nIntegerRelationalValue		= 0;
			Int32		nIntegerRelationalValue32	= 0;
			Int64		nIntegerRelationalValue64	= 0;
			UInt16		nUnsignedRelationalValue	= 0;
			UInt32		nUnsignedRelationalValue32	= 0;
			UInt64		nUnsignedRelationalValue64	= 0;
			float		nFloatRelationalValue		= 0;
			double		nDoubleRelationalValue		= 0;
			// integer8 values are compared as Int16, so numbers beyond the signed-byte range still
			// compare correctly.
			if(sDatatype == "integer8")
			{
				 nIntegerActualValue		= Convert.ToInt16(sActualValue);
				 nIntegerRelationalValue		= Convert.ToInt16(sRelationValue);
				// Reads as actual lt related: with a related value of 10, an actual 5 returns
				// false (relation met) and 10 returns true.
				if(sRelation == "lt")
        {
          if(nIntegerActualValue < nIntegerRelationalValue)
            return false;
          else 
            return true;
        }
        if(sRelation == "leq")
        {
          if(nIntegerActualValue <= nIntegerRelationalValue)
            return false;
          else 
            return true;
        }
        if(sRelation == "eq")
        {
          if(nIntegerActualValue == nIntegerRelationalValue)
            return false;
          else
            return true;
        }
        if(sRelation == "geq")
        {
          if(nIntegerActualValue >= nIntegerRelationalValue)
            return false;
          else
            return true;
        }
        if(sRelation == "gt")
        {
          if(nIntegerActualValue > nIntegerRelationalValue)
            return false;
          else 
            return true;
        }
        // neq is violated only when the two parsed numbers are equal.
        if(sRelation == "neq")
        {
          if(nIntegerActualValue != nIntegerRelationalValue)
            return false;
          else 
            return true;
        }

			}	
			if(sDatatype == "integer16")
			{
				 nIntegerActualValue		= Convert.ToInt16(sActualValue);
				 nIntegerRelationalValue	= Convert.ToInt16(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nIntegerActualValue < nIntegerRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq")
        {
          if(nIntegerActualValue <= nIntegerRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nIntegerActualValue == nIntegerRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nIntegerActualValue >= nIntegerRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nIntegerActualValue > nIntegerRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nIntegerActualValue != nIntegerRelationalValue)
            return false;
          else 
            return true;
        }
			}
			if(sDatatype == "integer32")
			{
				 nIntegerActualValue32	= Convert.ToInt32(sActualValue);
				 nIntegerRelationalValue32 = Convert.ToInt32(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nIntegerActualValue32 < nIntegerRelationalValue32)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq")
        {
          if(nIntegerActualValue32 <= nIntegerRelationalValue32)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nIntegerActualValue32 == nIntegerRelationalValue32)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nIntegerActualValue32 >= nIntegerRelationalValue32)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nIntegerActualValue32 > nIntegerRelationalValue32)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nIntegerActualValue32 != nIntegerRelationalValue32)
            return false;
          else 
            return true;
        }
			}
			if(sDatatype == "integer64")
			{
				 nIntegerActualValue64		= Convert.ToInt64(sActualValue);
				 nIntegerRelationalValue64	= Convert.ToInt64(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nIntegerActualValue64 < nIntegerRelationalValue64)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq")
        {
          if(nIntegerActualValue64 <= nIntegerRelationalValue64)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nIntegerActualValue64 == nIntegerRelationalValue64)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nIntegerActualValue64 >= nIntegerRelationalValue64)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nIntegerActualValue64 > nIntegerRelationalValue64)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nIntegerActualValue64 != nIntegerRelationalValue64)
            return false;
          else 
            return true;
        }
			}
			// unsigned8 and unsigned16 are both compared as UInt16.
			if(sDatatype == "unsigned8")
			{
				 nUnsignedActualValue		= Convert.ToUInt16(sActualValue);
				 nUnsignedRelationalValue	= Convert.ToUInt16(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nUnsignedActualValue < nUnsignedRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq")
        {
          if(nUnsignedActualValue <= nUnsignedRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nUnsignedActualValue == nUnsignedRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nUnsignedActualValue >= nUnsignedRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nUnsignedActualValue > nUnsignedRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nUnsignedActualValue != nUnsignedRelationalValue)
            return false;
          else 
            return true;
        }
			}
			if(sDatatype == "unsigned16")
			{
				 nUnsignedActualValue		= Convert.ToUInt16(sActualValue);
				 nUnsignedRelationalValue	= Convert.ToUInt16(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nUnsignedActualValue < nUnsignedRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq")
        {
          if(nUnsignedActualValue <= nUnsignedRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nUnsignedActualValue == nUnsignedRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nUnsignedActualValue >= nUnsignedRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nUnsignedActualValue > nUnsignedRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nUnsignedActualValue != nUnsignedRelationalValue)
            return false;
          else 
            return true;
        }
			}
			if(sDatatype == "unsigned32")
			{
				 nUnsignedActualValue32		= Convert.ToUInt32(sActualValue);
				 nUnsignedRelationalValue32	= Convert.ToUInt32(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nUnsignedActualValue32 < nUnsignedRelationalValue32)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq")
        {
          if(nUnsignedActualValue32 <= nUnsignedRelationalValue32)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nUnsignedActualValue32 == nUnsignedRelationalValue32)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nUnsignedActualValue32 >= nUnsignedRelationalValue32)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nUnsignedActualValue32 > nUnsignedRelationalValue32)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nUnsignedActualValue32 != nUnsignedRelationalValue32)
            return false;
          else 
            return true;
        }

			}
			if(sDatatype == "unsigned64")
			{
				 nUnsignedActualValue64		= Convert.ToUInt64(sActualValue);
				 nUnsignedRelationalValue64	= Convert.ToUInt64(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nUnsignedActualValue64 < nUnsignedRelationalValue64)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq")
        {
          if(nUnsignedActualValue64 <= nUnsignedRelationalValue64)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nUnsignedActualValue64 == nUnsignedRelationalValue64)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nUnsignedActualValue64 >= nUnsignedRelationalValue64)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nUnsignedActualValue64 > nUnsignedRelationalValue64)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nUnsignedActualValue64 != nUnsignedRelationalValue64)
            return false;
          else 
            return true;
        }
			}
			// Floats are compared after parsing with the current culture; eq and neq need exact
			// binary equality, with no tolerance like the step test's rounding.
			if(sDatatype == "float32")
			{
				 nFloatActualValue		= Convert.ToSingle(sActualValue);
				 nFloatRelationalValue	= Convert.ToSingle(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nFloatActualValue < nFloatRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq")
        {
          if(nFloatActualValue <= nFloatRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nFloatActualValue == nFloatRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nFloatActualValue >= nFloatRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nFloatActualValue > nFloatRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nFloatActualValue != nFloatRelationalValue)
            return false;
          else 
            return true;
        }
			}
			if(sDatatype == "float64")
			{
				 nDoubleActualValue		= Convert.ToDouble(sActualValue);
				 nDoubleRelationalValue	= Convert.ToDouble(sRelationValue);
				 if(sRelation == "lt")
        {
          if(nDoubleActualValue < nDoubleRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "leq") 
        {
          if(nDoubleActualValue <= nDoubleRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "eq")
        {
          if(nDoubleActualValue == nDoubleRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "geq")
        {
          if(nDoubleActualValue >= nDoubleRelationalValue)
            return false;
          else
            return true;
        }
				 if(sRelation == "gt")
        {
          if(nDoubleActualValue > nDoubleRelationalValue)
            return false;
          else 
            return true;
        }
				 if(sRelation == "neq")
        {
          if(nDoubleActualValue != nDoubleRelationalValue)
            return false;
          else 
            return true;
        }
			}
			// Reached for any datatype or operator not matched above, which counts as the relation
			// holding.
			return false;
			
		}
	}
}
