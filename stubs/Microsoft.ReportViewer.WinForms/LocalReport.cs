// Stand-in for the Microsoft.ReportViewer.WinForms package (not served here): only the members the program uses.
// LocalReport reads the definition it is given (ReportPath or LoadReportDefinition) and, like the real
// renderer, refuses what the definition does not declare: a parameter name at SetParameters, a data
// source name (or a declared data set left without one) at Render. ReportViewer.RefreshReport checks
// nothing: the real one shows such errors inside the control rather than throwing them. There is no
// report processing engine, so Render draws nothing: once the checks pass it says rendering is not available.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public sealed class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    /// <summary>The real renderer's callback for the stream that receives one rendered page.</summary>
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    /// <summary>A rendering warning of the real renderer; this stand-in never renders, so it makes none.</summary>
    public sealed class Warning
    {
    }

    public class LocalReport
    {
        private readonly Dictionary<string, ReportParameter> _parameters = new Dictionary<string, ReportParameter>(StringComparer.Ordinal);
        private string _reportPath;
        private string _definition;

        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        public bool EnableExternalImages { get; set; }

        /// <summary>
        /// The path of the .rdlc file, read when the report is next used. Setting it replaces a
        /// definition loaded with LoadReportDefinition, and loading one replaces the path: the last
        /// one given is used.
        /// </summary>
        public string ReportPath
        {
            get => _reportPath;
            set
            {
                _reportPath = value;
                _definition = null;
            }
        }

        /// <summary>Reads the whole definition text from the reader and keeps it.</summary>
        public void LoadReportDefinition(TextReader report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }
            _definition = report.ReadToEnd();
            _reportPath = null;
        }

        /// <summary>
        /// Stores each parameter by name; a later value for the same name replaces the earlier one.
        /// A name the definition does not declare is refused, as the real renderer refuses it.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            Read(out _, out HashSet<string> declared);
            foreach (ReportParameter parameter in parameters)
            {
                if (parameter == null)
                {
                    throw new ArgumentNullException(nameof(parameters), "A report parameter is null.");
                }
                if (string.IsNullOrEmpty(parameter.Name))
                {
                    throw new ArgumentException("A report parameter has no name.", nameof(parameters));
                }
                if (!declared.Contains(parameter.Name))
                {
                    throw new InvalidOperationException("An error occurred during local report processing. An attempt was made to set a report parameter '" + parameter.Name + "' that is not defined in this report.");
                }
                _parameters[parameter.Name] = parameter;
            }
        }

        /// <summary>
        /// Checks the report as the real renderer does before drawing it, then throws
        /// NotSupportedException: this stand-in has no report processing engine.
        /// </summary>
        public byte[] Render(string format, string deviceInfo)
        {
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentNullException(nameof(format));
            }
            Process();
            throw new NotSupportedException("report rendering is not available in this stand-in (format " + format + ")");
        }

        /// <summary>
        /// The page-by-page form (each page into a stream from createStream, as for printing). Checks
        /// the report like the other form, then throws NotSupportedException.
        /// </summary>
        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            if (createStream == null)
            {
                throw new ArgumentNullException(nameof(createStream));
            }
            warnings = new Warning[0];
            Render(format, deviceInfo);
        }

        /// <summary>
        /// What the real renderer refuses when it processes the report: a data source whose name no
        /// data set of the definition has, and a declared data set that was given no data source.
        /// </summary>
        private void Process()
        {
            Read(out HashSet<string> declared, out _);
            foreach (ReportDataSource source in DataSources)
            {
                if (source == null || !declared.Contains(source.Name ?? ""))
                {
                    throw new InvalidOperationException("An error occurred during local report processing. The report has no data set named '" + source?.Name + "'; it declares: " + string.Join(", ", declared) + ".");
                }
            }
            foreach (string dataSet in declared)
            {
                if (!DataSources.Any(s => s.Name == dataSet))
                {
                    throw new InvalidOperationException("An error occurred during local report processing. A data source instance has not been supplied for the data source '" + dataSet + "'.");
                }
            }
        }

        /// <summary>Reads the names the definition declares: its data sets and its parameters.</summary>
        private void Read(out HashSet<string> dataSets, out HashSet<string> parameters)
        {
            string text = _definition;
            if (text == null)
            {
                if (string.IsNullOrEmpty(_reportPath))
                {
                    throw new InvalidOperationException("The report definition for the report has not been specified.");
                }
                text = File.ReadAllText(_reportPath);
            }
            XElement root;
            try
            {
                root = XDocument.Parse(text).Root;
            }
            catch (System.Xml.XmlException ex)
            {
                throw new InvalidOperationException("The definition of the report '" + _reportPath + "' is invalid. " + ex.Message, ex);
            }
            XNamespace ns = root.Name.Namespace;
            dataSets = new HashSet<string>(root.Elements(ns + "DataSets").Elements(ns + "DataSet").Select(d => (string)d.Attribute("Name")), StringComparer.Ordinal);
            parameters = new HashSet<string>(root.Elements(ns + "ReportParameters").Elements(ns + "ReportParameter").Select(d => (string)d.Attribute("Name")), StringComparer.Ordinal);
        }
    }
}
