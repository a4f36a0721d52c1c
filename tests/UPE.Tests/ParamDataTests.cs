/*
 * Unit tests for cParamData that build a small in-memory device description and check menu lookup,
 * value normalization, datatype and edit-format checks, range, step and relation checks, and
 * enum-driven disabling. The check methods are expected to return false when a value is accepted
 * and true when it is rejected, with a failure code in an out parameter. Every test creates its
 * own data, so no state is shared between tests.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UPE.Tests
{
    [TestClass]
    public class ParamDataTests
    {
        /// <summary>
        /// Sets sName to the upper-cased Id, which is the name a failed relation check reports
        /// back; for example, limit gives LIMIT.
        /// </summary>
        static cParamData.zParam_Description Param(string id, string type, string value)
        {
            return new cParamData.zParam_Description { Id = id, sName = id.ToUpper(), sDatatype = type, sValue = value };
        }

        static cParamData Device()
        {
            var mode = Param("mode", "unsigned8", "0");
            mode.sRepresentation = "enum";
            // With mode at 0 the first entry applies, so its relations limit and gain are expected
            // to be disabled, with the quotes around limit stripped.
            mode.arrEnumValues = new[] {
                new cParamData.zParam_Enum { sValue = "0", sRelations = new[] { "'limit'", "gain" } },
                new cParamData.zParam_Enum { sValue = "1", sRelations = new string[0] } };
            var data = new cParamData();
            // The menu references limit and x'speed', and the tests expect the second reference to
            // resolve to the speed parameter.
            data.Menu = new[] { new cParamData.zDevice_Menu { Id = "m", arrParameter = new[] {
                new cParamData.zParam_Reference { sRef = "limit" }, new cParamData.zParam_Reference { sRef = "x'speed'" } } } };
            data.Parameter = new[] { mode, Param("speed", "integer16", "100"), Param("limit", "integer16", "500") };
            return data;
        }

        [TestMethod]
        public void MenuParametersAreCheckedAndChanged()
        {
            var data = Device();
            int count;
            // The count is read first so that the array passed to getMenuParameter has the right
            // size.
            data.getMenuParameterCount("m", out count);
            var menu = new cParamData.zParam_Description[count];
            data.getMenuParameter("m", ref menu);
            CollectionAssert.AreEqual(new[] { "limit", "speed" }, new[] { menu[0].Id, menu[1].Id });
            string value = "300", failure, related;
            Assert.IsFalse(data.checkEnteredDatatypeRange(ref value, menu[1], out failure));
            // 300 is below limit's value of 500, so the lt relation holds and the value is
            // accepted.
            Assert.IsFalse(data.checkRangeRelation("lt", "limit", value, "integer16", "1000", "0", "10", out related, out failure));
            data.setActualParameterValues("speed", value, false);
            Assert.AreEqual("300", data.Parameter[1].sValue);
            Assert.AreEqual("speed", data.ActualParameterDescription[0].Id);
            // Setting speed back to its original 100 is expected to empty the list of changed
            // parameters.
            data.setActualParameterValues("speed", "100", true);
            Assert.AreEqual(0, data.ActualParameterDescription.Length);
        }

        [TestMethod]
        public void EnumValueDisablesItsRelations()
        {
            CollectionAssert.AreEqual(new[] { "limit", "gain" }, Device().disabledParameterList);
        }

        [TestMethod]
        public void DatatypeChecksRejectWithTrue()
        {
            var data = new cParamData();
            // Leading zeros are expected to be dropped, so -007 becomes -7.
            string failure, v = "-007";
            Assert.IsFalse(data.checkEnteredDatatypeRange(ref v, Param("a", "integer8", null), out failure));
            Assert.AreEqual("-7", v);
            // Text from the comma onward is expected to be dropped, leaving 12.
            v = "12,000";
            Assert.IsFalse(data.checkEnteredDatatypeRange(ref v, Param("a", "unsigned8", null), out failure));
            Assert.AreEqual("12", v);
            v = "200";
            // 200 is above the integer8 maximum of 127.
            Assert.IsTrue(data.checkEnteredDatatypeRange(ref v, Param("a", "integer8", null), out failure));
            Assert.AreEqual("rangeFailure", failure);
            v = "40000";
            Assert.IsTrue(data.checkEnteredDatatypeRange(ref v, Param("a", "integer16", null), out failure));
            v = "2";
            Assert.IsTrue(data.checkEnteredDatatypeRange(ref v, Param("a", "bool", null), out failure));
            v = "8";
            // Three bits hold 0 to 7, so 8 is out of range.
            Assert.IsTrue(data.checkEnteredDatatypeRange(ref v, WithBits(Param("a", "udt", null), 3), out failure));
        }

        static cParamData.zParam_Description WithBits(cParamData.zParam_Description p, int bits) { p.nBitLength = bits; return p; }

        [TestMethod]
        public void EditValuesFollowTheirFormat()
        {
            var data = new cParamData();
            var octets = Param("o", "octetString", null);
            octets.nByteLength = 2;
            // Two bytes need four hex digits, so 0x1a2B passes in mixed case while 0x1A2 with
            // three digits fails; 256 is past the 255 limit of an IPv4 octet.
            string v = "0x1a2B", bad = "0x1A2", ip = "192.168.0.256", time = "23:59:59.123";
            Assert.IsFalse(data.checkEnteredEditValue(ref v, octets));
            Assert.IsTrue(data.checkEnteredEditValue(ref bad, octets));
            Assert.IsTrue(data.checkEnteredEditValue(ref ip, Param("i", "IPv4Address", null)));
            Assert.IsFalse(data.checkEnteredEditValue(ref time, Param("t", "timeOfDay4", null)));
            // A type with no known format is rejected.
            Assert.IsTrue(data.checkEnteredEditValue(ref time, Param("t", "unknownType", null)));
        }

        [TestMethod]
        public void RangeStepAndRelation()
        {
            var data = Device();
            string failure, related;
            // The arguments are value, type, max, min and step; 17 is not on the grid 0, 5, 10 and
            // so on.
            Assert.IsTrue(data.checkRangeRelation("17", "integer32", "100", "0", "5", out failure), "off the step");
            Assert.IsTrue(data.checkRangeRelation("105", "integer32", "100", "0", "5", out failure), "above max");
            // 400 is not greater than limit's 500, so the check fails with relationFailure and
            // names LIMIT.
            Assert.IsTrue(data.checkRangeRelation("gt", "limit", "400", "integer16", "1000", "0", "10", out related, out failure));
            Assert.AreEqual("relationFailure", failure);
            Assert.AreEqual("LIMIT", related);
            Assert.IsTrue(data.checkRangeRelation("lt", "nothing", "400", "integer16", "1000", "0", "10", out related, out failure), "an unknown related parameter rejects");
        }

        /// <summary>
        /// The timeout makes the test fail instead of hanging if a check never returns.
        /// </summary>
        [TestMethod, Timeout(10000)]
        public void UdtChecksEndForAStepOfZeroAndSixtyFourBits()
        {
            var data = new cParamData { Parameter = new[] { Param("limit", "udt", "9") } };
            string failure, related, v = "5";
            Assert.IsTrue(data.checkRangeRelation("7", "udt", "11", "2", "0", out failure), "off the grid with step 0");
            // 7 is not greater than limit's 9, so the relation fails.
            Assert.IsTrue(data.checkRangeRelation("gt", "limit", "7", "udt", "11", "2", "0", out related, out failure));
            // With min 2 and step 3 the grid is 2, 5, 8, so 8 passes.
            Assert.IsFalse(data.checkRangeRelation("8", "udt", "11", "2", "3", out failure), "on the grid");
            // A 64-bit width is expected to accept 5 and return within the timeout.
            Assert.IsFalse(data.checkEnteredDatatypeRange(ref v, WithBits(Param("a", "udt", null), 64), out failure));
        }
    }
}
