// Stand-in for the Microsoft.ReportViewer.WinForms package (not served here): only the members the program uses.
namespace Microsoft.Reporting.WinForms
{
    /// <summary>A named data set for a report: the name matches a DataSet in the .rdlc file.</summary>
    public sealed class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }
}
