/*
 * Runs the licence activation window. It reads several hardware identifiers through WMI and shows
 * them to the user. It then binds an entered serial to this machine in one of two ways: online,
 * through SerialHandler and the server record, or offline, against the encrypted MatrixLi.dat
 * copy, the HKCU registry values and the plain Serial text file that a successful online
 * activation writes. The online path fills in or checks the stored board, strong-fingerprint and
 * CPU values, sends the record back, creates the local licence and saves each local copy that the
 * offline path later compares against. A separate update button asks the stable channel first;
 * otherwise it downloads a hash-checked package and leaves the file swap to a generated batch
 * script that runs after this process exits. When the window is the startup gate, closing it
 * without a confirmed activation ends the process.
 */
namespace QuateFen.Windows
{
    using QuateFen.Helper;
    using QuateFen.Model;
    using Microsoft.Win32;
    using System;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Windows;
    using System.Windows.Controls;

    public partial class AddSerial : Window
    {
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that holds the encrypted end date, serial and last-check
        /// date. SetupLicenseParameters creates it, and CheckOfflineActivation reads it and writes
        /// to it again.
        /// </summary>
        private const string REGISTRY_PATH = "SOFTWARE\\xxtrixxxtrix123";
        /// <summary>
        /// Value name for the end date. Both activation paths write it as yyyy-MM-dd text,
        /// formatted with the invariant culture and then passed through Encrept.EncryptString.
        /// </summary>
        private const string REG_VALUE_DATE = "d";
        /// <summary>
        /// Value name for the serial as typed on the online path. The offline path requires its
        /// decrypted text to equal the entered serial exactly.
        /// </summary>
        private const string REG_VALUE_SERIAL = "smn";
        /// <summary>
        /// Value name for the last-check date. Only the offline path writes it, with today's UTC
        /// date. On a later run, a stored date later than today makes the offline check refuse.
        /// </summary>
        private const string REG_VALUE_LAST_CHECK = "lc";

        // Gate-mode flag, true by default. When true, closing the window without
        // confirming an activation EXITS the application. Callers that only want a
        // closable dialog set this to false before showing it.
        public bool IsStartupGate { get; set; } = true;

        /// <summary>
        /// InitializeComponent must run first, because btnSerial writes into the named text boxes
        /// that it creates.
        /// </summary>
        public AddSerial()
        {
            this.InitializeComponent();
            this.btnSerial();
        }

        // --------------------------------------------------
        // الدوال المساعدة لتوليد بصمة الجهاز
        // --------------------------------------------------
        private string GetLegacyDeviceID()
        {
            // Builds the board identifier by joining the Manufacturer and SerialNumber values of
            // every Win32_BaseBoard instance with commas, in the order WMI returns them; values
            // MakerA and SN0042 give "MakerA,SN0042". A null value adds nothing, and no comma is
            // added while the result is still empty. Any WMI failure returns the fixed error text,
            // which IsMeaningfulHardwareId rejects. The result is compared exactly with the
            // server's DeviceId, so changing its format would break existing bindings.
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer,SerialNumber FROM Win32_BaseBoard");
                ManagementObjectCollection collection = searcher.Get();
                string board = "";

                foreach (ManagementBaseObject obj in collection)
                {
                    foreach (PropertyData data in ((ManagementObject)obj).Properties)
                    {
                        if (board == "")
                        {
                            board += data.Value?.ToString();
                        }
                        else
                        {
                            board = board + "," + data.Value?.ToString();
                        }
                    }
                }
                searcher.Dispose();
                return board;
            }
            catch
            {
                return "LEGACY_BOARD_ERROR";
            }
        }

        /// <summary>
        /// Returns the strong fingerprint that both activation paths store as DeviceId_New. A
        /// mismatch is tolerated only when the other hardware identifiers match.
        /// </summary>
        private string GetStrongFingerPrint()
        {
            // يستخدم الكلاس الموحّد (أفضل عتاد + عدة بدائل) بدل بناء البصمة هنا
            return Security.FingerPrint.Value();
        }

        // A hardware ID is meaningful only if it is not missing, not a
        // placeholder/default value, and not trivially repetitive. Used to decide
        // whether a stored identifier can serve as stable hardware evidence for the
        // reinstall-migration path. Missing/placeholder/trivial values are never
        // treated as a change or as proof of possession (fail closed).
        private static bool IsMeaningfulHardwareId(string value)
        {
            // Null or blank input is rejected before any normalizing.
            if (string.IsNullOrWhiteSpace(value)) return false;
            // Length is measured after removing commas, spaces and dashes, so "AB-12,C" counts as
            // five characters ("AB12C") and fails the six-character minimum.
            string normalized = value.Replace(",", "").Replace(" ", "").Replace("-", "").Trim();
            if (normalized.Length < 6) return false;

            // Placeholder matching is a substring test on the whole lower-cased value. A board
            // string such as "Default String,XYZ9876" is therefore rejected even though its second
            // part looks real.
            string lowered = value.ToLowerInvariant();
            string[] placeholders = new string[]
            {
                "to be filled", "o.e.m", "default string", "system serial",
                "serial number", "not applicable", "notapplicable",
                "not specified", "chassis serial",
                "legacy_board_error", "legacy_error", "fallback_device_id", "invalid"
            };
            foreach (string bad in placeholders)
            {
                if (lowered.Contains(bad)) return false;
            }

            // Trivial values, unlike placeholders, must equal a whole comma-separated part after
            // trimming, lower-casing and removing spaces and dashes. "MakerA,N/A" fails because
            // its second part becomes "n/a", while "NAVAL123" passes this step.
            string[] trivial = new string[]
            {
                "none", "n/a", "na", "null", "unknown", "0", "00000000", "0123456789", "123456789", "1234567890"
            };
            foreach (string part in value.Split(','))
            {
                string pnorm = part.Trim().ToLowerInvariant().Replace(" ", "").Replace("-", "");
                // Empty parts, as in "MakerA,,SN0042", are skipped rather than treated as trivial.
                if (pnorm.Length == 0) continue;
                foreach (string t in trivial)
                {
                    if (pnorm == t) return false;
                }
            }

            // A value made of one repeated character after normalizing, such as "FFFF-FFFF"
            // becoming "FFFFFFFF", is rejected. The loop can start at index 1 because the length
            // is already known to be at least six.
            bool allSame = true;
            for (int i = 1; i < normalized.Length; i++)
            {
                if (normalized[i] != normalized[0]) { allSame = false; break; }
            }
            return !allSame;
        }

