// Stand-in for the Microsoft.ReportViewer.WinForms package (not served here): only the members the program uses.
// No report is drawn: the viewer keeps its LocalReport and display mode so the program's set-up code runs.
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum DisplayMode
    {
        Normal,
        PrintLayout
    }

    public class ReportViewer : Control
    {
        private DisplayMode _displayMode = DisplayMode.Normal;

        public LocalReport LocalReport { get; } = new LocalReport();

        public void SetDisplayMode(DisplayMode mode)
        {
            _displayMode = mode;
        }

        /// <summary>
        /// The real viewer processes and draws the report here. This stand-in has no renderer, so
        /// it only redraws the (empty) control; LocalReport.Render says plainly that it cannot render.
        /// </summary>
        public void RefreshReport()
        {
            Invalidate();
        }
    }
}
