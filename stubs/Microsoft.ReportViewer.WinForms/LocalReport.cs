// Stand-in for the Microsoft.ReportViewer.WinForms package (not served here): only the members the program uses.
// LocalReport keeps the definition, data sources and parameters the program gives it; it cannot render RDLC.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.Reporting.WinForms
{
    public sealed class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class LocalReport
    {
        private readonly Dictionary<string, ReportParameter> _parameters = new Dictionary<string, ReportParameter>(StringComparer.OrdinalIgnoreCase);
        private string _reportPath;
        private string _definition;

        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        public bool EnableExternalImages { get; set; }

        /// <summary>
        /// The path of the .rdlc file. Setting it replaces a definition loaded with
        /// LoadReportDefinition, and loading one replaces the path: the last one given is used.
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
        /// Stores each parameter by name (names compared without case); a later value for the same
        /// name replaces the earlier one.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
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
                _parameters[parameter.Name] = parameter;
            }
        }

        /// <summary>
        /// Rendering RDLC needs the report processing engine, which this stand-in does not have, so
        /// this always throws NotSupportedException after checking that a definition was given.
        /// </summary>
        public byte[] Render(string format, string deviceInfo)
        {
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentNullException(nameof(format));
            }
            if (_definition == null && string.IsNullOrEmpty(_reportPath))
            {
                throw new InvalidOperationException("The report definition for the report has not been specified.");
            }
            throw new NotSupportedException("report rendering is not available in this stand-in (format " + format + ")");
        }
    }
}
