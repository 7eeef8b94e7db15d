/*
 * Manages accountant accounts in one window. It creates new accounts from a chosen store, type,
 * hashed password and a permission set copied from PermissionView. It also edits or soft-deletes
 * existing accounts picked in the Usernames list. All reads and writes go through the shared
 * My.Entities context, and the Usernames list is built from its Local cache, leaving out accounts
 * whose TypeU holds the marker that btn_Del_User writes. An account counts as admin when TypeU
 * equals either of two admin strings, and a non-admin session is blocked from creating, editing or
 * deleting admin accounts; ApplyEditGates enables or disables the edit controls to match.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows.Laborers;

/// <summary>
/// Interaction logic for AddWorker_V3.xaml
/// </summary>
public partial class AddWorker_V3 : Window
{
    /// <summary>
    /// Collection view refreshed whenever GroupsFilterString is set; while it is null, setting the
    /// filter string only stores the text.
    /// </summary>
    public ICollectionView MyGroupsCollection { get; set; }

    public AddWorker_V3()
    {
        InitializeComponent();

        // Bindings in the XAML resolve against the window itself, so MyGroupsCollection and
        // GroupsFilterString can be bound by name.
        DataContext = this;

        Stores.ItemsSource = My.Entities.Stores.ToList();
        Stores.SelectedIndex = 0;

        // Lists only accounts already loaded into the Local cache, newest login first, and leaves
        // out soft-deleted ones; the same query is rebuilt after adding and after deleting so the
        // list shows those changes.
        Usernames.ItemsSource = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin).Where(x => x.TypeU != "تم حذف المستخدم");
    }

    private void FilterCollection(ICollectionView collection)
    {
        if (collection != null)
        {
            collection.Refresh();
        }
    }
    private string _GroupsFilterString;
    public string GroupsFilterString
    {
        get => _GroupsFilterString;
        // Each assignment refreshes the view at once so its filter runs again against the new
        // text.
        set { _GroupsFilterString = value; FilterCollection(MyGroupsCollection); }
    }
    public bool Groups_Filter(object obj)
    {
        if (obj is Workers model)
        {
            // An item matches when the filter is empty, when its Name is null, or when the
            // lower-cased Name followed directly by ID contains the trimmed, lower-cased filter;
            // for example Name "Ali" with ID 7 gives "ali7", which matches "I7 ".
            return string.IsNullOrEmpty(GroupsFilterString) ||
                   (model.Name == null || ($"{model.Name}{model.ID}").ToLower().Contains(
                       GroupsFilterString.Trim().ToLower()));
        }

        // Items that are not Workers never match.
        return false;
    }

    // --- إدخال مستخدم جديد ---
    private void insertAcc()
    {
        // The store is read before the selection is reset to the first entry, so the reset does
        // not change which store the new account gets; the reset happens even when a check below
        // stops the method.
        var store = Stores.SelectedItem as Store;

        Stores.SelectedIndex = 0;

        if (txt_typeU.Text == "")
        {
            MessageBox.Show(global::QuateFen.Helper.Loc.T("Msg.Users.EnterValidUserType"), global::QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (store == null)
        {
            MessageBox.Show(global::QuateFen.Helper.Loc.T("Msg.Users.SelectStore"), global::QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // With no signed-in account the session counts as non-admin, so it cannot create an admin.
        bool isCurrentAdmin = (My.Account != null) && (My.Account.TypeU == "مدير" || My.Account.TypeU == "Admin");
        if (!isCurrentAdmin && (txt_typeU.Text == "مدير" || txt_typeU.Text == "Admin"))
        {
            MessageBox.Show(global::QuateFen.Helper.Loc.T("Msg.Users.NoPermissionCreateAdmin"), global::QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Only the PasswordHasher hash of the typed password is stored. LastLogin set to now puts
        // the new account at the top of the newest-login-first list.
        Accountant account = new Accountant
        {
            Username = txt_Username.Text,
            Name_Store = store.Name,
            Password = PasswordHasher.Hash(txt_Pass.Text),
            TypeU = txt_typeU.Text,
            Description = "",
            ID_Store = store.ID,
            LastLogin = DateTime.Now,
        };

        // Each permission of PermissionView's user is copied into a new PermissionEntity owned by
        // the new account, so later toggles in PermissionView do not change the rows saved here.
        foreach (var per in PermissionView.User.Permissions)
        {
            account.Permissions.Add(new PermissionEntity
            {
                User = account,
                Field = per.Field,
                IsAllowed = per.IsAllowed
            });
        }

        // The duplicate check compares usernames exactly, and only against the Local cache; on a
        // clash the account is never added to the context.
        if (My.Entities.Accountants.Local.Any(x => x.Username == account.Username))
        {
            MessageBox.Show(Loc.T("Msg.AddWorker.NameTaken"));
            return;
        }

        My.Entities.Accountants.Add(account);

        My.Entities.SaveChanges();

        // Clearing these boxes is the only success signal Btn_SaveUser gets back from this method.
        txt_Username.Text = "";
        txt_Pass.Text = "";
        txt_typeU.Text = "";
    }

    private void Btn_SaveUser(object sender, RoutedEventArgs e)
    {
        // The add-user permission is checked before any field is read.
        if (!PermissionGate.Require(PermissionGate.Fields.Perm_AddUser, this)) return;
        if (txt_Username.Text == "" || txt_Pass.Text == "")
        {
            MessageBox.Show(Loc.T("Msg.AddWorker.FillAllFields"), Loc.T("Msg.Users.CaptionUserManagement"), MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        insertAcc();
        // A username box that is still filled means insertAcc stopped at a warning, so the list
        // refresh and success message are skipped.
        if (txt_Username.Text != "") return;
        Usernames.ItemsSource = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin).Where(x => x.TypeU != "تم حذف المستخدم");

        MessageBox.Show(Loc.T("Msg.AddWorker_V3.Added"));
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }



    private void EditUser(object sender, RoutedEventArgs e)
    {
        if (!PermissionGate.Require(PermissionGate.Fields.Perm_EditUser, this)) return;
        // The target is found by the text shown in the Usernames box, matched exactly against
        // usernames in the Local cache; with no match the method does nothing.
        var userupdated = My.Entities.Accountants.Local.FirstOrDefault(x => x.Username == Usernames.Text);

        if (userupdated != null)
        {
            // منع إدارة حسابات المدراء من قبل مستخدمين غير مدراء (الاستعلام المباشر للجلسة).
            bool currentIsAdmin = (My.Account != null) && (My.Account.TypeU == "مدير" || My.Account.TypeU == "Admin");
            if ((userupdated.TypeU == "مدير" || userupdated.TypeU == "Admin") && !currentIsAdmin)
            {
                MessageBox.Show(Loc.T("Msg.Users.NoPermissionEditAdmin"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A blank or whitespace-only new password leaves the stored hash as it is, and the
            // save below still writes any other tracked changes.
            if (!string.IsNullOrWhiteSpace(Pass2.Text))
            {
                userupdated.Password = PasswordHasher.Hash(Pass2.Text);
            }

            // Mark the entity as modified to ensure changes are saved to DB
            My.Entities.Entry(userupdated).State = EntityState.Modified;

            // On a failed save the user is reloaded from the database to discard the staged edit;
            // an error from the reload itself is ignored.
            if (!My.Entities.TrySaveChangesWithMessageBox("تعديل المستخدم"))
            {
                try { My.Entities.Entry(userupdated).Reload(); } catch (Exception) { }
                return;
            }

            Pass2.Text = "";
            MessageBox.Show(Loc.T("Msg.AddWorker.Updated"));
        }
    }

    private void btn_Close(object sender, RoutedEventArgs e)
    {
        Close();
    }





    private void Usernames_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the new-password box on every selection change keeps a typed password from
        // being applied to a different user.
        if (Pass2 != null) Pass2.Text = "";

        // Drop staged (never-saved) FK edits on deselect so the next
        // selection sees a clean slate. Without this, closing the modal reopens
        // into a context that still carries unsaved admin/permission mutations.
        foreach (var removed in e.RemovedItems.OfType<Accountant>())
        {
            try
            {
                var acctEntry = My.Entities.Entry(removed);
                if (acctEntry.State == EntityState.Modified)
                    acctEntry.Reload();
                foreach (var p in My.Entities.ChangeTracker.Entries<PermissionEntity>().ToList())
                {
                    // Only permission entries in Modified state whose User is the very same
                    // removed instance are reloaded; added or unchanged entries stay as they are.
                    if (p.State == EntityState.Modified && p.Entity != null && ReferenceEquals(p.Entity.User, removed))
                        p.Reload();
                }
            }
            catch (Exception) { }
        }

        // Re-apply admin/permission locks against the newly-selected user.
        ApplyEditGates();
    }

    private void ApplyEditGates()
    {
        var selected = (Usernames != null) ? (Usernames.SelectedItem as Accountant) : null;
        bool currentIsAdmin = (My.Account != null) && (My.Account.TypeU == "مدير" || My.Account.TypeU == "Admin");
        bool selectedIsAdmin = (selected != null) && (selected.TypeU == "مدير" || selected.TypeU == "Admin");
        // Editing needs the edit-user permission and, when the selected account is an admin, also
        // an admin session; with nothing selected, selectedIsAdmin is false and the permission
        // alone decides.
        bool allowed = PermissionGate.Has(PermissionGate.Fields.Perm_EditUser) && (!selectedIsAdmin || currentIsAdmin);

        if (Pass2 != null) Pass2.IsEnabled = allowed;
        if (Permission2 != null) Permission2.IsEnabled = allowed;
        if (txt_selectall_Edit != null) txt_selectall_Edit.IsEnabled = allowed;
    }
    private void btn_Del_User(object sender, RoutedEventArgs e)
    {
        if (!PermissionGate.Require(PermissionGate.Fields.Perm_EditUser, this)) return;
        // When no account matches the typed name, the checks and confirmation still run, but no
        // account is marked deleted.
        var userupdated = My.Entities.Accountants.Local.FirstOrDefault(x => x.Username == Usernames.Text);

        bool currentIsAdmin = (My.Account != null) && (My.Account.TypeU == "مدير" || My.Account.TypeU == "Admin");
        bool selectedIsAdmin = (userupdated != null) && (userupdated.TypeU == "مدير" || userupdated.TypeU == "Admin");
        if (selectedIsAdmin && !currentIsAdmin)
        {
            MessageBox.Show(Loc.T("Msg.Users.NoPermissionDeleteAdmin"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // منع حذف آخر مدير في النظام (يضمن دائماً وجود مدير واحد على الأقل)
        if (selectedIsAdmin)
        {
            // Counts admins among non-deleted accounts in the Local cache; the selected admin is
            // one of them, so a count of 1 means it is the only one.
            int adminCount = My.Entities.Accountants.Local.Count(x =>
                x.TypeU != "تم حذف المستخدم" && (x.TypeU == "مدير" || x.TypeU == "Admin"));
            if (adminCount <= 1)
            {
                MessageBox.Show(Loc.T("Msg.Users.CannotDeleteOnlyAdmin"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Users.ConfirmDelete"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
        if (result != System.Windows.Forms.DialogResult.Yes) return;

        // Deleting the signed-in account also closes the open shift first.
        if (My.Account.Username == Usernames.Text)
        {
            // This count queries the database rather than the Local cache, and refuses when only
            // one non-deleted account remains.
            if (My.Entities.Accountants.Where(i => i.TypeU != "تم حذف المستخدم"
            ).Count() == 1)
            {
                MessageBox.Show(Loc.T("Msg.Users.CannotDeleteLastUser"));
                return;
            }

            var LastSHift = My.CurrentShift ?? My.Entities.Shifts.OrderByDescending(i => i.ID).FirstOrDefault();

            // With no shift at all the method returns here, and the account is not deleted.
            if (LastSHift == null)
                return;

            var StartRasedCashDrawer = LastSHift.StartRasedCashDrawer;
            // The closing balance is the shift's starting cash drawer balance plus
            // Variables.CalculateShiftRased(); a start of 100 and a computed 250 give 350.
            var EndRased = Variables.CalculateShiftRased() + StartRasedCashDrawer;

            if (My.CurrentShift != null)
            {
                // Only an open current shift is stamped with end time, closing balance and the
                // account's store, and My.CurrentShift is then cleared.
                My.CurrentShift.EndTime = DateTime.Now;
                My.CurrentShift.EndRasedCashDrawer = EndRased;
                My.CurrentShift.TotalConvertRasedToCas = 0;
                My.CurrentShift.Name_Store = My.Account.Name_Store;
                My.CurrentShift.ID_Store = My.Account.ID_Store;
                My.CurrentShift = null;
            }
        }

        if (userupdated != null)
        {
            // Deletion is soft: TypeU is overwritten with the marker that every list query here
            // filters out, and the row stays in the database.
            userupdated.TypeU = "تم حذف المستخدم";
            // Mark the entity as modified to ensure changes are saved to DB
            My.Entities.Entry(userupdated).State = EntityState.Modified;

            if (!My.Entities.TrySaveChangesWithMessageBox("حذف المستخدم"))
            {
                // Drop staged changes on save failure.
                try { My.Entities.Entry(userupdated).Reload(); } catch (Exception) { }
                return;
            }

            MessageBox.Show(Loc.T("Msg.AddWorker_V3.Deleted"));
            // The list is rebuilt without the deleted account, and the selection and password box
            // are cleared.
            Usernames.ItemsSource = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin).Where(x => x.TypeU != "تم حذف المستخدم");
            Usernames.SelectedIndex = -1;
            Pass2.Text = "";
        }
    }

    private void btn_Select_All(object sender, RoutedEventArgs e)
    {
        // Only a box that is exactly checked sets every permission of PermissionView's user to
        // allowed; unchecked and indeterminate both clear them.
        if (txt_selectall.IsChecked == true)
            foreach (var per in PermissionView.User.Permissions)
                per.IsAllowed = true;
        else
            foreach (var per in PermissionView.User.Permissions)
                per.IsAllowed = false;
    }

    private void btn_Select_All_Edit(object sender, RoutedEventArgs e)
    {
        // Permission2 shows the user picked in Usernames; with none picked there is nothing to set.
        if (Permission2.User == null) return;
        // Same rule as btn_Select_All, applied to the permissions of the user shown in
        // Permission2.
        if (txt_selectall_Edit.IsChecked == true)
            foreach (var per in Permission2.User.Permissions)
                per.IsAllowed = true;
        else
            foreach (var per in Permission2.User.Permissions)
                per.IsAllowed = false;
    }
}
