/*
 * View models for a printer routing graph that links printers and printing departments in both
 * directions: each printer holds chips for its departments, and each department holds the names of
 * its printers. The Visibility properties are computed on every read from flags, text and
 * collection counts. The classes declare no change notification, so a binding reflects these
 * values as of when it reads them.
 */
using System.Collections.ObjectModel;
using System.Windows;
using QuateFen.Model;

namespace QuateFen.Windows.Printers
{
    /// <summary>
    /// The routing graph: all printer nodes and all department nodes.
    /// </summary>
    public class RoutingGraphVm
    {
        public ObservableCollection<PrinterNodeVm> Printers    { get; } = new ObservableCollection<PrinterNodeVm>();
        public ObservableCollection<DeptNodeVm>    Departments { get; } = new ObservableCollection<DeptNodeVm>();
    }

    /// <summary>
    /// One printer node in the routing graph.
    /// </summary>
    public class PrinterNodeVm
    {
        public string Name             { get; set; }
        public bool   IsInstalled      { get; set; }
        public bool   IsWindowsDefault { get; set; }

        /// <summary>
        /// Defaults to the literal Series1 until set.
        /// </summary>
        public string SeriesKey { get; set; } = "Series1";

        public Visibility WindowsDefaultVis => IsWindowsDefault ? Visibility.Visible : Visibility.Collapsed;
        public Visibility NotInstalledVis   => IsInstalled ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// These two are complementary: exactly one is Visible for any count of Departments.
        /// </summary>
        public Visibility HasNoDepartmentsVis => Departments.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        public Visibility HasDepartmentsVis   => Departments.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        public ObservableCollection<DeptChipVm> Departments { get; } = new ObservableCollection<DeptChipVm>();
    }

    public class DeptChipVm
    {
        /// <summary>
        /// Name follows this Department and is null while it is not set; PrinterName carries a
        /// printer name alongside it.
        /// </summary>
        public DeptNodeVm Department { get; set; }
        public string     PrinterName { get; set; }
        public string     Name => Department?.Name;
    }

    /// <summary>
    /// One printing-department node.
    /// </summary>
    public class DeptNodeVm
    {
        public int    GroupId       { get; set; }
        public Group  Group         { get; set; }
        public string Name          { get; set; }
        public string Section       { get; set; }
        public bool   IsLegacyOnly  { get; set; }

        /// <summary>
        /// An empty Printers list counts as having no printer, which drives HasNoPrinterVis.
        /// </summary>
        public bool   HasNoPrinter          => Printers.Count == 0;
        public Visibility HasNoPrinterVis    => HasNoPrinter ? Visibility.Visible : Visibility.Collapsed;
        public Visibility IsLegacyOnlyVis    => IsLegacyOnly ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Collapsed when Section is null, empty or only whitespace.
        /// </summary>
        public Visibility HasSectionVis      => string.IsNullOrWhiteSpace(Section) ? Visibility.Collapsed : Visibility.Visible;

        public ObservableCollection<string> Printers { get; } = new ObservableCollection<string>();
    }

    /// <summary>Checkbox row backing one department (Routing dialog).</summary>
    public class DeptCheckVm
    {
        public DeptNodeVm Department { get; set; }
        /// <summary>
        /// Null while no Department is set.
        /// </summary>
        public string     Name       => Department?.Name;
        public bool       IsChecked  { get; set; }
    }
}
