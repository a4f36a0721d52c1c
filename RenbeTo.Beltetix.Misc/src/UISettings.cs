using System.Drawing;

namespace RenbeTo.Beltetix.Controls
{
    /// <summary>
    /// Look of the tool's own windows.
    /// </summary>
    public static class UISettings
    {
        private static readonly Font defaultFont = new Font("Tahoma", 8.25f);

        /// <summary>
        /// The font every window and control of the tool uses.
        /// </summary>
        public static Font DefaultFont
        {
            get { return defaultFont; }
        }
    }
}
