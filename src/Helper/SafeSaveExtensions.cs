using System;
using System.Data.Entity;
using System.Windows;

namespace QuateFen.Helper
{
    public static class SafeSaveExtensions
    {
        /// <summary>
        /// Saves and tells the user when the save fails, naming the operation; the caller undoes
        /// its own changes on false.
        /// </summary>
        public static bool TrySaveChangesWithMessageBox(this DbContext context, string operation)
        {
            try
            {
                context.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "Save: " + operation);
                ShowFailure(operation, ex);
                return false;
            }
        }

        private static void ShowFailure(string operation, Exception ex)
        {
            Exception inner = ex;
            while (inner.InnerException != null) inner = inner.InnerException;
            MessageBox.Show(Loc.F("Msg.SafeSave.Failed", operation, inner.Message), Loc.T("Common.Error"),
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
