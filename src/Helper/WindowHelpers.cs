using System.Windows;

namespace QuateFen.Helper
{
    public static class WindowHelpers
    {
        /// <summary>
        /// Shows a dialog owned by the window that holds owner (a Window, or a Page inside one).
        /// </summary>
        public static bool? ShowDialogOwned(this Window dialog, DependencyObject owner)
        {
            Window ownerWindow = owner as Window ?? (owner != null ? Window.GetWindow(owner) : null);
            if (ownerWindow != null && ownerWindow != dialog && ownerWindow.IsLoaded) dialog.Owner = ownerWindow;
            return dialog.ShowDialog();
        }
    }
}
