/*
 * Exposes an Accountant as a bindable User dependency property. Whenever a non-null Accountant is
 * assigned, its Permissions collection is padded so that every PermissionFields value has an
 * entry, and each added entry starts denied.
 */
using QuateFen.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for PermissionsView.xaml
    /// </summary>
    public partial class PermissionsView : UserControl
    {
        public static readonly DependencyProperty UserProperty =
            DependencyProperty.Register("User", typeof(Accountant), typeof(PermissionsView), new PropertyMetadata(null, OnUserChanged));

        public PermissionsView()
        {
            InitializeComponent();
            User = new Accountant();
        }

        public void CreateRemainingPermissions()
        {
            // Example: if the enum has three values and the user already holds one of them, Except
            // leaves the other two, and only those are added. Existing entries keep their
            // IsAllowed value.
            var currentPermissions = Enum.GetValues(typeof(PermissionFields)).Cast<PermissionFields>().ToList();
            var existingPermissions = User.Permissions.Select(x => x.Field);
            foreach (var permissionField in currentPermissions.Except(existingPermissions))
            {
                User.Permissions.Add(new PermissionEntity() { Field = permissionField, User = User, IsAllowed = false });
            }
        }

        public Accountant User
        {
            get { return (Accountant)GetValue(UserProperty); }
            set { SetValue(UserProperty, value); }
        }

        private static void OnUserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null value skips the fill. The callback runs only when the value actually changes,
            // so the constructor's assignment fills a new Accountant at once.
            if (d is PermissionsView view && e.NewValue is Accountant)
            {
                view.CreateRemainingPermissions();
            }
        }
    }
}
