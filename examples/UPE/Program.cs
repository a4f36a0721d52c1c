// Example for UPE: reads a device's parameters and menu from device.xml, lists the menu's parameters
// and the parameters that the brake setting disables, then checks each <entry> the way the parameter
// grid does (datatype, range and step, relation to another parameter) and keeps the accepted values.
// Its harmless mistakes: a speed out of range, an acceleration above the speed, and a non-numeric entry.
using System;
using System.Linq;
using System.Xml;
using UPE;

class Program
{
    /// <summary>
    /// Gives null instead of throwing when the attribute is absent, so optional attributes such as
    /// relation or min can be tested against null.
    /// </summary>
    static string Attr(XmlNode n, string name) { return n.Attributes[name] == null ? null : n.Attributes[name].Value; }

    static int Main(string[] args)
    {
        var doc = new XmlDocument();
        doc.Load(args.Length > 0 ? args[0] : "examples/UPE/device.xml");
        var data = new cParamData { DeviceName = Attr(doc.DocumentElement, "name"), ParameterXmlDOM = doc };
        // Each /device/menu becomes a menu whose references are its <ref> texts in document order,
        // all of them enabled.
        data.Menu = doc.SelectNodes("/device/menu").Cast<XmlNode>().Select(m => new cParamData.zDevice_Menu {
            Id = Attr(m, "id"), sName = Attr(m, "name"),
            arrParameter = m.SelectNodes("ref").Cast<XmlNode>().Select(r => new cParamData.zParam_Reference { bEnabled = true, sRef = r.InnerText }).ToArray() }).ToArray();
        data.DeviceMenuCount = data.Menu.Length;
        // Each /device/param gets exactly one range (min, max and step, null where absent), one
        // relation only if it has a relation attribute and otherwise an empty array, and enum
        // values only if it has <enum> children; disables is split on single spaces, so "a b"
        // gives two ids.
        data.Parameter = doc.SelectNodes("/device/param").Cast<XmlNode>().Select(p => new cParamData.zParam_Description {
            Id = Attr(p, "id"), sName = Attr(p, "name"), sDatatype = Attr(p, "datatype"), sValue = Attr(p, "value"),
            sUnitLabel = Attr(p, "unit"), sRepresentation = Attr(p, "representation"), bParamEnabled = true,
            arrRanges = new[] { new cParamData.zParam_Range { minVal = Attr(p, "min"), maxVal = Attr(p, "max"), stepVal = Attr(p, "step") } },
            arrRangeRelations = Attr(p, "relation") == null ? new cParamData.zParam_Relation[0]
                : new[] { new cParamData.zParam_Relation { sRelation = Attr(p, "relation"), sParamId = Attr(p, "relatedTo") } },
            arrEnumValues = p.SelectNodes("enum").Count == 0 ? null : p.SelectNodes("enum").Cast<XmlNode>().Select(e => new cParamData.zParam_Enum {
                sValue = Attr(e, "value"), sLabel = Attr(e, "label"),
                sRelations = Attr(e, "disables") == null ? new string[0] : Attr(e, "disables").Split(' ') }).ToArray() }).ToArray();

        Console.WriteLine("Device: " + data.DeviceName);
        int count;
        // The count must come first, since it sizes the array that getMenuParameter receives by
        // ref.
        data.getMenuParameterCount("motion", out count);
        var menu = new cParamData.zParam_Description[count];
        data.getMenuParameter("motion", ref menu);
        Console.WriteLine("Menu 'motion': " + string.Join(", ", menu.Select(p => p.sName + " = " + p.sValue + " " + p.sUnitLabel)));
        Console.WriteLine("Disabled: " + string.Join(", ", data.disabledParameterList));

        // Entries run in document order, and an accepted value is stored before the next entry is
        // checked.
        foreach (XmlNode entry in doc.SelectNodes("/device/entry"))
        {
            // First throws when no parameter has the entry's id.
            var p = data.Parameter.First(x => x.Id == Attr(entry, "param"));
            var value = Attr(entry, "value");
            string failure, relatedName = null;
            var r = p.arrRanges[0];
            // value goes by ref, so the text the check leaves there is what gets stored and
            // printed; here a true result means rejected.
            bool rejected = data.checkEnteredDatatypeRange(ref value, p, out failure);
            // The relation check runs only for a parameter that has a relation and passed the
            // datatype check; both overloads take max before min.
            if (!rejected && p.arrRangeRelations.Length > 0)
            {
                // An exception from the relation check becomes a rejection, with the exception
                // message as the failure text.
                try { rejected = data.checkRangeRelation(p.arrRangeRelations[0].sRelation, p.arrRangeRelations[0].sParamId, value, p.sDatatype, r.maxVal, r.minVal, r.stepVal, out relatedName, out failure); }
                catch (Exception ex) { rejected = true; failure = ex.Message; }
            }
            else if (!rejected)
                rejected = data.checkRangeRelation(value, p.sDatatype, r.maxVal, r.minVal, r.stepVal, out failure);
            if (!rejected)
                data.setActualParameterValues(p.Id, value, false);
            // relatedName is added inside the parentheses only when the relation check set it.
            Console.WriteLine(p.sName + " := " + value + ": " + (rejected ? "rejected (" + failure + (relatedName != null ? ", " + relatedName : "") + ")" : "accepted"));
        }
        Console.WriteLine("Changed: " + string.Join(", ", data.ActualParameterDescription.Select(p => p.Id + " = " + p.sValue)));
        // Returns 0 even when entries were rejected.
        return 0;
    }
}
