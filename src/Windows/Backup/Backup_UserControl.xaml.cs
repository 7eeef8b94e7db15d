/*
 * Lets the logged-in operator back up the database to a chosen file, or stage a restore from one.
 * Both actions sit behind a re-entry of that operator's password. Each button handler first calls
 * Authorize, which checks the backup permission, then the logged-in account, then the typed
 * password, and writes a dated audit line for the password outcome. Only after that does a file
 * dialog open and the copy work go to DbSafeCopy. A staged restore ends by shutting the
 * application down, and errors from either path are shown in a message box instead of propagating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.IO;
using QuateFen.Helper;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace QuateFen.Windows.Backup
{
    /// <summary>
    /// Backup / Restore window.
    ///
    /// Both operations require the current operator's password before touching the database.
    /// Every password check (success or failure) is audited.
    /// </summary>
    public partial class Backup_UserControl : Window
    {
        private readonly string _dbFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QuateFen.db");

        #region Constructor
        public Backup_UserControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Authorization (re-verify current operator's password)
        /// <summary>
        /// Appends one audit line per backup gate decision.
        /// </summary>
        private static void Audit(string outcome, string username, string operation)
        {
            // Failures to create the folder or write the file are swallowed by the catch below, so
            // an unwritable Logs folder never stops Authorize from returning.
            try
            {
                string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);
                // The file name carries the local day as yyyyMMdd with invariant digits, so each
                // day gets its own log. Each line holds the timestamp, outcome, operation and
                // username, separated by tabs.
                File.AppendAllText(Path.Combine(logDir, "Backup_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"),
                    string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}{4}",
                        DateTime.Now, outcome, operation, username, Environment.NewLine));
            }
            catch (Exception) { /* auditing is best-effort; never block the admin op */ }
        }

        /// <summary>
        /// Re-verifies <paramref name="box"/> against the CURRENT operator's (My.Account) password and
        /// returns true only on a match. The check is anchored on the logged-in account — never on a
        /// typed username — and compares with <see cref="PasswordHasher.VerifyOrLegacyPlaintext"/>.
        /// </summary>
        private bool Authorize(PasswordBox box, string operationForLog)
        {
            // First gate: the backup permission.
            if (!PermissionGate.Require(PermissionGate.Fields.Perm_Backup, this))
                return false;

            // Audit lines are only written past this point, so a permission refusal or a missing
            // login leaves no entry in the log.
            var account = My.Account;
            if (account == null)
            {
                MessageBox.Show(Loc.T("Msg.Backup.NoUserLoggedIn"), Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            string typed = box?.Password;
            // A null box yields a null password, and an empty entry is refused without calling the
            // hasher. Otherwise the typed text is compared with the password stored on the
            // account.
            if (string.IsNullOrEmpty(typed) || !PasswordHasher.VerifyOrLegacyPlaintext(typed, account.Password))
            {
                MessageBox.Show(Loc.T("Msg.Backup.WrongPassword"), Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                Audit("DENIED  wrong password", account.Username, operationForLog);
                return false;
            }

            Audit("AUTHORIZED", account.Username, operationForLog);
            box?.Clear(); // don't leave the secret sitting in the control
            return true;
        }
        #endregion

        #region Save
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export reads txt_Pass2 while restore reads txt_Pass, so each button is gated by
                // its own password box.
                if (!Authorize(txt_Pass2, "export")) return;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "SQLite Database (*.db)|*.db";

                if (saveFileDialog.ShowDialog() == true)
                {
                    // On failure DbSafeCopy supplies the reason in error, which is shown and ends
                    // the handler without the success message.
                    if (!DbSafeCopy.BackupTo(saveFileDialog.FileName, out string error))
                    {
                        MessageBox.Show(Loc.F("Msg.Backup_UserControl.BackupFailed", error), Loc.T("Common.Error"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    MessageBox.Show(Loc.T("Msg.Backup.SavedVerified"), Loc.T("Msg.Common.Success"),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.Backup_UserControl.BackupError", ex.Message), Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Restore
        private void Button_Return_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Authorize(txt_Pass, "restore")) return;

                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "SQLite Database (*.db)|*.db";

                if (openFileDialog.ShowDialog() == true)
                {
                    // Stages the chosen backup instead of overwriting the live database file,
                    // then closes the program.
                    if (!DbSafeCopy.StageRestore(openFileDialog.FileName, out string error))
                    {
                        MessageBox.Show(Loc.T("Msg.Backup_UserControl.RestoreFailed") + "\n" + error,
                            Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    MessageBox.Show(Loc.T("Msg.Backup_UserControl.RestoreStaged") + "\n" +
                        Loc.T("Msg.Backup_UserControl.RestoreStagedClose") + "\n" +
                        Loc.T("Msg.Backup_UserControl.RestoreStagedKept"),
                        Loc.T("Msg.Common.Success"),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    // The application closes as soon as the staged-restore message is dismissed; a
                    // staging failure returns earlier and leaves it running.
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from Authorize, the dialog or staging are reported here, and the
                // window stays open.
                MessageBox.Show(Loc.F("Msg.Backup_UserControl.RestoreError", ex.Message), Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
