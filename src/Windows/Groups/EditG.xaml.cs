/*
 * Edits one group's name, printer and section, and saves through GroupRules.Rename, whose outcome
 * chooses the warning shown. The printer list is the installed printers plus the group's stored
 * printer when it is not installed, with a hint shown for that case. When printer routing manages
 * the group, the printer box is disabled and a panel says so. setvalues fills every control from
 * the group, and it runs again after the routing dialog closes.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Helper;
using QuateFen.Model;

namespace QuateFen.Windows.Groups
{
    public partial class EditG : Window
    {
        private Group storegroup;
        public EditG(Group group)
        {
            InitializeComponent();
            My.Entities.Groups.Load();
            storegroup = group;
            setvalues();
        }

        private void setvalues()
        {
            txt_nameG.Text = storegroup.Type_Group;

            // استخدم List كـ ItemsSource للـ Combo حتى نقدر نضيف عنصر ثاني من قيمة storegroup.Printer
            var installed = System.Drawing.Printing.PrinterSettings.InstalledPrinters
                .Cast<string>()
                .ToList();

            // لو طابعة المجموعة المسجّلة مش منصبة/متوصلة دلوقتي — هنعرضها ونوضّح للمستخدم
            var missing = !string.IsNullOrWhiteSpace(storegroup.Printer)
                          && !installed.Any(p => string.Equals(p, storegroup.Printer, StringComparison.OrdinalIgnoreCase));
            // The comparison ignores case, so a stored "Kitchen" matches an installed "kitchen"
            // and is not flagged.
            if (missing)
                installed.Insert(0, storegroup.Printer);   // نضيفها في أول القائمة (عرض فقط، مش بتتحفظ لو ما اخترناهاش)

            com_Print.ItemsSource = installed;
            // When the group has no stored printer, nothing is selected.
            com_Print.SelectedItem = installed.FirstOrDefault(p => string.Equals(p, storegroup.Printer, StringComparison.OrdinalIgnoreCase));

            MissingPrinterHint.Visibility = missing ? Visibility.Visible : Visibility.Collapsed;

            // الـ ComboBox الي فيها الاسماء العربيه (= Section)
            foreach (ComboBoxItem item in Section.Items)
            {
                // Sections are matched by the item's text, ignoring case. With no match, the
                // previous selection stays.
                if (string.Equals(item.Content as string, storegroup.Section, StringComparison.OrdinalIgnoreCase))
                {
                    Section.SelectedItem = item;
                    break;
                }
            }

            // The group counts as routing-managed whenever it does not use the legacy fallback.
            bool managedByRouting = !QuateFen.Helper.PrinterRouting.UsesLegacyFallback(storegroup.ID);

            com_Print.IsEnabled = !managedByRouting;
            ManagedByRoutingPanel.Visibility = managedByRouting ? Visibility.Visible : Visibility.Collapsed;

        }

        private void btn_SaveData_Click(object sender, RoutedEventArgs e)
        {
            string nm = txt_nameG.Text?.Trim();
            if (string.IsNullOrWhiteSpace(nm)) { MessageBox.Show(Loc.T("Msg.Groups.NameEmpty"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            // The selection is read even when the box is disabled, so the existing printer is
            // passed back unchanged.
            var selectedPrinter = com_Print.SelectedItem as string;
            var selectedSection = (Section.SelectedItem as ComboBoxItem)?.Content as string;

            // Outcomes other than the four listed show no message here.
            switch (GroupRules.Rename(storegroup, nm, selectedPrinter, selectedSection))
            {
                case GroupRenameOutcome.Unchanged:
                    return;
                case GroupRenameOutcome.Duplicate:
                    MessageBox.Show(Loc.T("Msg.Groups.DuplicateSectionName"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                case GroupRenameOutcome.DeletedName:
                    MessageBox.Show(Loc.F("Msg.EditG.DeletedName", nm.Trim()) + "\n" + Loc.T("Msg.EditG.DeletedNameHint"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                case GroupRenameOutcome.SystemGroup:
                    MessageBox.Show(Loc.F("Msg.EditG.SystemGroupNoRename", storegroup.Type_Group), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
            }
        }

        private void OpenRoutingFromEditG_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var w = new Printers.PrinterRoutingWindow { Owner = this };
                w.ShowDialog();
                // After routing changes, re-evaluate whether THIS group is now routing-managed.
                setvalues();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.AddGroups.OpenRoutingFailed", ex.Message));
            }
        }
    }
}
