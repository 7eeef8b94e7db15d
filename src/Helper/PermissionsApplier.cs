using System.Windows;

namespace QuateFen.Helper
{
    public static class PermissionsApplier
    {
        /// <summary>
        /// Hides a main layout's raw-material buttons (Nav_RawStores, Nav_RawMovement) from a user
        /// without the products permission.
        /// </summary>
        public static void ApplyTo(Window window)
        {
            Visibility v = PermissionGate.Has(PermissionGate.Fields.Perm_Prod) ? Visibility.Visible : Visibility.Collapsed;
            foreach (string name in new[] { "Nav_RawStores", "Nav_RawMovement" })
                if (window.FindName(name) is UIElement element) element.Visibility = v;
        }
    }
}
