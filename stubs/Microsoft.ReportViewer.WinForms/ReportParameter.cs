// Stand-in for the Microsoft.ReportViewer.WinForms package (not served here): only the members the program uses.
using System.Collections.Specialized;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>A report parameter value given by name; the name matches a ReportParameter in the .rdlc file.</summary>
    public sealed class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values.Add(value);
        }

        public string Name { get; set; }

        public StringCollection Values { get; } = new StringCollection();
    }
}
