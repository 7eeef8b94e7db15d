/*
 * A dialog for adding a group with a name, a printer chosen from the installed printers, and a
 * section. Saving rejects a name that is empty after GroupRules.Normalize. It then hands the raw
 * inputs to GroupRules.AddOrRevive, whose outcome picks the message. After a successful add or
 * revive, the name box is cleared so the next group can be typed.
 */
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Helper;
using QuateFen.Model;

namespace QuateFen.Windows.Groups
{
    public partial class AddGroups_V2 : Window
    {
        private Group storegroup;
        public AddGroups_V2()
        {
            InitializeComponent();
            com_Print.ItemsSource = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
            // The first installed printer is preselected.
            com_Print.SelectedIndex = 0;
            My.Entities.Groups.Load();
        }

        private void btn_SaveData_Click(object sender, RoutedEventArgs e)
        {
            var ar = My.MyLanguage == "ar-EG";
            var nm = GroupRules.Normalize(txt_nameG.Text);
            if (nm.Length == 0)
            {
                MessageBox.Show(Loc.T("Msg.AddGroups_V2.EnterName"));
                return;
            }

            // The raw text is passed rather than nm, and the out result is discarded.
            switch (GroupRules.AddOrRevive(txt_nameG.Text, com_Print.Text, Section.Text, out _))
            {
                case GroupAddOutcome.Duplicate:
                    MessageBox.Show(Loc.T("Msg.AddGroups_V2.Duplicate"));
                    return;
                case GroupAddOutcome.SaveFailed:
                    // On a failed save, the typed name is kept for another try.
                    return;
                case GroupAddOutcome.Revived:
                    MessageBox.Show(Loc.T("Msg.AddGroups_V2.Revived"));
                    break;
                // Any outcome not listed above counts as a plain add.
                default:
                    MessageBox.Show(Loc.T("Msg.AddGroups_V2.Added"));
                    break;
            }
            txt_nameG.Text = "";
        }
    }
}
