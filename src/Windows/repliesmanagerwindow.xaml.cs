/*
 * Lists custom keyword replies and keeps the last loaded list in allReplies so search can filter
 * it in memory. Add and edit open ReplyEditorWindow as a modal dialog and reload only when it
 * returns true. Delete asks for confirmation and reloads only when DeleteCustomReply reports
 * success. The test action builds a sample message around the selected keyword and runs it through
 * FindReplyByKeyword to show which reply would answer it. Each handler that needs a reply reads it
 * fresh from the grid selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.IO;
using QuateFen.Helper;

namespace QuateFen.Windows
{
    public partial class RepliesManagerWindow : Window
    {
        private DatabaseHelper dbHelper;
        /// <summary>
        /// The full list from the last successful load; search always filters this list, not the
        /// database.
        /// </summary>
        private List<CustomReply> allReplies;
        /// <summary>
        /// Overwritten from the grid selection by the edit, delete and test handlers before use.
        /// </summary>
        private CustomReply selectedReply;

        public RepliesManagerWindow(DatabaseHelper databaseHelper)
        {
            InitializeComponent();
            dbHelper = databaseHelper;
            LoadReplies();
        }

        private void LoadReplies()
        {
            try
            {
                // If this call throws, the previous list and grid contents stay as they were.
                allReplies = dbHelper.GetAllCustomReplies();
                RepliesDataGrid.ItemsSource = allReplies;
                StatusText.Text = Loc.F("Ui.RepliesManagerWindow.RepliesCount", allReplies.Count);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.RepliesManagerWindow.LoadFailed", ex.Message), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

            private void BtnAddReply_Click(object sender, RoutedEventArgs e)
            {
                // Passing null instead of an existing reply is what separates adding from editing
                // (compare the edit handler).
                var editor = new ReplyEditorWindow(dbHelper, null) { Owner = this };
                bool? result = editor.ShowDialog();

                // ShowDialog returns a bool?, and only an explicit true reloads, so cancelling or
                // closing the editor leaves the grid unchanged.
                if (result == true)
                {
                    LoadReplies();
                }
            }

            private void BtnEditReply_Click(object sender, RoutedEventArgs e)
            {
                selectedReply = RepliesDataGrid.SelectedItem as CustomReply;
                if (selectedReply == null)
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.SelectReplyToEdit"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The editor receives the same object the grid row is bound to, not a copy made
                // here.
                var editor = new ReplyEditorWindow(dbHelper, selectedReply) { Owner = this };
                bool? result = editor.ShowDialog();

                if (result == true)
                {
                    LoadReplies();
                }
            }
            private async void BtnDeleteReply_Click(object sender, RoutedEventArgs e)
            {
                selectedReply = RepliesDataGrid.SelectedItem as CustomReply;
                if (selectedReply == null)
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.SelectReplyToDelete"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (MessageBox.Show(Loc.F("Msg.RepliesManagerWindow.ConfirmDelete", selectedReply.Keyword), Loc.T("Common.ConfirmDelete"),
                                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Success depends only on the returned bool. On false the grid is not
                    // reloaded, so the row stays visible.
                    if (dbHelper.DeleteCustomReply(selectedReply.Id))
                    {
                        MessageBox.Show(Loc.T("Msg.WhatsApp.ReplyDeleted"), Loc.T("Msg.Common.Success"), MessageBoxButton.OK, MessageBoxImage.Information);
                        LoadReplies();
                    }
                    else
                    {
                        MessageBox.Show(Loc.T("Msg.WhatsApp.ReplyDeleteFailed"), Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            private void BtnRefresh_Click(object sender, RoutedEventArgs e)
            {
                LoadReplies();
            }

            private void BtnTestReply_Click(object sender, RoutedEventArgs e)
            {
                selectedReply = RepliesDataGrid.SelectedItem as CustomReply;
                if (selectedReply == null)
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.SelectReplyToTest"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // A fixed text is put before the keyword, which tests whether the keyword is found
                // inside a longer message. The dialog then reports whatever reply
                // FindReplyByKeyword returns, which need not be the selected one.
                string testMessage = "رسالة اختبار تحتوي على كلمة " + selectedReply.Keyword;
                var match = dbHelper.FindReplyByKeyword(testMessage);

                if (match != null)
                {
                    string mediaInfo = "";
                    // Only the file name is shown, and only when a media path exists. The leading
                    // newline puts it on its own line of the result text.
                    if (!string.IsNullOrEmpty(match.MediaPath))
                    {
                        mediaInfo = "\n" + Loc.F("Msg.RepliesManagerWindow.AttachedFile", Path.GetFileName(match.MediaPath));
                    }

                    MessageBox.Show(Loc.F("Msg.RepliesManagerWindow.TestMatchFound",
                        match.Keyword, match.ReplyType, match.TextContent, mediaInfo),
                        Loc.T("Msg.WhatsApp.TestResult"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(Loc.T("Msg.WhatsApp.NoMatchingReply"), Loc.T("Msg.WhatsApp.TestResult"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            private void BtnSearch_Click(object sender, RoutedEventArgs e)
            {
                string searchTerm = TxtSearch.Text.Trim();

                // A blank or whitespace-only search restores the full list and the total count.
                if (string.IsNullOrEmpty(searchTerm))
                {
                    RepliesDataGrid.ItemsSource = allReplies;
                    StatusText.Text = Loc.F("Ui.RepliesManagerWindow.RepliesCount", allReplies.Count);
                    return;
                }

                // string.Contains is an ordinal, case-sensitive substring test. TextContent and
                // Notes are null-checked, but Keyword is not.
                var filtered = allReplies.Where(r =>
                    r.Keyword.Contains(searchTerm) ||
                    (r.TextContent != null && r.TextContent.Contains(searchTerm)) ||
                    (r.Notes != null && r.Notes.Contains(searchTerm))
                ).ToList();

                RepliesDataGrid.ItemsSource = filtered;
                // Shows the filtered count alongside the total count of loaded replies.
                StatusText.Text = Loc.F("Ui.RepliesManagerWindow.SearchResults", filtered.Count, allReplies.Count);
            }

            private void BtnClose_Click(object sender, RoutedEventArgs e)
            {
                // When the window was opened with ShowDialog, that call returns true to its
                // caller.
                this.DialogResult = true;
                this.Close();
        }
    }
}
