using System;
using System.Diagnostics;
using System.IO;

namespace RenbeTo.Beltetix.Misc
{
    /// <summary>
    /// Opens a compiled help file in the viewer of the system for the windows of one dialog and
    /// closes the viewer it started when disposed. A help file "x.chm" may have a language version
    /// "x_de.chm" beside it, which is preferred.
    /// </summary>
    public class ChmHelpStarter : IDisposable
    {
        private readonly string helpFile;
        private Process viewer;

        public ChmHelpStarter(string helpFile, UILanguages.Language language)
        {
            helpFile = Path.DirectorySeparatorChar == '\\' ? helpFile : helpFile.Replace('\\', Path.DirectorySeparatorChar);
            string localized = Path.Combine(Path.GetDirectoryName(helpFile) ?? "",
                Path.GetFileNameWithoutExtension(helpFile) + "_" + UILanguages.Instance.GetCultureName(language) + Path.GetExtension(helpFile));
            this.helpFile = File.Exists(localized) ? localized : helpFile;
        }

        /// <summary>
        /// Starts the viewer once; returns false when the help file is missing or cannot be opened.
        /// </summary>
        public bool ShowHelp()
        {
            if (viewer != null && !viewer.HasExited)
            {
                return true;
            }
            if (!File.Exists(helpFile))
            {
                return false;
            }
            try
            {
                viewer = Process.Start(new ProcessStartInfo(helpFile) { UseShellExecute = true });
                return viewer != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (viewer != null)
            {
                try
                {
                    if (!viewer.HasExited)
                    {
                        viewer.CloseMainWindow();
                    }
                }
                catch (Exception) { }
                viewer.Dispose();
                viewer = null;
            }
        }
    }
}
