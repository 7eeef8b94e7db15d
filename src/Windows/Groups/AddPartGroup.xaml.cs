/*
 * Lists the sizes (PartGroups) of one group and adds or deletes them, saving each change at once
 * through the shared context. The grid is bound to a list copy of group.PartGroups, so after every
 * change the copy is rebuilt and reassigned. If a save fails, the in-memory change is undone, so
 * the collection and the context match the database again.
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
    public partial class AddPartGroup : Window
    {
        private Group group;
        public AddPartGroup(Group group)
        {
            InitializeComponent();
            this.group = group;
            // ToList makes a snapshot that later changes to the collection do not update.
            GroupsDg.ItemsSource = group.PartGroups.ToList();
        }

        private void AddBtnClick(object sender, RoutedEventArgs e)
        {
            var typed = (Name.Text ?? "").Trim();
            if (typed.Length == 0)
            {
                MessageBox.Show(Loc.T("Msg.Groups.EnterSizeName"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Names are compared trimmed and ignoring case, so " Large " is rejected when "large"
            // exists.
            if (group.PartGroups.Any(i => string.Equals((i.Name ?? "").Trim(), typed, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(Loc.T("Msg.Groups.SizeNameExists"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var partGroup = new PartGroup() { Name = typed };
            group.PartGroups.Add(partGroup);

            if (!My.Entities.TrySaveChangesWithMessageBox("إضافة حجم للمجموعة"))
            {
                group.PartGroups.Remove(partGroup);
                // Detaching stops the context from retrying the insert on its next save. Any error
                // from this undo step is ignored.
                try { My.Entities.Entry(partGroup).State = EntityState.Detached; } catch (Exception) { }

                // Setting null first forces the grid to drop the old list before taking the new
                // one.
                GroupsDg.ItemsSource = null;
                GroupsDg.ItemsSource = group.PartGroups.ToList();
                return;
            }

            GroupsDg.ItemsSource = null;
            GroupsDg.ItemsSource = group.PartGroups.ToList();

            Name.Text = "";
        }

        private void DeletePartGroup(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                var partGroup = btn.DataContext as PartGroup;
                if (partGroup != null)
                {
                    if (MessageBox.Show(
                            Loc.F("Msg.AddPartGroup.ConfirmDeleteSize", partGroup.Name, group.Type_Group),
                            Loc.T("Common.ConfirmDelete"),
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;

                    group.PartGroups.Remove(partGroup);
                    // Removing the size from the set as well marks it for deletion instead of only
                    // unlinking it from the group.
                    My.Entities.PartGroups.Remove(partGroup);
                    // تحديث الـ ItemsSource بعد الحذف
                    GroupsDg.ItemsSource = null;
                    GroupsDg.ItemsSource = group.PartGroups.ToList();

                    if (!My.Entities.TrySaveChangesWithMessageBox("حذف حجم من المجموعة"))
                    {
                        // Marking the size Unchanged cancels the pending delete, so a later save
                        // of the shared context will not remove it.
                        try { My.Entities.Entry(partGroup).State = EntityState.Unchanged; } catch (Exception) { }
                        group.PartGroups.Add(partGroup);
                        GroupsDg.ItemsSource = null;
                        GroupsDg.ItemsSource = group.PartGroups.ToList();
                    }
                }
            }
        }
    }
}
