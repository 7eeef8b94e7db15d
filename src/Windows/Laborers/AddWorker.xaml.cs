/*
 * Creates user accounts, each with a store, a user type, a hashed password and a copy of the
 * permission set shown in PermissionView, and changes an existing account's password. The
 * constructor enables each button whose name matches an allowed permission of the current account,
 * fills the store and username lists, and shows the add panel. A save runs through Btn_SaveUser,
 * then insertAcc and SaveChanges, and then rebinds the username list. btn_AddUser and btn_EditUser
 * switch between the add and edit panels and swap the two buttons' styles. Setting
 * GroupsFilterString refreshes MyGroupsCollection, and Groups_Filter tests each Workers item
 * against that string.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Model;
using QuateFen.Helper;
using EntityState = System.Data.Entity.EntityState;
using MessageBox = System.Windows.MessageBox;

namespace QuateFen.Windows.Laborers
{
    /// <summary>
    /// Interaction logic for AddWorker.xaml
    /// </summary>
    public partial class AddWorker : Window
    {

        /// <summary>
        /// View refreshed by the GroupsFilterString setter; while it is null, setting the filter
        /// only stores the string.
        /// </summary>
        public ICollectionView MyGroupsCollection { get; set; }

        
        string _GroupsFilterString;
        /// <summary>
        /// Refresh makes the view evaluate its filter again, so the new GroupsFilterString takes
        /// effect.
        /// </summary>
        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
                collection.Refresh();
        }

        public string GroupsFilterString
        {
            get => _GroupsFilterString;

            set
            {
                _GroupsFilterString = value;
                FilterCollection(MyGroupsCollection);
            }
        }
        /// <summary>
        /// Returns false for objects that are not Workers and true for every worker when the filter
        /// is empty. Otherwise it matches the name followed by the ID, ignoring case, against the
        /// trimmed filter: Name "Sam" with ID 12 gives "sam12", which the filter " M1 " (becoming
        /// "m1") matches. Workers with a null Name are accepted.
        /// </summary>
        public bool Groups_Filter(object obj)
        {
            Workers p = obj as Workers;
            if (p != null)
            {
              
                if (string.IsNullOrEmpty(GroupsFilterString))
                    return true;
               
                if (p.Name == null || (string.Format("{0}{1}", p.Name,p.ID).ToLower().Contains(GroupsFilterString.Trim().ToLower())))
                    return true;
                
                
            }
            return false;
        }

        public AddWorker()
        {
            InitializeComponent();
            // Lets the XAML bindings read this window's properties, such as GroupsFilterString.
            DataContext = this;


            // Skips permissions with an empty FieldName; an allowed field whose name does not
            // resolve to a Button is ignored. Buttons with no matching permission keep the
            // IsEnabled value set in XAML.
            foreach (var field in My.Account.Permissions.Where(q => q.IsAllowed && q.FieldName != ""))
            {
                if (FindName(field.FieldName) is Button btn)
                {
                    btn.IsEnabled = true;
                }
            }
            st_AddUs.Visibility = Visibility.Visible;
            st_EditU.Visibility = Visibility.Collapsed;

            Perm_AddUser.Style = (Style)FindResource("AddItemButton");
            Perm_EditUser.Style = (Style)FindResource("SecondaryButton");
          

            // Selecting index 0 preselects the first store, so insertAcc has a store whenever the
            // list is not empty.
            Stores.ItemsSource = My.Entities.Stores.ToList();
            Stores.SelectedIndex = 0;

            // Local holds only entities already loaded into the context; the list is ordered with
            // the most recent LastLogin first.
            Usernames.ItemsSource = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin);

            // This check depends on the permission loop above, which may have enabled
            // Perm_AddUser.
            if (!Perm_AddUser.IsEnabled)
            {
                st_AddUs.Visibility = Visibility.Collapsed;
            }

            else
            {
                st_AddUs.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs its checks in this order: user type, store, admin rule, then duplicate username.
        /// Any failure shows a warning and returns without saving.
        /// </summary>
        private void insertAcc()
        {
            var store = Stores.SelectedItem as Store;
            if(txt_typeU.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.Users.EnterValidUserType"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (store == null)
            {
                MessageBox.Show(Loc.T("Msg.Users.SelectStore"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // An account counts as admin when its type equals either of the two admin strings.
            // Only an admin may create an account of those types.
            bool currentIsAdmin = My.Account != null && (My.Account.TypeU == "Admin" || My.Account.TypeU == "مدير");
            if (!currentIsAdmin && (txt_typeU.Text == "Admin" || txt_typeU.Text == "مدير"))
            {
                MessageBox.Show(Loc.T("Msg.Users.NoPermissionCreateAdmin"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var acc = new Accountant()
            {

                Username = txt_Username.Text,
                Name_Store = store.Name,
                Password = PasswordHasher.Hash(txt_Pass.Text),
                TypeU = txt_typeU.Text,
                Description = "",
                ID_Store = store.ID,
                LastLogin = DateTime.Now,

            };
            // Copies each entry's Field and IsAllowed value, so the checkbox states at save time
            // become the new account's permissions.
            foreach ( var field in PermissionView.User.Permissions)
            {
                acc.Permissions.Add(new PermissionEntity
                {
                    User = acc,
                    Field = field.Field,
                    IsAllowed = field.IsAllowed
                });
            }

            // Compares usernames with ==, which is case-sensitive, and checks only accounts in
            // Local. When a match is found, the account built above is discarded.
            if (My.Entities.Accountants.Local.Any(x => x.Username == acc.Username))
            {
                MessageBox.Show(Loc.T("Msg.AddWorker.NameTaken"));
                return;                
            }
            
            My.Entities.Accountants.Add(acc);
            My.Entities.SaveChanges();          

            // Only the text fields are cleared; the permission checkboxes keep their states for
            // the next account.
            txt_Username.Text = "";
            txt_Pass.Text = "";
            txt_typeU.Text = "";

        }

        /// <summary>
        /// Rejects an empty username or password before insertAcc runs. The list is rebound even
        /// when insertAcc returned early, so a new account appears at the top.
        /// </summary>
        private void Btn_SaveUser(object sender, RoutedEventArgs e)
        {
            if (txt_Username.Text == "" || txt_Pass.Text == "")
            {
                System.Windows.MessageBox.Show(Loc.T("Msg.AddWorker.FillAllFields"), Loc.T("Msg.Users.CaptionUserManagement"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            insertAcc();
            Usernames.ItemsSource = My.Entities.Accountants.Local.OrderByDescending(i => i.LastLogin);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void EditUser(object sender, RoutedEventArgs e)
        {
            // Stops here unless PermissionGate.Require passes for the Perm_EditUser field.
            if (!PermissionGate.Require(PermissionGate.Fields.Perm_EditUser, this, null)) return;
            // Looks the account up by the text in the Usernames box; when no account matches,
            // nothing happens.
            var find = My.Entities.Accountants.Local.FirstOrDefault(x => x.Username == Usernames.Text);
            if (find != null)
            {
                bool currentIsAdmin = My.Account != null && (My.Account.TypeU == "Admin" || My.Account.TypeU == "مدير");
                if ((find.TypeU == "Admin" || find.TypeU == "مدير") && !currentIsAdmin)
                {
                    MessageBox.Show(Loc.T("Msg.Users.NoPermissionEditAdmin"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // A blank or whitespace password leaves the stored hash unchanged, yet the entity
                // is still saved and the update message is still shown.
                if (!string.IsNullOrWhiteSpace(Pass2.Text))
                {
                    find.Password = PasswordHasher.Hash(Pass2.Text);
                }

                // Marking the entity Modified makes SaveChanges write it back even when no
                // property changed.
                My.Entities.Entry(find).State = EntityState.Modified;
                My.Entities.SaveChanges();
                Pass2.Text = "";
                System.Windows.MessageBox.Show(Loc.T("Msg.AddWorker.Updated"));
            }
        }

        private void btn_AddUser(object sender, RoutedEventArgs e)
        {
            st_AddUs.Visibility = Visibility.Visible;
            st_EditU.Visibility = Visibility.Collapsed;
            Perm_AddUser.Style = (Style)FindResource("AddItemButton");
            Perm_EditUser.Style = (Style)FindResource("SecondaryButton");
        }
        private void btn_EditUser(object sender, RoutedEventArgs e)
        {
            st_AddUs.Visibility = Visibility.Collapsed;
            st_EditU.Visibility = Visibility.Visible;
            Perm_AddUser.Style = (Style)FindResource("SecondaryButton");
            Perm_EditUser.Style = (Style)FindResource("AddItemButton");
        }

        /// <summary>
        /// Sets every permission to the checkbox state; a null IsChecked (indeterminate) counts as
        /// unchecked.
        /// </summary>
        private void btn_Select_All(object sender, RoutedEventArgs e)
        {
            if (txt_selectall.IsChecked == true)
            {
                foreach (var item in PermissionView.User.Permissions)
                {
                    item.IsAllowed = true;
                }
            }
            else
            {
                foreach (var item in PermissionView.User.Permissions)
                {
                    item.IsAllowed = false;
                }
            }
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in PermissionView.User.Permissions)
            {
                PermissionView.IsEnabled = item.IsAllowed;
            }
        }

        /// <summary>
        /// Allows every permission without reading any checkbox.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            foreach (var item in PermissionView.User.Permissions)
            {
                item.IsAllowed = true;
            }
        }

        private void txt_typeU_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = txt_typeU.SelectedItem;
            var com = selectedItem as ComboBoxItem;
            
        }
    }
}
