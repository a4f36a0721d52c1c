/*
 * Defines two contracts for device parameter handling. IParamData exposes the parameter set:
 * actual and comparison descriptions, disabled entries, menus, a device name, and an XML document
 * with its path. IParamGrid covers checking an edited value against datatype, range, step and
 * relations to other parameters, fetching a menu's parameters, and storing actual values. Both
 * rely on the nested types of cParamData.
 */
namespace UPE
{
    using System.Collections;
    using System.Xml;

    public interface IParamData
    {
        /// <summary>
        /// Only getter here, so callers cannot replace the actual descriptions through this
        /// interface.
        /// </summary>
        cParamData.zParam_Description[] ActualParameterDescription { get; }

        cParamData.zParam_Description[] comparisonParameterDescription { get; set; }

        string[] disabledParameterList { get; set; }

        cParamData.zDevice_Menu[] Menu { get; set; }

        int DeviceMenuCount { get; set; }

        string DeviceName { get; set; }

        cParamData.zParam_Description[] Parameter { get; set; }

        XmlDocument ParameterXmlDOM { get; set; }

        string ParameterXmlPath { get; set; }
    }

    public interface IParamGrid
    {
        /// <summary>
        /// The value is passed by ref, so an implementation may rewrite the entered text;
        /// sFailureInfo carries the rejection reason.
        /// </summary>
        bool checkEnteredDatatypeRange(ref string sActualValue, cParamData.zParam_Description zParameter, out string sFailureInfo);
        bool checkEnteredEditValue(ref string sActualValue, cParamData.zParam_Description zParameter);
        /// <summary>
        /// Adds a relation and the related parameter's id, and reports that parameter's name back.
        /// </summary>
        bool checkRangeRelation(string sRelation, string sRelationParamId, string sActualValue, string sDatatype, string sMaxValue, string sMinValue, string sStepValue, out string sRelationParamName, out string sFailureInfo);
        bool checkRangeRelation(string sActualValue, string sDatatype, string sMaxValue, string sMinValue, string sStepValue, out string sFailureInfo);
        cParamData.zDevice_Menu[] DeviceMenu { get; }

        ArrayList disabledParameter { get; set; }

        void getMenuParameter(string sMenuId, ref cParamData.zParam_Description[] arrMenuParameters);
        /// <summary>
        /// Also fills a comparison array alongside the menu's parameters.
        /// </summary>
        void getMenuParameter(string sMenuId, ref cParamData.zParam_Description[] arrMenuParameters, ref cParamData.zParam_Description[] arrComparisonParameters);
        void getMenuParameterCount(string sMenuId, out int nMenuParameterCount);
        void setActualParameterValues(string strParameterId, string strActualValue, bool bOldValueFlag);
    }
}
