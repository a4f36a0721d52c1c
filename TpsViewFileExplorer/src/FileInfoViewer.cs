using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.FileExplorer
{
    /// <summary>
    /// The properties of the file or folder selected in the file explorer: its name, its type (a
    /// RAPID module for .mod, a RAPID program for .pg and .prg) and where it lies. OK closes it.
    /// </summary>
    internal class FileInfoViewer : GTPUMasterDialog_Input1
    {
        private TpsResourceManager _tpsRM = new TpsResourceManager();

        public FileInfoViewer(DclFileInfoEx fileInfo)
        {
            Text = _tpsRM.GetString("VIEWEXP_TXT_PROPERTIES");
            Icon = _tpsRM.GetImage("TpsOpenSaveOpenFolder24x24.gif");
            ActionItemEnabled = true;
            LabelItem.Text = fileInfo.Name;
            LabelItemType.Text = TypeText(fileInfo);
            LabelAction.Text = fileInfo.FullName;

            Label properties = new Label();
            properties.Font = TpsFont.Font10;
            properties.Bounds = new Rectangle(8, 90, MainPanel.Width - 16, MainPanel.Height - 98);
            properties.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            properties.Text = _tpsRM.GetString("VIEWEXP_TXT_NAMECOLHEAD") + ": " + fileInfo.Name + "\n"
                + _tpsRM.GetString("VIEWEXP_TXT_TYPECOLHEAD") + ": " + LabelItemType.Text + "\n"
                + _tpsRM.GetString("VIEWEXP_TXT_PATHCOLON") + " " + fileInfo.Path;
            MainPanel.Controls.Add(properties);
        }

        /// <summary>
        /// Folder, RAPID module, RAPID program, or the extension followed by "File".
        /// </summary>
        internal string TypeText(DclFileInfoEx fileInfo)
        {
            if (fileInfo.Type == FileType.Directory)
            {
                return _tpsRM.GetString("COMMON_TXT_FDLGFOLDERTYPE");
            }
            string ext = System.IO.Path.GetExtension(fileInfo.Name).ToLower();
            if (ext == ".mod" || ext == ".sys")
            {
                return "RAPID module";
            }
            if (ext == ".pg" || ext == ".prg" || ext == ".pgf")
            {
                return "RAPID program";
            }
            return ext.TrimStart('.') + " " + _tpsRM.GetString("VIEWEXP_TXT_FIVFILE");
        }
    }
}
