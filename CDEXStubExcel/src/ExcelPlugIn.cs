using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using System.IO;
using System.Drawing;

namespace CDEXStubExcel
{
    /// <summary>
    /// This class is plugin to connect the CDEX with Excel
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("DALBEREX.CDEXStubExcel.ExcelPlugIn.7")]
    [Guid("0100FFCC-2409-43F1-8BAC-7D0643B6159E")]
    public class ExcelPlugIn
    {
        private Application oExcelApp = null;
        private _Worksheet oActiveSheet = null;
        private string sActiveFilePath = string.Empty;
        /// <summary>
        /// Initialize the connection with Excel.
        /// </summary>
        public ExcelPlugIn()
        {
            try
            {
                // new instance of excel, with empty Workbook
                if (this.GetExcelObject() == true) return;
                // Reached only when GetExcelObject has failed and cleared both fields; if this
                // fails too, both stay null.
                oExcelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();
                oActiveSheet = (_Worksheet)this.oExcelApp.ActiveSheet;
            }
            catch
            {
                // With no application, each method that uses Excel ends in its own catch and
                // returns false, 0, "" or an empty array.
                oExcelApp = null;
                oActiveSheet = null;
            }
        }

        /// <summary>
        /// Read a excel file and make the first sheet active
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns>true or false</returns>
        public bool OpenFile(string strFilePath)
        {
            try
            {
                object oFile = null;
                // Excel visible if it was not opened before by the user
                if (this.oExcelApp.Visible == false)
                    this.oExcelApp.Visible = true;
                // If the file is defined and open then this file becomes active
                if (this.IsBookOpen(strFilePath) == true)
                {
                    this.sActiveFilePath = strFilePath;
                    this.oActiveSheet = (_Worksheet)this.oExcelApp.ActiveWorkbook.ActiveSheet;
                    this.oActiveSheet.Activate();
                    return true;
                }
                else
                {
                    // If the file is defined and not open then this file replaces open file
                    if (File.Exists(strFilePath) == true)
                    {
                        // Positional arguments: links are not updated (0), the file is opened for
                        // writing, and it is added to the recent files list.
                        oFile = this.oExcelApp.Workbooks.Open(strFilePath, 0, false, 5, "", "", false, XlPlatform.xlWindows, "", true, false, 0, true, false, false);
                        ((Workbook)oFile).Activate();
                        // This is the sheet that was active when the workbook was last saved, not
                        // necessarily the first one.
                        this.oActiveSheet = (_Worksheet)((Workbook)oFile).ActiveSheet;
                        this.sActiveFilePath = strFilePath;
                        return true;
                    }
                    else
                    {
                        // create a new file if not exist or empty
                        oFile = this.oExcelApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                        // A bare file name gives an empty directory name, which CreateDirectory
                        // rejects; false is then returned with the workbook added above left open
                        // and unsaved. An existing directory is no error.
                        Directory.CreateDirectory(Path.GetDirectoryName(strFilePath));
                        ((Workbook)oFile).SaveAs(strFilePath, XlFileFormat.xlWorkbookNormal, null, null, null, null, XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                        ((Workbook)oFile).Activate();
                        // A workbook made from the single-worksheet template holds exactly one
                        // sheet, so this is that sheet.
                        this.oActiveSheet = (_Worksheet)((Workbook)oFile).ActiveSheet;
                        this.sActiveFilePath = strFilePath;
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set the excel file active, if it doesn't exit create it and make it active
        /// </summary>
        /// <returns>true or false</returns>
        public bool OpenBookAgain()
        {
            // Before any successful OpenFile the stored path is empty and this returns false.
            return this.OpenFile(this.sActiveFilePath);
        }

        /// <summary>
        /// Check if the defined file open or not
        /// </summary>
        /// <param name="strFilePath">File path, "" empty</param>
        /// <returns>true or false: -1 or 0</returns>
        public bool IsBookOpen(string strFilePath)
        {
            try
            {
                foreach (_Workbook oBand in this.oExcelApp.Workbooks)
                {
                    // Only the full path matches, ignoring case; a bare file name never matches,
                    // and a null path throws and is reported as false.
                    if (oBand.FullName.ToLower() == strFilePath.ToLower())
                    {
                        // A match also activates that workbook, so this is not a read-only check;
                        // OpenFile and IsWorkSheetCreateable rely on it.
                        oBand.Activate();
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check if the active file open or not
        /// </summary>
        /// <returns>true or false: -1 or 0</returns>
        public bool IsBookOpen()
        {
            return this.IsBookOpen(this.sActiveFilePath);
        }

        /// <summary>
        /// Check if the defined file open or not
        /// </summary>
        /// <returns>true or false: -1 or 0</returns>
        public bool CheckBookOpen()
        {
            return this.IsBookOpen(this.sActiveFilePath);
        }

        /// <summary>
        /// Read a complete row of the active sheet
        /// </summary>
        /// <param name="iRowNumber"></param>
        /// <returns>one row as string array</returns>
        public string[] GetRecord(int iRowNumber)
        {
            try
            {
                // The width is the used range's column count, but reading always starts at column
                // A. For a used range C1:E5 the result holds columns A to C. Text gives the value
                // as displayed, with the cell's number format applied.
                string[] svalues = new string[this.oActiveSheet.UsedRange.Columns.Count];
                for (int iColumnCounter = 1; iColumnCounter <= this.oActiveSheet.UsedRange.Columns.Count; iColumnCounter++)
                    svalues[iColumnCounter - 1] = ((Range)this.oActiveSheet.Cells[iRowNumber, iColumnCounter]).Text.ToString();
                return svalues;
            }
            catch
            {
                // Failure gives an empty array, never null.
                return new string[] { };
            }
        }
        /// <summary>
        /// Write a complete row in the active sheet
        /// </summary>
        /// <returns>true or false</returns>
        public bool SetRecord([MarshalAs(UnmanagedType.SafeArray)]ref string[] Values, int iRowNumber)
        {
            try
            {
                // Value2 takes the one-dimensional array as a single row starting at column 1. An
                // empty array makes the end column 0, which throws, so nothing is written and
                // false is returned.
                this.oActiveSheet.Range[this.oActiveSheet.Cells[iRowNumber, 1], this.oActiveSheet.Cells[iRowNumber, Values.Length]].Value2 = Values;
                // Only the first value marks the row: "I" or "G", in either case, colours the
                // entire row; any other value leaves the row's colour as it was.
                if (Values[0].ToUpper() == "I")
                    ((Range)this.oActiveSheet.Rows[iRowNumber, System.Reflection.Missing.Value]).Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Coral);
                if (Values[0].ToUpper() == "G")
                    ((Range)this.oActiveSheet.Rows[iRowNumber, System.Reflection.Missing.Value]).Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Khaki);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Write the header and the last row of the file
        /// </summary>
        /// <returns>true or false</returns>
        public bool SetRecordInfo([MarshalAs(UnmanagedType.SafeArray)]ref string[] Values)
        {
            try
            {
                // Values and formats of the whole sheet are removed, so writing the header
                // discards every existing row.
                this.oActiveSheet.Cells.Clear();
                if (this.SetRecord(ref Values, 1) == false) return false;
                int iUsedColumns = this.oActiveSheet.UsedRange.Columns.Count;
                Range oEntireSheet = (Range)this.oActiveSheet.Columns[1, System.Reflection.Missing.Value];
                // With 5 used columns, borders go on whole columns A:E, row 1 turns blue, then D:E
                // turn grey; the grey is applied last, so it also covers the header cells in D and
                // E. With a single column the index here is 0, which throws, and false is returned
                // after the header has already been written.
                Range oLeedRow = (Range)this.oActiveSheet.Columns[iUsedColumns - 1, System.Reflection.Missing.Value];
                Range oEntireRow = (Range)this.oActiveSheet.Columns[iUsedColumns, System.Reflection.Missing.Value];
                this.oActiveSheet.Range[oEntireSheet, oEntireRow].Borders.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black);
                ((Range)this.oActiveSheet.Rows[1, System.Reflection.Missing.Value]).Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.DeepSkyBlue);
                this.oActiveSheet.Range[oLeedRow, oEntireRow].Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.LightGray);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Read the header of the active sheet
        /// </summary>
        /// <returns>one row as string array</returns>
        public string[] GetRecordInfo()
        {
            return this.GetRecord(1);
        }

        /// <summary>
        /// Number of used rows
        /// </summary>
        /// <returns> number of used rows  </returns>
        public int GetRecordCount()
        {
            try
            {
                // An empty sheet still reports 1, since its used range is A1; the count also
                // starts at the first used row, not at row 1.
                return this.oActiveSheet.UsedRange.Rows.Count;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Write a text in the active page
        /// </summary>
        /// <returns>true or false</returns>
        public bool SetCell(int iColumnNumber, int iRowNumber, string strValue)
        {
            // Column comes before row here, the reverse of GetCell.
            try
            {
                ((Range)this.oActiveSheet.Cells[iRowNumber, iColumnNumber]).Value2 = strValue;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Read the value of a cell giving the position by number
        /// </summary>
        /// <param name="iColumnNumber"></param>
        /// <param name="iRowNumber"></param>
        /// <returns>string</returns>
        public string GetCell(int iRowNumber, int iColumnNumber)
        {
            try
            {
                return ((Range)this.oActiveSheet.Cells[iRowNumber, iColumnNumber]).Text.ToString();
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Create and save a worksheet.
        /// </summary>
        /// <param name="strWorksheetName"></param>
        /// <returns>true or false</returns>
		public bool CreateWorksheet(string strWorksheetName)
        {
            try
            {
                // A sheet with the same name, in any case, is reused and counts as success, so a
                // duplicate name never reaches the rename below.
                if (this.ActivateWorksheet(strWorksheetName) == true)
                    return true;
                // With Before and After both missing, the sheet is added to the active workbook in
                // front of the active sheet.
                _Worksheet oSheet = (_Worksheet)this.oExcelApp.Sheets.Add(System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, XlSheetType.xlWorksheet);
                // An invalid name throws after the sheet was added, so false comes back with the
                // new sheet left under its default name.
                oSheet.Name = strWorksheetName;
                oSheet.Activate();
                this.oActiveSheet = oSheet;
                this.oActiveSheet.Visible = XlSheetVisibility.xlSheetVisible;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Create and save a worksheet.
        /// </summary>
        /// <param name="strWorksheetName"></param>
        /// <returns>true or false</returns>
        public bool CreateWS(string strWorksheetName)
        {
            try
            {
                return this.CreateWorksheet(strWorksheetName);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Search and activate the worksheet with the given name.
        /// </summary>
        /// <param name="strWorksheetName"></param>
        /// <returns>true or false</returns>
		public bool ActivateWorksheet(string strWorksheetName)
        {
            try
            {
                // Every sheet is cast to _Worksheet; a chart sheet in the workbook makes the cast
                // throw, so the search reports false even when the name exists. The same holds for
                // the other loops over Sheets.
                foreach (_Worksheet oBand in ((_Workbook)this.oExcelApp.ActiveWorkbook).Sheets)
                    if (oBand.Name.ToLower() == strWorksheetName.ToLower())
                    {
                        oBand.Activate();
                        this.oActiveSheet = oBand;
                        this.oActiveSheet.Visible = XlSheetVisibility.xlSheetVisible;
                        return true;
                    }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Check if the worksheet with the specified name can be created.
        /// </summary>
        /// <param name="strWorksheetName"></param>
        /// <returns>true or false</returns>
		public bool IsWorkSheetCreateable(string strWorksheetName)
        {
            // Besides checking, this activates the workbook at sActiveFilePath, so the loop below
            // reads that workbook's sheets. With no file opened yet the stored path is empty and
            // the result is false.
            if (this.IsBookOpen() == false) return false;
            try
            {
                foreach (_Worksheet oBand in ((_Workbook)this.oExcelApp.ActiveWorkbook).Sheets)
                    if (oBand.Name.ToLower() == strWorksheetName.ToLower())
                        return false;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Check if the active activ worksheet with the specified name can be create.
        /// </summary>
        /// <returns>true or false</returns>
		public bool IsWorkSheetCreateable()
        {
            try
            {
                return this.IsWorkSheetCreateable(this.oActiveSheet.Name);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Check if the active activ worksheet with the specified name can be create.
        /// </summary>
        /// <returns>true or false</returns>
		public bool IsWSCreateable()
        {
            try
            {
                return this.IsWorkSheetCreateable(this.oActiveSheet.Name);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Read and returns all worksheets names of the open file.
        /// </summary>
        /// <returns>string array</returns>
		public string[] GetWorksheets()
        {
            try
            {
                List<string> oResult = new List<string>();
                foreach (_Worksheet oBand in ((_Workbook)this.oExcelApp.ActiveWorkbook).Sheets)
                    oResult.Add(oBand.Name.ToString());
                return oResult.ToArray();
            }
            catch
            {
                return new string[] { };
            }
        }
        /// <summary>
        /// Returns UUID of the CDEXStubErrdbExcel 5 interface
        /// </summary>
        /// <returns>string uuid</returns>
        public string GetUUIDOfStubErrDB()
        {
            return "F49BA902-77D9-11D6-9760-0000CB53381F";
        }

        /// <summary>
        /// Creates a Path
        /// </summary>
        /// <returns>true or false</returns>
        public bool CreatePath(string strPath)
        {
            try
            {
                System.IO.Directory.CreateDirectory(strPath);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Update screen
        /// </summary>
        /// <returns>true or false</returns>
        public bool UpdateScreen()
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Update events
        /// </summary>
        /// <returns>true or false</returns>
        public bool StopScreenUpdate()
        {
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }
        public string GetOFNAttribute()
        {
            return "Excel.xls";
        }
        public string GetFileFilter
        {
            get { return "Excel.xls"; }
        }
        private bool GetExcelObject()
        {
            try
            {
                // try to get active Excel object
                this.oExcelApp = (Microsoft.Office.Interop.Excel.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Excel.Application");
                // A COMException here or from GetActiveObject, as when no instance is running,
                // leads to starting a new instance below.
                this.oActiveSheet = (_Worksheet)this.oExcelApp.ActiveSheet;
                return true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                try
                {
                    // make new Excel object if there is no active one
                    this.oExcelApp = (Microsoft.Office.Interop.Excel.Application)System.Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));
                    this.oActiveSheet = (_Worksheet)this.oExcelApp.ActiveSheet;
                    return true;
                }
                catch
                {
                    this.oExcelApp = null;
                    this.oActiveSheet = null;
                    return false;
                }
            }
            catch
            {
                this.oExcelApp = null;
                this.oActiveSheet = null;
                return false;
            }
        }
    }
}
