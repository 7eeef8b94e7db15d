/*
 * Shows the non-deleted groups held in the shared My.Entities context in a grid, narrowed by a
 * text filter, and lets the user delete a group or open dialogs to add, edit, track, size and
 * route groups to printers. Each row button finds its group through RowGroup. After a dialog that
 * can change groups or sizes returns, the window reloads PartGroups and rebuilds the view with
 * ReloadGroups. Deletion goes through GroupRules after a confirmation. On close, any modified
 * Group or PartGroup entries are put back to their original values, so unsaved grid edits do not
 * stay in the shared context.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuateFen.Helper;
using QuateFen.Model;

namespace QuateFen.Windows.Groups
{
    public partial class AddGroups : Window
    {
        private bool UpdatePermission = false;
        public AddGroups()
        {
            InitializeComponent();
            UpdatePermission = Methods.GetPermissions("UpdateProduct");
            DataContext = this;
            // Only PartGroups is loaded here. Groups is not, so the grid lists whatever groups the
            // shared context already tracks.
            My.Entities.PartGroups.Load();
            ReloadGroups();
        }
        private void ReloadGroups()
        {
            // Local holds only entities the context already tracks, and deleted groups are
            // excluded here rather than in Groups_Filter. The filter must be reattached every time
            // the view is rebuilt, or the text box stops filtering.
            MyGroupsCollection = CollectionViewSource.GetDefaultView(My.Entities.Groups.Local.Where(i => !i.Deleted));
            MyGroupsCollection.Filter = Groups_Filter;
            Groups.ItemsSource = MyGroupsCollection;
        }
        private Group RowGroup(object sender)
        {
            // A row button's DataContext is its row's group, which is used first. If that is
            // missing, it falls back to the grid selection. It returns null when neither is a
            // Group, and every caller then does nothing.
            return (sender as FrameworkElement)?.DataContext as Group ?? Groups.SelectedItem as Group;
        }
        private void FilterCollection(ICollectionView collection)
        {
            // The filter setter can fire before ReloadGroups has created the view, so a null view
            // is skipped.
            if (collection != null)
            {
                collection.Refresh();
            }
        }

        public ICollectionView MyGroupsCollection { get; set; }

        //البحث داخل الصفحات
        private string _GroupsFilterString;

        public string GroupsFilterString
        {
            get { return _GroupsFilterString; }
            // Each change of the filter text re-runs Groups_Filter over every item.
            set { _GroupsFilterString = value; FilterCollection(MyGroupsCollection); }
        }
       

        /// <summary>
        /// Passes every group while the filter text is empty and passes groups with no name.
        /// Otherwise it matches on name followed by ID, so "Pizza" with ID 12 is tested as
        /// "Pizza12". The filter text is trimmed and lower-cased, and so is the name, so the
        /// match ignores case.
        /// </summary>
        public bool Groups_Filter(object obj)
        {
            var d = obj as Group;
            // Any item that is not a Group is hidden. Because the ID is appended, typing "12"
            // finds the group with ID 12 even when its name lacks those digits.
            return d != null
                       && (string.IsNullOrEmpty(GroupsFilterString)
                           || d.Type_Group == null
                           || string.Format("{0}{1}", d.Type_Group, d.ID).ToLower().Contains(GroupsFilterString.Trim().ToLower()));
        }

        protected override void OnClosed(EventArgs e)
        {
            // Only entries in the Modified state are reverted, and added or deleted entries are
            // left alone. The query is turned into a list before the loop, so the states are
            // changed on a fixed set of entries.
            foreach (var entry in My.Entities.ChangeTracker.Entries().Where(x => x.State == EntityState.Modified &&
                                                                                 (x.Entity is Group || x.Entity is PartGroup))
                .ToList())
            {
                // The edited values are copied back from the originals and the entry is then
                // marked Unchanged, so a later save elsewhere will not write these edits.
                entry.CurrentValues.SetValues(entry.OriginalValues);
                entry.State = EntityState.Unchanged;
            }

            base.OnClosed(e);
        }

        private void Stores_BeginEdit(object sender, RoutedEventArgs e)
        {
            
        }

        private void SaveProducts(object sender, RoutedEventArgs e)
        {
            
        }

        private void Items_BeginEdit(object sender, RoutedEventArgs e)
        {
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing runs OnClosed, which discards unsaved edits.
            Close();
        }

        private void AddPartGroupBtnClick(object sender, RoutedEventArgs e)
        {
            var group = RowGroup(sender);
            if (group == null) return;
            WindowHelpers.ShowDialogOwned(new AddPartGroup(group),this);
        }

        private void TrackGroupsBtnCLick(object sender, RoutedEventArgs e)
        {
            var group = RowGroup(sender);
            if (group == null) return;
            // This dialog receives the group's name, not the entity.
            WindowHelpers.ShowDialogOwned(new Items.TRGroups(group.Type_Group),this);
        }

        private void btn_Edit(object sender, RoutedEventArgs e)
        {
            var group = RowGroup(sender);
            if (group == null) return;
            WindowHelpers.ShowDialogOwned(new EditG(group), this);
            // These steps run after ShowDialogOwned returns, so a rename made in EditG shows once
            // the view is rebuilt.
            Show();
            UpdatePermission = Methods.GetPermissions("UpdateProduct");
            DataContext = this;
            My.Entities.PartGroups.Load();
            ReloadGroups();
        }

        private void btn_Addg(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowDialogOwned(new AddGroups_V2(), this);
            Show();
            UpdatePermission = Methods.GetPermissions("UpdateProduct");
            DataContext = this;
            My.Entities.PartGroups.Load();
            ReloadGroups();
        }

        private void OpenPrinterRouting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var w = new Printers.PrinterRoutingWindow { Owner = this };
                w.ShowDialog();
                // Routing changes can affect groups and sizes, so both are refreshed after the
                // dialog.
                My.Entities.PartGroups.Load();
                ReloadGroups();
            }
            catch (Exception ex)
            {
                // Any exception from opening or running the dialog is reported with its message
                // instead of being thrown out of the click handler.
                MessageBox.Show(Loc.F("Msg.AddGroups.OpenRoutingFailed", ex.Message));
            }
        }

        private void DeleteGrBtnClick(object sender, RoutedEventArgs e)
        {
            var group = RowGroup(sender);
            if (group == null) return;
            // System groups are refused before any confirmation is shown.
            if (GroupRules.IsSystemGroup(group))
            {
                MessageBox.Show(Loc.F("Msg.AddGroups.SystemGroupNoDelete", group.Type_Group),
                    Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var message = Loc.F("Ui.AddGroups.ConfirmDelete", group.Type_Group);
            var itemCount = GroupRules.LiveItemCount(group);
            // The warning names the item count only when the group still has live items. For
            // example, 3 items appends the note with 3, while 0 leaves the plain question.
            if (itemCount > 0)
            {
                message += Loc.F("Ui.AddGroups.ConfirmDeleteItemsNote", itemCount);
            }
            if (MessageBox.Show(message, Loc.T("Common.Warning"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
            {
                return;
            }
            GroupRules.Delete(group);
            // The view is rebuilt from Local, and groups whose Deleted flag is set drop out.
            ReloadGroups();
        }
    }
}