        /// <summary>
        /// Manual update handler. It first asks the stable-channel checker. Any outcome other than
        /// update-available or no-updates-registered, or a thrown exception, falls through to the
        /// serial-based download. That second stage needs the serial to resolve with an absolute
        /// HTTPS UrlUpdate and a SHA-256 value. It then backs up the database, downloads, verifies
        /// and extracts the zip, writes updater.bat and shuts the application down so the batch can
        /// replace files. Every early exit enables the button again and restores its text.
        /// </summary>
        private async void btn_Update(object sender, RoutedEventArgs e)
        {
            // An empty serial is refused before any network work, because the fallback stage looks
            // the serial up.
            if (string.IsNullOrWhiteSpace(this.TXTSerial.Text))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.EnterSerialFirst"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The authoritative update check is ALWAYS the stable channel,
            // never the serial's own UrlUpdate. Otherwise a stale/copied beta URL for
            // this (possibly stable) serial would pin the device to beta forever.
            var btn = sender as Button;
            // The button is disabled while work runs so repeated clicks cannot start overlapping
            // downloads. Sender may not be a Button, which is why every later use of btn checks
            // for null.
            if (btn != null)
            {
                btn.IsEnabled = false;
                btn.Content = "جاري الاتصال بالسيرفر...";
            }

            try
            {
                // The call is awaited with 10000 passed in, so the window stays responsive while
                // the stable channel is queried.
                var channelCheck = await QuateFen.Helper.Updates.MatrixUpdateChecker.CheckOnceAsync(10000);
                if (channelCheck.Outcome == QuateFen.Helper.Updates.MatrixUpdateChecker.UpdateOutcome.UpdateAvailable
                    && channelCheck.Info != null)
                {
                    if (btn != null) { btn.IsEnabled = true; btn.Content = "تحديث البرنامج"; }
                    // manual=true: there can be no trial/banner window (we are the license screen).
                    new QuateFen.Windows.Notifications.UpdateNoticeWindow(channelCheck.Info, manual: true)
                    {
                        Owner = this
                    }.ShowDialog();
                    return;
                }

                // No-updates-registered is reported as up to date, with a fixed version string
                // passed to the localized message, and the download stage is skipped.
                if (channelCheck.Outcome == QuateFen.Helper.Updates.MatrixUpdateChecker.UpdateOutcome.NoUpdatesRegistered)
                {
                    if (btn != null) { btn.IsEnabled = true; btn.Content = "تحديث البرنامج"; }
                    MessageBox.Show(Loc.F("Msg.Update.ChannelUpToDate", "4.8.0"),
                        Loc.T("Msg.Common.Info"), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Network / unparsable cases fall through to the legacy serial-based path below.
            }
            catch (Exception chEx)
            {
                // A thrown check is only logged; execution continues to the serial-based path
                // below.
                QuateFen.Helper.Updates.MatrixUpdateChecker.Log("manual channel check threw: " + chEx.Message);
            }

            try
            {
                // A null record or an empty UrlUpdate stops here with an error, before anything is
                // downloaded or backed up.
                var offSerial = QuateFen.Helper.SerialHandler.GetSerial(this.TXTSerial.Text, null);
                string urlUpdate = offSerial?.UrlUpdate;
                if (string.IsNullOrEmpty(urlUpdate))
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Update.NoUpdateUrl"),
                        QuateFen.Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    if (btn != null) { btn.IsEnabled = true; btn.Content = "تحديث البرنامج"; }
                    return;
                }

                Uri updateUri;
                // Only absolute https URLs are accepted; a relative string, an http URL or any
                // other scheme is refused with a message.
                if (!Uri.TryCreate(urlUpdate, UriKind.Absolute, out updateUri) || updateUri.Scheme != Uri.UriSchemeHttps)
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Update.InsecureUpdateUrl"),
                        QuateFen.Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    if (btn != null) { btn.IsEnabled = true; btn.Content = "تحديث البرنامج"; }
                    return;
                }

                // The database backup is taken before the download, so it exists even if a later
                // step fails.
                BackUps.BackupDB("QuateFen.db");
                string appDir = System.AppDomain.CurrentDomain.BaseDirectory;
                // The zip and the extraction folder sit in the application directory, next to the
                // running EXE, where the batch script also looks for them.
                string zipPath = Path.Combine(appDir, "QuateFen.zip");
                string tempFolder = Path.Combine(appDir, "temp_update");

                using (var client = new WebClient())
                {
                    // Each progress event rewrites the button text with the current percentage,
                    // for example 42%.
                    client.DownloadProgressChanged += (s, ev) =>
                    {
                        if (btn != null) btn.Content = $"تم تحميل {ev.ProgressPercentage}%";
                    };

                    await client.DownloadFileTaskAsync(new Uri(urlUpdate), zipPath);

                    // Verify the download against the server's integrity hash
                    // before extracting/replacing any files. A missing hash or a mismatch
                    // means the package cannot be confirmed, so we discard it and never apply it.
                    string expectedHash = offSerial.UpdateSha256?.Trim();
                    string calc = null;
                    // The hash is the file's SHA-256 as uppercase hex without dashes, compared
                    // case-insensitively with the trimmed UpdateSha256. An empty or missing
                    // expected value leaves calc null, so the zip is deleted and rejected just as
                    // for a mismatch.
                    if (!string.IsNullOrEmpty(expectedHash))
                    {
                        using (var sha = System.Security.Cryptography.SHA256.Create())
                        using (var fs = File.OpenRead(zipPath))
                        {
                            calc = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "");
                        }
                    }
                    if (string.IsNullOrEmpty(expectedHash) ||
                        !string.Equals(calc, expectedHash, StringComparison.OrdinalIgnoreCase))
                    {
                        try { File.Delete(zipPath); } catch { }
                        // Throwing here leaves the using block and lands in the outer catch, which
                        // shows the message and re-enables the button.
                        throw new Exception(Loc.T("Ui.AddSerial.UpdateHashMismatch"));
                    }

                    if (btn != null) btn.Content = "جاري استخراج الملفات...";

                    // A leftover folder from an earlier attempt is removed first, because
                    // ZipFile.ExtractToDirectory throws when a file it would write already exists.
                    if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, tempFolder);

                    // Resolve the update package's main EXE. The running process may be named
                    // TORVIREL.SYSTEM.exe (a release-validation copy) while the package ships
                    // QuateFen.exe, so we must not assume the names match.
                    var currentProc = System.Diagnostics.Process.GetCurrentProcess();
                    string currentName = Path.GetFileName(currentProc.MainModule.FileName);
                    string pkgExe = null;
                    // Candidates are tried in order: the running EXE's own file name, then two
                    // fixed names. The first one found at the top level of the extracted folder
                    // becomes the EXE that the batch swaps and relaunches.
                    foreach (var cand in new[] { currentName, "TORVIREL.SYSTEM.exe", "QuateFen.exe" })
                    {
                        if (File.Exists(Path.Combine(tempFolder, cand))) { pkgExe = cand; break; }
                    }
                    if (pkgExe == null)
                    {
                        // Nothing in the package could safely replace/relaunch the app. Clean up and stop before the batch runs.
                        try { Directory.Delete(tempFolder, true); } catch { }
                        try { File.Delete(zipPath); } catch { }
                        throw new Exception(Loc.T("Ui.AddSerial.UpdateMissingExe"));
                    }

                    // The batch waits for this process to EXIT (with a retry budget),
                    // then replaces the files, then relaunches the app, or reports why not.
                    string batchFile = Path.Combine(appDir, "updater.bat");
                    // The script hard-codes the staging folder and zip names relative to its own
                    // folder, so they must stay equal to tempFolder and zipPath above.
                    string batchScript = BuildUpdaterBatch(pkgExe, currentProc.Id);
                    // Written as UTF-8 without a byte-order mark; with a mark, cmd would read the
                    // marker bytes as part of the first command.
                    File.WriteAllText(batchFile, batchScript, new System.Text.UTF8Encoding(false));

                    // UseShellExecute runs the .bat through its file association. From then on the
                    // batch polls for this process id.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = batchFile,
                        WorkingDirectory = appDir,
                        UseShellExecute = true
                    });

                    // Ending this process is what lets the batch's wait loop, keyed on the id
                    // passed above, move on to replacing files.
                    Application.Current.Shutdown();
                }
            }
            catch (Exception exUpd)
            {
                // Any failure in the download stage, including the hash and missing-EXE
                // rejections, is shown with its message, and the button returns to its normal
                // state.
                MessageBox.Show(QuateFen.Helper.Loc.F("Msg.AddSerial.Error", exUpd.Message));
                if (btn != null)
                {
                    btn.IsEnabled = true;
                    btn.Content = "تحديث البرنامج";
                }
            }
        }

        // Builds the external updater batch script. Pure (no side effects) so the
        // "never hardcode TORVIREL.SYSTEM.exe" rule can be verified without running it.
        internal static string BuildUpdaterBatch(string pkgExe, int pid)
        {
            // Format arguments: {0} is the EXE name, and {1} and {2} both carry the process id,
            // one for the tasklist filter and one for the find that tests whether a row came back.
            // Any literal brace added to the script must be doubled. The script polls up to 60
            // times, about a second apart, for the process to exit. It then deletes user data from
            // the staging folder so robocopy cannot overwrite it, probes the live EXE for append
            // access, stages and size-checks EXE.new, swaps by two renames and robocopies the
            // rest; exit codes of 8 or more mean failed copies.
            return string.Format(
                "@echo off\r\n" +
                "setlocal EnableExtensions\r\n" +
                "\r\n" +
                "set \"APPDIR=%~dp0\"\r\n" +
                "set \"STAGE=%APPDIR%temp_update\"\r\n" +
                "set \"ZIP=%APPDIR%QuateFen.zip\"\r\n" +
                "set \"EXE={0}\"\r\n" +
                "\r\n" +
                "set /a TRIES=0\r\n" +
                ":waitloop\r\n" +
                "tasklist /nh /fi \"PID eq {1}\" 2>nul | find \"{2}\" >nul\r\n" +
                "if errorlevel 1 goto exited\r\n" +
                "set /a TRIES+=1\r\n" +
                "if %TRIES% GEQ 60 goto stillrunning\r\n" +
                "ping -n 2 127.0.0.1 >nul\r\n" +
                "goto waitloop\r\n" +
                "\r\n" +
                ":exited\r\n" +
                "if exist \"%APPDIR%QuateFen.db\" del /f /q \"%STAGE%\\QuateFen.db\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\QuateFen.db-wal\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\QuateFen.db-shm\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\QuateFen.db-journal\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\MatrixLi.dat\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\Serial\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\MyProf.txt\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\cloud.cfg\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\WhatsAppBot.db\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\whatsapp_orders.db\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\whatsapp_mode.cfg\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\whatsapp_ai_settings.cfg\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\updater.bat\" >nul 2>&1\r\n" +
                "del /f /q \"%STAGE%\\QuateFen.zip\" >nul 2>&1\r\n" +
                "rd /s /q \"%STAGE%\\Backups\" >nul 2>&1\r\n" +
                "rd /s /q \"%STAGE%\\ProductsImages\" >nul 2>&1\r\n" +
                "rd /s /q \"%STAGE%\\Logs\" >nul 2>&1\r\n" +
                "rd /s /q \"%STAGE%\\temp_update\" >nul 2>&1\r\n" +
                "\r\n" +
                "if not exist \"%STAGE%\\%EXE%\" goto nopackage\r\n" +
                "\r\n" +
                "2>nul (>>\"%APPDIR%%EXE%\" call ) || goto locked\r\n" +
                "\r\n" +
                "REM --- Phase 108: never overwrite the live EXE in place. \"copy /y\" onto a running\r\n" +
                "REM     program's file truncates it first, so a mid-copy failure (disk full, power loss)\r\n" +
                "REM     leaves a half-written, unbootable EXE even though the batch reports success paths\r\n" +
                "REM     elsewhere as \"nothing changed\". Stage the new EXE under a side name, verify it,\r\n" +
                "REM     then swap via near-atomic same-volume renames — the live EXE is only ever touched\r\n" +
                "REM     by a rename, never a truncating write.\r\n" +
                "del /f /q \"%APPDIR%%EXE%.new\" >nul 2>&1\r\n" +
                "copy /y \"%STAGE%\\%EXE%\" \"%APPDIR%%EXE%.new\" >nul\r\n" +
                "if errorlevel 1 goto copyfailed\r\n" +
                "if not exist \"%APPDIR%%EXE%.new\" goto copyfailed\r\n" +
                "\r\n" +
                "for %%A in (\"%STAGE%\\%EXE%\") do set \"NEWSIZE=%%~zA\"\r\n" +
                "for %%A in (\"%APPDIR%%EXE%.new\") do set \"STAGEDSIZE=%%~zA\"\r\n" +
                "if not \"%NEWSIZE%\"==\"%STAGEDSIZE%\" goto copyfailed\r\n" +
                "\r\n" +
                "del /f /q \"%APPDIR%%EXE%.old\" >nul 2>&1\r\n" +
                "ren \"%APPDIR%%EXE%\" \"%EXE%.old\"\r\n" +
                "if errorlevel 1 goto renamefailed\r\n" +
                "\r\n" +
                "ren \"%APPDIR%%EXE%.new\" \"%EXE%\"\r\n" +
                "if errorlevel 1 goto restorefailed\r\n" +
                "\r\n" +
                "del /f /q \"%APPDIR%%EXE%.old\" >nul 2>&1\r\n" +
                "\r\n" +
                "REM [Phase 109] \"xcopy\" كانت بتوقف تمامًا لو ملف واحد اتقفل (أنتي فيروس بيفحصه مثلًا)،\r\n" +
                "REM فيسيب البرنامج الجديد شغال مع ملفات دعم قديمة مش متوافقة معاه. \"robocopy\" (موجودة في\r\n" +
                "REM كل نسخ ويندوز) بتحاول تاني على الملف المقفول قبل ما تستسلم، وبتكمل الباقي حتى لو ملف\r\n" +
                "REM واحد فشل نهائيًا — بدل ما توقف العملية كلها لأجل ملف واحد.\r\n" +
                "robocopy \"%STAGE%\" \"%APPDIR%.\" /E /R:5 /W:2 /NFL /NDL /NJH /NJS /NP >nul\r\n" +
                "if errorlevel 8 goto partial\r\n" +
                "\r\n" +
                "rd /s /q \"%STAGE%\" >nul 2>&1\r\n" +
                "del /f /q \"%ZIP%\" >nul 2>&1\r\n" +
                "goto restart\r\n" +
                "\r\n" +
                ":locked\r\n" +
                "echo.\r\n" +
                "echo   UPDATE FAILED - no program file was changed. Your data is safe.\r\n" +
                "echo   Please contact support.\r\n" +
                "ping -n 16 127.0.0.1 >nul\r\n" +
                "goto restart\r\n" +
                "\r\n" +
                ":copyfailed\r\n" +
                "del /f /q \"%APPDIR%%EXE%.new\" >nul 2>&1\r\n" +
                "echo.\r\n" +
                "echo   UPDATE FAILED - could not stage the new file (check disk space). Your program was not changed.\r\n" +
                "echo   Please contact support.\r\n" +
                "ping -n 16 127.0.0.1 >nul\r\n" +
                "goto restart\r\n" +
                "\r\n" +
                ":renamefailed\r\n" +
                "del /f /q \"%APPDIR%%EXE%.new\" >nul 2>&1\r\n" +
                "echo.\r\n" +
                "echo   UPDATE FAILED - could not prepare the swap. Your program was not changed.\r\n" +
                "echo   Please contact support.\r\n" +
                "ping -n 16 127.0.0.1 >nul\r\n" +
                "goto restart\r\n" +
                "\r\n" +
                ":restorefailed\r\n" +
                "REM [Phase 109] كان في المحاولة دي بيحاول يشغّل \"%EXE%\" من غير ما يتأكد إن الـren قبله\r\n" +
                "REM نجح فعلاً — لو فشل تاني، السكربت كان بيدّعي \"مفيش حاجة ضاعت\" ويعلّق وهو بيحاول يفتح\r\n" +
                "REM ملف مش موجود أصلًا. دلوقتي: محاولة تانية بعد استنى شوية (قفل مؤقت غالبًا)، وبعدين لو\r\n" +
                "REM لسه فاشل، رسالة صادقة وواضحة من غير أي محاولة تشغيل.\r\n" +
                "ping -n 4 127.0.0.1 >nul\r\n" +
                "ren \"%APPDIR%%EXE%.old\" \"%EXE%\"\r\n" +
                "if errorlevel 1 goto restorefailed2\r\n" +
                "echo.\r\n" +
                "echo   UPDATE FAILED - restored your previous program version. Nothing was lost.\r\n" +
                "echo   Please contact support.\r\n" +
                "ping -n 16 127.0.0.1 >nul\r\n" +
                "goto restart\r\n" +
                "\r\n" +
                ":restorefailed2\r\n" +
                "echo.\r\n" +
                "echo   UPDATE FAILED - your previous program is safe but could not be restored\r\n" +
                "echo   automatically. It is saved as \"%EXE%.old\" in this folder - do NOT delete\r\n" +
                "echo   anything. Please contact support for help restoring it manually.\r\n" +
                "ping -n 30 127.0.0.1 >nul\r\n" +
                "goto done\r\n" +
                "\r\n" +
                ":nopackage\r\n" +
                "echo.\r\n" +
                "echo   UPDATE FAILED - the update package is incomplete. Nothing was changed.\r\n" +
                "echo   Please contact support.\r\n" +
                "ping -n 16 127.0.0.1 >nul\r\n" +
                "goto restart\r\n" +
                "\r\n" +
                ":partial\r\n" +
                "echo.\r\n" +
                "echo   UPDATE INCOMPLETE - contact support before resuming sales.\r\n" +
                "ping -n 16 127.0.0.1 >nul\r\n" +
                "goto restart\r\n" +
                "\r\n" +
                ":stillrunning\r\n" +
                "echo.\r\n" +
                "echo   UPDATE CANCELLED - the program is still running. Nothing was changed.\r\n" +
                "echo   Please contact support.\r\n" +
                "ping -n 16 127.0.0.1 >nul\r\n" +
                "goto done\r\n" +
                "\r\n" +
                ":restart\r\n" +
                "start \"\" \"%APPDIR%%EXE%\"\r\n" +
                ":done\r\n" +
                "del \"%~f0\"\r\n", pkgExe, pid, pid);
        }
        /// <summary>
        /// Expects a bare drive letter such as "C", which becomes the WMI path
        /// win32_logicaldisk.deviceid="C:". A missing drive, a null serial or any WMI failure
        /// returns "UNKNOWN", and the offline path compares that text like any other value.
        /// </summary>
        private string getVolumeSeriall(string drive)
        {
            try
            {
                ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
                disk.Get();
                var result = disk["VolumeSerialNumber"].ToString();
                disk.Dispose();
                return result;
            }
            catch
            {
                return "UNKNOWN";
            }
        }

        private string getCPUIDD()
        {
            // Only the processorID of the first Win32_Processor instance is used; the loop breaks
            // after it. No instances leaves an empty string, and a null property or any WMI
            // failure gives "UNKNOWN".
            string cpuInfo = "";
            try
            {
                var cpuClass = new ManagementClass("win32_processor");
                foreach (var obj in cpuClass.GetInstances())
                {
                    if (cpuInfo == "")
                    {
                        cpuInfo = obj.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
            }
            catch
            {
                cpuInfo = "UNKNOWN";
            }
            return cpuInfo;
        }

        private string getUniqueIDC(string drive)
        {
            try
            {
                // An empty drive means the first ready drive, whose root such as "C:\" is then
                // trimmed to "C". The callers here pass "C", which is used unchanged.
                if (drive == string.Empty)
                {
                    // Pick the first drive that's ready to work with
                    foreach (DriveInfo compDrive in DriveInfo.GetDrives())
                    {
                        if (compDrive.IsReady)
                        {
                            drive = compDrive.RootDirectory.ToString();
                            break;
                        }
                    }
                }

                if (drive.EndsWith(@":\"))
                {
                    // C:\ -> C
                    drive = drive.Substring(0, drive.Length - 2);
                }
                string volumeSerial = this.getVolumeSeriall(drive);
                string cpuID = this.getCPUIDD();

                // A CPU id longer than 13 characters is cut into pieces. For "ABCDEFGHIJKLMNOP"
                // with volume serial "1234ABCD" the result is "NOP" + "BCDE" + "1234ABCD" +
                // "EFGH". A shorter id, such as "UNKNOWN", is simply appended to the volume
                // serial. The result is stored as Serial1, which nothing in this window compares.
                if (cpuID.Length > 13)
                {
                    return cpuID.Substring(13) + cpuID.Substring(1, 4) + volumeSerial + cpuID.Substring(4, 4);
                }
                else
                {
                    return volumeSerial + cpuID;
                }
            }
            catch
            {
                return "LEGACY_ERROR";
            }
        }

        private void btnSerial()
        {
            try
            {
                // Shows the combined identifier, the CPU id and the C: volume serial. A failure
                // stops at the failing step and leaves the later boxes unchanged.
                string s1 = this.getUniqueIDC("C");
                this.serialProcess.Text = s1;

                string s2 = this.getCPUIDD();
                this.Serial2.Text = s2;

                string s3 = this.getVolumeSeriall("C");
                this.Serial3.Text = s3;
            }
            catch { }
        }

      
        /// <summary>
        /// Online activation. The serial must be found on the server, unexpired and not banned. The
        /// stored board id and strong fingerprint are then checked against this machine, empty
        /// stored ids are filled in, and the record is sent back with UpdateSerial. Only after a
        /// non-null reply are the local licence, registry values, Serial text file and both
        /// MatrixLi.dat copies written. Success sets DialogResult to true, which WPF allows only on
        /// a window opened with ShowDialog; that value is what keeps OnClosed from exiting the
        /// process.
        /// </summary>
        private async void OkBtnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string serialInput = TXTSerial.Text.Trim();

                // Checks only that some network interface is up; whether the server is reachable
                // is decided by the GetSerial result below.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.CheckInternet"), QuateFen.Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Serial serialFromFile = SerialHandler.GetSerial(serialInput, null);

                if (serialFromFile == null)
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.SerialNotFoundOrOffline"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Dates are compared by day against UTC today, so a serial whose EndDate is today
                // is still accepted.
                if (serialFromFile.EndDate.Date < DateTime.UtcNow.Date)
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.SerialExpired"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Both ban spellings show a crash-style message and end the process with exit code
                // -1, before any hardware is read or anything is saved.
                if (serialFromFile.Type == "حظر (Banned)")
                {
                    MessageBox.Show("Application Error - 0xc0000005\nThe instruction at 0x00007FF7 referenced memory at 0xFFFFFFFF.", "Critical Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(-1);
                    return;
                }

                if (serialFromFile.Type == "حظر")
                {
                    MessageBox.Show("Application Error - 0xc0000005\nThe instruction at 0x00007FF7 referenced memory at 0xFFFFFFFF.", "Critical Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(-1);
                    return;
                }

                // All five identifiers are read once here. The same values feed the comparisons,
                // the stored Serial1 to Serial3 and the log entries.
                string currentLegacyID = GetLegacyDeviceID();
                string currentStrongID = GetStrongFingerPrint();
                string currentS1 = getUniqueIDC("C");
                string currentS2 = getCPUIDD();
                string currentS3 = getVolumeSeriall("C");

                // =============================================================
                // HARDWARE-EVIDENCE-FIRST REBIND FOR ONLINE ACTIVATION
                // =============================================================
                // A stored strong fingerprint is NOT proof of identity on its own.
                // We therefore only accept a fingerprint change when BOTH the device
                // fingerprint (Legacy/Board) AND the CPU ID already stored on the
                // server for this serial match the current machine (proof of same
                // hardware / legitimate reinstall). If hardware does not match, or
                // the server evidence is missing/placeholder/trivial, we fail closed.
                //
                // Check the Legacy/Board fingerprint FIRST and only compare the strong
                // fingerprint when Legacy matches, so a strong-fingerprint mismatch on
                // clearly different hardware is rejected (and logged as a security
                // breach) rather than silently passed.
                if (!string.IsNullOrEmpty(serialFromFile.DeviceId) &&
                    serialFromFile.DeviceId != currentLegacyID)
                {
                    LogHandler.AddLog("Security Breach", serialInput, currentStrongID, "Legacy Mismatch",
                        "Srv:" + serialFromFile.DeviceId + " != Loc:" + currentLegacyID, "", "", "");

                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.BoundToOtherDeviceLegacy"), QuateFen.Helper.Loc.T("Msg.License.SecurityError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Set only when the stored strong fingerprint differed and the board plus CPU
                // evidence allowed replacing it. It then forces the hardware fields to be
                // refreshed, as on a first activation.
                bool legitimateFingerprintMigration = false;

                if (!string.IsNullOrEmpty(serialFromFile.DeviceId_New) &&
                    serialFromFile.DeviceId_New != currentStrongID)
                {
                    // A non-empty stored DeviceId already equals the current board id at this
                    // point. This test therefore mainly adds that both are meaningful; an empty
                    // stored DeviceId makes it false.
                    bool hasLegacyEvidence =
                        IsMeaningfulHardwareId(serialFromFile.DeviceId) &&
                        IsMeaningfulHardwareId(currentLegacyID) &&
                        serialFromFile.DeviceId == currentLegacyID;

                    // The CPU evidence is the server's Serial2, which the first activation filled
                    // from getCPUIDD. A stored "UNKNOWN" or "0" fails IsMeaningfulHardwareId and
                    // blocks the rebind.
                    bool hasCpuEvidence =
                        IsMeaningfulHardwareId(serialFromFile.Serial2) &&
                        serialFromFile.Serial2 == currentS2;

                    if (hasLegacyEvidence && hasCpuEvidence)
                    {
                        LogHandler.AddLog("Fingerprint Rebind", serialInput, currentStrongID,
                            "Same device after reinstall",
                            "Old:" + serialFromFile.DeviceId_New + " -> New:" + currentStrongID + "|Board+CPU verified",
                            "", "", "");

                        serialFromFile.DeviceId_New = currentStrongID;
                        legitimateFingerprintMigration = true;
                    }
                    else
                    {
                        LogHandler.AddLog("Security Breach", serialInput, currentStrongID, "Fingerprint Mismatch",
                            "Srv:" + serialFromFile.DeviceId_New + " != Loc:" + currentStrongID, "", "", "");

                        MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.SerialBoundToOtherDevice"), QuateFen.Helper.Loc.T("Msg.License.SecurityError"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                bool isFirstTime = false;
                // Either stored id being empty counts as a first activation, and only the empty
                // one is filled from this machine.
                if (string.IsNullOrEmpty(serialFromFile.DeviceId))
                {
                    serialFromFile.DeviceId = currentLegacyID;
                    isFirstTime = true;
                }
                if (string.IsNullOrEmpty(serialFromFile.DeviceId_New))
                {
                    serialFromFile.DeviceId_New = currentStrongID;
                    isFirstTime = true;
                }

                // Serial1 to Serial3 and Check are overwritten only on a first activation or an
                // approved rebind, so an ordinary login leaves the hardware record as it was.
                if (isFirstTime || legitimateFingerprintMigration)
                {
                    serialFromFile.Serial1 = currentS1;
                    serialFromFile.Serial2 = currentS2;
                    serialFromFile.Serial3 = currentS3;
                    serialFromFile.Check = "تم التحقق";
                }

                // Every pass that reaches here records the running assembly version and the
                // current UTC time on the record.
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                string ver = assembly.GetName().Version.ToString();
                serialFromFile.versionString = ver;
                serialFromFile.UsedDate = DateTime.UtcNow;

                string dbPath = "QuateFen.db";
                if (File.Exists(dbPath))
                {
                    FileInfo info = new FileInfo(dbPath);
                    // 819200 bytes is 800 × 1024. Above that size the DaftarToDays row count is
                    // sent, or -1 when the query fails. A smaller or missing database leaves
                    // CountDb_Dafter as the server returned it.
                    if (info.Length > 819200) // أكثر من 800 ك.ب
                    {
                        int dCount = 0;
                        try
                        {
                            using (var context = new MatrixEntities())
                            {
                                dCount = context.DaftarToDays.Count();
                            }
                        }
                        catch { dCount = -1; }
                        serialFromFile.CountDb_Dafter = dCount.ToString();
                    }
                }

                // Online login detects excessive activations on the server. Reset the
                // local offline-use counter only for this explicitly verified login path.
                Serial serialToSave = QuateFen.Helper.SerialHandler.UpdateSerial(Serial.path, serialFromFile);
                // These counter changes come after UpdateSerial returns, so they reach the two
                // MatrixLi.dat copies saved below. A stored maximum of 0 becomes 50, because the
                // offline check refuses whenever the count is at least the maximum.
                serialFromFile.OfflineActivationCount = 0;
                if (serialFromFile.MaxOfflineActivations == 0) serialFromFile.MaxOfflineActivations = 50;

                // A null reply means the server record was not updated. No licence file, registry
                // value or Serial file has been written yet at this point.
                if (serialToSave == null)
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.ServerUpdateFailed"), QuateFen.Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Creates the local licence and writes the encrypted end date and serial to the
                // registry, before the transaction-limit check below.
                MatrixVersion activatedVersion = SetupLicenseParameters(serialFromFile, serialInput);

                // A Lite licence whose status message contains the Arabic word for "exceeded" is
                // refused: the licence files just created are deleted and the serial box is
                // cleared.
                if (LicenseManager.ActiveVersion == MatrixVersion.Lite &&
                    LicenseManager.StatusMessage.Contains("تجاوزت"))
                {
                    LicenseManager.DeleteLicenseFiles();

                    MessageBox.Show($"لقد قمت بتجاوز الحد المسموح به لهذا الكود (عدد الحركات أكثر من {LicenseManager.CurrentMaxTransactions}). حدك بـ {serialFromFile.Max_Transactions}\nتم رفض التفعيل وحذف الملفات.", QuateFen.Helper.Loc.T("Msg.License.ActivationRejected"), MessageBoxButton.OK, MessageBoxImage.Error);
                    TXTSerial.Text = "";
                    return;
                }

                // تسجيل العملية في الـ LOG فقط بعد النجاح في الخطوات السابقة
                try
                {
                    // Records whether this was a first activation, plus all three hardware
                    // identifiers. A logging failure does not undo the activation.
                    LogHandler.AddLog(isFirstTime ? "First Activation" : "Online Login",
                        serialInput, currentStrongID, activatedVersion.ToString(),
                        "S1:" + currentS1 + "|S2:" + currentS2 + "|S3:" + currentS3, "", "", "");
                }
                catch { }

                try
                {
                    // The read-only flag is cleared first because File.WriteAllText fails on a
                    // read-only file. This plain file is what the offline path compares with the
                    // entered serial.
                    if (File.Exists("Serial")) new FileInfo("Serial").IsReadOnly = false;
                    File.WriteAllText("Serial", serialInput);
                }
                catch { }

                // MatrixLi.dat is saved both in the user's application-data folder and
                // in the app folder.
                string safePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuateFenData", "MatrixLi.dat");
                string legacyPath = "MatrixLi.dat";

                // Each copy is saved on its own, so a failure at one location does not prevent the
                // other. The offline path reads the application-data copy first.
                try { SecureFileHandler.SaveSerialToFile(serialFromFile, safePath); } catch { }
                try { SecureFileHandler.SaveSerialToFile(serialFromFile, legacyPath); } catch { }

                // The online activation succeeded: the licence policy's strikes are cleared.
                LicensePolicyGuard.MarkOnlineVerified();
                MessageBox.Show(Loc.F("Ui.AddSerial.ActivatedVersion", activatedVersion), QuateFen.Helper.Loc.T("Msg.Common.Success"), MessageBoxButton.OK, MessageBoxImage.Information);
                // The language is set to ar-EG after activation: in the stored setting, and also
                // in the running UI when an App instance exists.
                My.MyLanguage = "ar-EG";
                if (App.Instance != null)
                {
                    App.Instance.SwitchLanguage("ar-EG");
                }
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // Any unexpected exception, including one from setting DialogResult, ends here
                // with a message and leaves the window open.
                MessageBox.Show(Loc.F("Msg.AddSerial.UnexpectedError", ex.Message));
            }
        }

        /// <summary>
        /// يحدد نوع الترخيص من حقل Type_License في السيرفر
        /// والمدة من Cycle_Days، والحركات من Max_Transactions
        /// </summary>
        private MatrixVersion SetupLicenseParameters(Serial serial, string serialInput)
        {
            // The checks run in order Pro, Standard, Trial against the trimmed, lower-cased
            // Type_License, so "Pro Trial" maps to Pro. The English words match anywhere in the
            // text, while the Arabic names must match exactly. Null, empty or unrecognised text
            // gives Lite.
            MatrixVersion ver = MatrixVersion.Lite;

            string typeLic = (serial.Type_License ?? "").Trim().ToLower();

            if (typeLic.Contains("pro") || typeLic == "كاملة")
            {
                ver = MatrixVersion.Pro;
            }
            else if (typeLic.Contains("standard") || typeLic == "متوسطة")
            {
                ver = MatrixVersion.Standard;
            }
            else if (typeLic.Contains("trial") || typeLic == "تجريبية")
            {
                ver = MatrixVersion.Trial;
            }
            else
            {
                // الافتراضي
                ver = MatrixVersion.Lite;
            }

            // Non-positive server values fall back to 30 days and 50 transactions; for example
            // Cycle_Days 0 with Max_Transactions 200 gives 30 and 200.
            int cycle = serial.Cycle_Days > 0 ? serial.Cycle_Days : 30;
            int maxTxn = serial.Max_Transactions > 0 ? serial.Max_Transactions : 50;

            LicenseManager.CreateLicense(ver, cycle, maxTxn);
            AppPermissions.CurrentVersion = ver;
            AppPermissions.LicenseName = ver.ToString();

            // حفظ تاريخ الانتهاء والسيريال في الريستري
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH))
                {
                    // The registry end date is UTC today plus the cycle, for example 30 days ahead
                    // for a cycle of 30, not the serial's EndDate. The offline path later
                    // overwrites it with its own limit.
                    DateTime endDate = DateTime.UtcNow.Date.AddDays(cycle);
                    key.SetValue(REG_VALUE_DATE, Encrept.EncryptString(endDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)));
                    key.SetValue(REG_VALUE_SERIAL, Encrept.EncryptString(serialInput));
                }
            }
            catch (Exception) { }

            return ver;
        }

        private void LogMismatchDetails(Serial serialFromFile, string currentLegacyID, string currentStrongID,
            string currentS1, string currentS2, string currentS3,
            bool legacyMatch, bool strongMatch, bool s1Match, bool s2Match, bool s3Match)
        {
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            }
            catch (Exception logEx)
            {
                MessageBox.Show(Loc.F("Msg.AddSerial.WriteErrorReportFailed", logEx.Message));
            }
        }

        private string ComputeFileHash(string filePath)
        {
            // Returns the file's SHA-256 as Base64, which differs from the hex form that the
            // update check compares.
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                return Convert.ToBase64String(sha256.ComputeHash(stream));
            }
        }

       

        /// <summary>
        /// Offline verification against data left by an earlier online activation. The checks run
        /// in a fixed order, and each refuses with a message: serial in MatrixLi.dat, offline-use
        /// limit, registry serial, Serial text file, CPU, volume and board ids, expiry, then clock
        /// rollback. On success it rewrites the registry dates, raises the offline-use count and
        /// hides the window without setting DialogResult.
        /// </summary>
        private void CheckOfflineActivation()
        {
            try
            {
                string enteredSerial = TXTSerial.Text.Trim();
                if (string.IsNullOrWhiteSpace(enteredSerial))
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.TypeSerialFirst"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // تحميل الملف المشفر MatrixLi.dat من المسار الصحيح
                string safeLicPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuateFenData", "MatrixLi.dat");
                string legacyLicPath = "MatrixLi.dat";

                Serial serialFromFile = null;
                string activeLicPath = null;

                // نبحث في المسار الجديد الآمن أولاً، ثم المسار القديم
                if (File.Exists(safeLicPath))
                {
                    serialFromFile = SecureFileHandler.LoadSerialFromFile<Serial>(safeLicPath);
                    activeLicPath = safeLicPath;
                }

                // The application-data copy wins when it loads. The local copy is tried only when
                // that file is missing or loads as null, and activeLicPath remembers which file to
                // write back to.
                if (serialFromFile == null && File.Exists(legacyLicPath))
                {
                    serialFromFile = SecureFileHandler.LoadSerialFromFile<Serial>(legacyLicPath);
                    activeLicPath = legacyLicPath;
                }

                if (serialFromFile == null)
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.NoValidLicenseFile"), QuateFen.Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // ============================================================
                // التحقق من مطابقة السيريال المخزّن أولاً، قبل أي استعلام عن الريستري
                // ============================================================
                if (serialFromFile.Code_2026 != enteredSerial)
                {
                    LogSecurityEvent(enteredSerial, "Serial mismatch", "Stored: " + serialFromFile.Code_2026);
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.SerialMismatch"), QuateFen.Helper.Loc.T("Msg.License.SecurityError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The count rises by one per successful offline verification, and online
                // activation resets it to 0. With the default maximum of 50, the 51st offline
                // attempt is refused; a maximum of 0 refuses every attempt.
                if (serialFromFile.OfflineActivationCount >= serialFromFile.MaxOfflineActivations)
                {
                    MessageBox.Show(Loc.F("Msg.AddSerial.OfflineActivationsExceeded", serialFromFile.MaxOfflineActivations), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                bool isRegistryMatched = false;
                string decryptedRegSerial = "";
                // Any registry or decryption exception leaves isRegistryMatched false, so a
                // missing or unreadable value is refused below rather than skipped.
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH))
                    {
                        if (key != null)
                        {
                            object regSerialObj = key.GetValue(REG_VALUE_SERIAL);
                            if (regSerialObj != null)
                            {
                                decryptedRegSerial = Encrept.DecryptString(regSerialObj.ToString());
                                if (decryptedRegSerial == enteredSerial)
                                {
                                    isRegistryMatched = true;
                                }
                            }

                            object regDateObj = key.GetValue(REG_VALUE_DATE);
                            if (regDateObj != null)
                            {
                                string decDate = Encrept.DecryptString(regDateObj.ToString());
                            }
                        }
                    }
                }
                catch (Exception) { }

                if (!isRegistryMatched)
                {
                    LogSecurityEvent(enteredSerial, "Registry mismatch", "Decrypted serial: " + decryptedRegSerial);
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.InvalidRegistryData"), QuateFen.Helper.Loc.T("Msg.License.SecurityError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Unlike the registry check, a missing Serial file or a read error lets
                // verification continue. Only a readable file holding a different trimmed serial
                // refuses.
                try
                {
                    if (File.Exists("Serial"))
                    {
                        string txtSerial = File.ReadAllText("Serial").Trim();
                        if (txtSerial != enteredSerial)
                        {
                            LogSecurityEvent(enteredSerial, "Text file serial mismatch", "Text: " + txtSerial);
                            MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.LicenseFileMismatch"), QuateFen.Helper.Loc.T("Msg.License.SecurityError"), MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                }
                catch (Exception) { }

                string currentLegacyID = GetLegacyDeviceID();
                string currentCpuID = getCPUIDD();
                string currentS3 = getVolumeSeriall("C");
                string currentStrongID = GetStrongFingerPrint();

                // 1. التأكد من تطابق المعرّفات الثلاثة للعتاد
                bool c2 = serialFromFile.Serial2 == currentCpuID;
                bool c3 = serialFromFile.Serial3 == currentS3;
                bool cLegacy = serialFromFile.DeviceId == currentLegacyID;

                if (!c2 || !c3 || !cLegacy)
                {
                    string reportDetails = "";
                    if (!c2) reportDetails += "- CPU ID غير متطابق\n";
                    if (!c3) reportDetails += "- مسلسل القرص الصلب غير متطابق\n";
                    if (!cLegacy) reportDetails += "- المازربورد (Legacy) غير متطابق\n";

                    LogSecurityEvent(enteredSerial, "Device binding failed", reportDetails);
                    MessageBox.Show(Loc.F("Msg.AddSerial.LicenseNotForThisDevice", reportDetails), QuateFen.Helper.Loc.T("Msg.License.PiracyCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // ============================================================
                // تحديث البصمة القوية المخزّنة عند عدم تطابقها بدل رفض التفعيل،
                // طالما أن اللوح الأم والمعالج والقرص الصلب قد تطابقت أعلاه.
                // الترخيص الذي لا يحوي بصمة قوية مخزّنة لا يتغيّر هنا.
                // ============================================================
                if (!string.IsNullOrEmpty(serialFromFile.DeviceId_New) &&
                    serialFromFile.DeviceId_New != currentStrongID &&
                    !string.IsNullOrEmpty(currentStrongID))
                {
                    // The new fingerprint is written back to the same file at once, before the
                    // expiry and clock checks below, so it is kept even if those checks refuse.
                    string oldStrongID = serialFromFile.DeviceId_New;
                    serialFromFile.DeviceId_New = currentStrongID;
                    if (activeLicPath != null)
                    {
                        SecureFileHandler.SaveSerialToFile(serialFromFile, activeLicPath);
                    }
                    LogSecurityEvent(enteredSerial, "Strong fingerprint updated", "Old: " + oldStrongID + " -> New: " + currentStrongID);
                }

                DateTime today = DateTime.UtcNow.Date;
                // Expiry uses the local file's EndDate, compared by day in UTC, the same rule as
                // on the online path.
                if (serialFromFile.EndDate.Date < today)
                {
                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.LicenseExpired"), QuateFen.Helper.Loc.T("Msg.License.ExpiredCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH))
                    {
                        if (key != null)
                        {
                            object lastDateObj = key.GetValue(REG_VALUE_LAST_CHECK);
                            // A stored last-check value that does not decrypt to a parseable date
                            // is ignored. Only a parseable date later than today refuses, for
                            // example one two days ahead of the system clock.
                            if (lastDateObj != null && DateTime.TryParse(Encrept.DecryptString(lastDateObj.ToString()), out DateTime lastDate))
                            {
                                if (today < lastDate.Date)
                                {
                                    MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.TimeTampering"), QuateFen.Helper.Loc.T("Msg.License.TamperingCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }

                try
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH))
                    {
                        // Today's date is stored only after the rollback check passes, so a
                        // passing check moves the stored date forward to today.
                        key.SetValue(REG_VALUE_LAST_CHECK, Encrept.EncryptString(today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)));
                    }
                }
                catch (Exception) { }

                try
                {
                    // The registry end date becomes the earlier of EndDate plus 14 days and now
                    // plus 190 days. An EndDate 10 days away gives 24 days ahead, while one 300
                    // days away is capped at 190.
                    DateTime defaultLimit = DateTime.Now.AddDays(190);
                    DateTime licenseDateLimit = serialFromFile.EndDate.Date.AddDays(14);
                    DateTime trueLimit = licenseDateLimit < defaultLimit ? licenseDateLimit : defaultLimit;

                    using (var key = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH))
                    {
                        key.SetValue(REG_VALUE_DATE, Encrept.EncryptString(trueLimit.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)));
                    }
                }
                catch (Exception) { }

                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.VerifiedOffline"), QuateFen.Helper.Loc.T("Msg.Common.Success"), MessageBoxButton.OK, MessageBoxImage.Information);

                My.MyLanguage = "ar-EG";
                App.Instance?.SwitchLanguage("ar-EG");

                // The counter and the file save come after the success message. Hide keeps the
                // window object alive and does not raise OnClosed, so the startup-gate exit does
                // not fire.
                serialFromFile.OfflineActivationCount += 1;
                // الحفظ في نفس الملف المشفر الذي تم تحميله
                if (activeLicPath != null)
                {
                    SecureFileHandler.SaveSerialToFile(serialFromFile, activeLicPath);
                }

                this.Hide();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.F("Msg.AddSerial.VerificationError", ex.Message));
                LogSecurityEvent("", "Exception in CheckOfflineActivation", ex.ToString());
            }
        }

        private void LogSecurityEvent(string serial, string eventType, string details)
        {
            try
            {
                // Each event gets its own file under Logs in the application directory, named by
                // local time to the second. Any failure is ignored, so logging cannot stop a
                // verification step.
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                string logFile = Path.Combine(folder, $"Security_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                File.WriteAllText(logFile, $"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nSerial: {serial}\nEvent: {eventType}\nDetails: {details}");
            }
            catch (Exception) { }
        }

        private void LogMismatchDetailsSimple(string serial, string errorType, string details)
        {
            try
            {
                // Same pattern as LogSecurityEvent, with a Security_Failure_ file prefix and the
                // default DateTime format in the body.
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                string logFile = Path.Combine(folder, $"Security_Failure_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
                File.WriteAllText(logFile, $"Time: {DateTime.Now}\nSerial: {serial}\nError: {errorType}\nDetails: {details}");
            }
            catch (Exception) { }
        }

        private void btn_ChckOffline(object sender, RoutedEventArgs e)
        {
            // This blank check runs before the one inside CheckOfflineActivation, so
            // whitespace-only input gets this message instead of that one.
            if (string.IsNullOrWhiteSpace(TXTSerial.Text))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.License.TypeSerialToVerify"), QuateFen.Helper.Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            CheckOfflineActivation();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Gate-mode abandonment. Only meaningful when this window is the
            // startup activation gate (IsStartupGate) and no activation path confirmed
            // success by setting DialogResult to true before Close(). Restore any pending
            // language before exiting so abandoning the window does not reset the
            // user's saved preference.
            if (this.IsStartupGate && this.DialogResult != true)
            {
                try
                {
                    // The pending language is copied only when the current setting is blank, so a
                    // language already chosen is kept.
                    if (string.IsNullOrWhiteSpace(My.MyLanguage) && !string.IsNullOrWhiteSpace(App.PendingLanguageRestore))
                    {
                        My.MyLanguage = App.PendingLanguageRestore;
                    }
                }
                catch (Exception)
                {
                    // non-fatal
                }
                // Environment.Exit ends the process immediately, so base.OnClosed is reached only
                // when the window is not the gate or an activation succeeded.
                Environment.Exit(0);
            }
            base.OnClosed(e);
        }

        private void btn_getSerial(object sender, RoutedEventArgs e)
        {
            // Toggles the panel. Any state other than Collapsed, including Hidden, switches it to
            // Collapsed.
            if (this.st_Serial.Visibility == Visibility.Collapsed)
            {
                this.st_Serial.Visibility = Visibility.Visible;
            }
            else
            {
                this.st_Serial.Visibility = Visibility.Collapsed;
            }
        }
    }
}
