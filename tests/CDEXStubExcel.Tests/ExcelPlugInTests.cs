/*
 * Drives the workbook plug-in end to end: one instance opens a new file and writes a header, a
 * record and cells on two sheets, and a second instance opened on the same file must read them all
 * back. The other tests check how sheet names are accepted, refused or reused, and that writing a
 * header clears the sheet.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CDEXStubExcel.Tests
{
    [TestClass]
    public class ExcelPlugInTests
    {
        static string NewFile()
        {
            // A fresh GUID-named folder on each call keeps the tests apart; the folder is not
            // created here, so OpenFile must create it for the File.Exists check that follows to
            // pass.
            return Path.Combine(Path.GetTempPath(), "cdex-" + Guid.NewGuid().ToString("N"), "errors.xls");
        }

        [TestMethod]
        public void WorkbookIsCreatedWrittenAndReadBack()
        {
            var file = NewFile();
            var excel = new ExcelPlugIn();
            Assert.IsTrue(excel.OpenFile(file));
            Assert.IsTrue(File.Exists(file));
            var header = new[] { "Type", "Code", "Text" };
            var row = new[] { "I", "0x0A01", "No module" };
            Assert.IsTrue(excel.SetRecordInfo(ref header));
            Assert.IsTrue(excel.SetRecord(ref row, 2));
            // Row 3 becomes the last used row, so the record count read back later is 3, with the
            // header row counted.
            Assert.IsTrue(excel.SetCell(3, 3, "Fuse"));
            Assert.IsTrue(excel.CreateWorksheet("Limits"));
            // CreateWorksheet leaves the new sheet active, so this cell lands on Limits; the
            // reopened book is expected to show it before Sheet1 is activated.
            Assert.IsTrue(excel.SetCell(1, 1, "42"));

            var again = new ExcelPlugIn();
            Assert.IsTrue(again.OpenFile(file));
            CollectionAssert.AreEquivalent(new[] { "Sheet1", "Limits" }, again.GetWorksheets());
            Assert.AreEqual("42", again.GetCell(1, 1));
            // The lower-case name must still find Sheet1.
            Assert.IsTrue(again.ActivateWorksheet("sheet1"));
            Assert.AreEqual(3, again.GetRecordCount());
            CollectionAssert.AreEqual(header, again.GetRecordInfo());
            CollectionAssert.AreEqual(row, again.GetRecord(2));
            Assert.AreEqual("Fuse", again.GetCell(3, 3));
        }

        [TestMethod]
        public void SheetNamesAreCheckedAndReused()
        {
            var excel = new ExcelPlugIn();
            Assert.IsFalse(excel.IsWorkSheetCreateable("A"), "no book open yet");
            excel.OpenFile(NewFile());
            Assert.IsTrue(excel.IsWorkSheetCreateable("A"));
            Assert.IsFalse(excel.IsWorkSheetCreateable("SHEET1"));
            Assert.IsTrue(excel.CreateWorksheet("A"));
            Assert.IsTrue(excel.CreateWS("a"), "an existing name is reused");
            Assert.IsFalse(excel.CreateWorksheet("Q1/Q2"));
            // The three are Sheet1, A, and the sheet that was added before its name was refused.
            Assert.AreEqual(3, excel.GetWorksheets().Length, "the refused name leaves the added sheet");
        }

        [TestMethod]
        public void HeaderReplacesTheSheetAndRowsNeedValues()
        {
            var excel = new ExcelPlugIn();
            excel.OpenFile(NewFile());
            var row = new[] { "G", "1" };
            excel.SetRecord(ref row, 5);
            var header = new[] { "A", "B" };
            excel.SetRecordInfo(ref header);
            // The record written at row 5 before the header is gone.
            Assert.AreEqual(1, excel.GetRecordCount(), "writing the header clears every row");
            var empty = new string[0];
            Assert.IsFalse(excel.SetRecord(ref empty, 2));
            Assert.IsFalse(excel.OpenFile("bare.xls"), "a bare file name has no folder");
        }
    }
}
