/*
 * Checks that diagnosis texts are looked up from an FDCML device description by code, message type
 * and language. Each test writes the description to a temp file and loads it through SetFDCMLFile.
 * The message type given there decides which processDataItem the later GetDiagText and
 * GetDiagText2 calls search. Both items share one code, so only the type tells them apart.
 */
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace RenbeTo.Beltetix.DiagPlus.FDCMLDiagData.Tests
{
    [TestClass]
    public class FDCMLDiagDataTests
    {
        const string Fdcml = @"<FDCML><DeviceManagerObject><communicationEntity><processDataItemList>
  <processDataItem processDataItemType='IBSDiag' direction='I'>
    <specificProperty><const><bitstring16>0x0A01</bitstring16></const>
      <label xml:lang='en'>Short circuit</label><label xml:lang='de'>Kurzschluss</label>
      <help xml:lang='en'>Check the wiring.</help></specificProperty>
  </processDataItem>
  <processDataItem processDataItemType='SCOSDiag' direction='Q'>
    <specificProperty><const><bitstring16>0x0A01</bitstring16></const><label xml:lang='en'>Safe state</label></specificProperty>
  </processDataItem>
</processDataItemList></communicationEntity></DeviceManagerObject></FDCML>";

        /// <summary>
        /// Every call rewrites the same temp path with the same text; the assert stops the test
        /// here if the load fails, before any lookup is tried.
        /// </summary>
        static clsFDCMLDiagData Load(short type)
        {
            var file = Path.Combine(Path.GetTempPath(), "diag-test.fdcml.xml");
            File.WriteAllText(file, Fdcml);
            var diag = new clsFDCMLDiagData();
            Assert.IsTrue(diag.SetFDCMLFile(ref file, ref type));
            return diag;
        }

        [TestMethod]
        public void LabelAndHelpWithLanguageFallback()
        {
            var diag = Load(1);
            string code = "0x0A01", de = "de", fr = "fr", en = "en";
            // A label in the asked language wins; "fr" has no label, so GetDiagText gives an empty
            // string rather than falling back to another language.
            Assert.AreEqual("Kurzschluss", diag.GetDiagText(ref code, ref de));
            // GetDiagText2 tries the first language and then the second: with no French text the
            // English label is used, and the help text follows after one blank line.
            Assert.AreEqual("Short circuit\r\n\r\nCheck the wiring.", diag.GetDiagText2(ref code, ref fr, ref en));
            Assert.AreEqual("", diag.GetDiagText(ref code, ref fr));
        }

        [TestMethod]
        public void MessageTypeSelectsTheDiagnosisItem()
        {
            string code = "0x0A01", en = "en", unknown = "0x7777";
            // Type 2 picks the SCOSDiag item, type 1 the IBSDiag item and type 0 neither, so the
            // same code yields a different label or none.
            Assert.AreEqual("Safe state", Load(2).GetDiagText(ref code, ref en));
            Assert.AreEqual("", Load(0).GetDiagText(ref code, ref en));
            Assert.AreEqual("", Load(1).GetDiagText(ref unknown, ref en));
        }

        [TestMethod]
        public void MissingFileGivesNoText()
        {
            var diag = new clsFDCMLDiagData();
            string file = "no-such-device.xml", code = "0x0A01", en = "en";
            short type = 1;
            // A failed load leaves the object usable: later lookups answer with an empty string
            // instead of throwing.
            Assert.IsFalse(diag.SetFDCMLFile(ref file, ref type));
            Assert.AreEqual("", diag.GetDiagText(ref code, ref en));
        }
    }
}
