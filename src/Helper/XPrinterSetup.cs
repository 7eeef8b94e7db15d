/*
 * Finds the driver package shipped under the application folder and lists installed drivers and
 * printers. It sets up receipt printers by building a PowerShell script and running it elevated.
 * InstallDrivers and AddNetworkPrinter each start the script with AppendScriptPreamble and add
 * steps whose values are quoted by PsQuote. They then pass the text to RunElevated, which waits
 * for the process and turns its exit code and the log into an XPrinterResult. The script and
 * RunElevated share only that log file, which is cleared before each run and read after it.
 * TestPrintRaw skips scripts and writes a raw byte slip to the spooler through winspool calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace QuateFen.Helper
{
    public static class XPrinterSetup
    {
        /// <summary>
        /// Used as the driver name when the model list filters down to nothing, or when
        /// AddNetworkPrinter gets a blank model.
        /// </summary>
        public const string DefaultModel = "XP-80C";
        public const string BundledVersion = "V7.77";

        /// <summary>
        /// InstallDrivers installs this whole list when its models argument is null. Each entry is
        /// looked up and added by name through Add-Model.
        /// </summary>
        public static readonly string[] SupportedModels =
        {
            "XP-80C", "XP-58", "XP-58C", "XP-90", "XP-76", "XP-76C"
        };

        /// <summary>
        /// Also replaces any port argument outside 1 to 65535.
        /// </summary>
        private const int DefaultRawPort = 9100;

        /// <summary>
        /// EnumDriverNames calls this twice: first with no buffer to learn the size needed, then
        /// with a buffer of that size.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "EnumPrinterDriversW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool EnumPrinterDrivers(string pName, string pEnvironment, uint level,
            IntPtr pDriverInfo, uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string src, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, ref DOCINFOW di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        /// <summary>
        /// Level 1 document info for StartDocPrinter. Its fields are marshalled as wide-string
        /// pointers to match the W entry point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DOCINFOW
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPWStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPWStr)] public string pDataType;
        }

        /// <summary>
        /// Chooses x64 or x86 by the bitness of the OS, not of the process. It returns the folder
        /// only when the INF chosen by InfPathIn exists; any exception gives null.
        /// </summary>
        public static string FindDriverFolder()
        {
            try
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                string arch = Environment.Is64BitOperatingSystem ? "x64" : "x86";
                string folder = Path.Combine(root, "Assets", "Drivers", "XPrinter", arch);
                return File.Exists(InfPathIn(folder)) ? folder : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Prefers the x64-named INF. Otherwise it returns the other name without checking it, so
        /// callers must test that it exists. For a folder holding neither file, the XPDRV.INF path
        /// comes back and the caller's File.Exists check fails.
        /// </summary>
        private static string InfPathIn(string folder)
        {
            if (string.IsNullOrEmpty(folder)) return null;
            string x64Inf = Path.Combine(folder, "XPDRVx64.INF");
            return File.Exists(x64Inf) ? x64Inf
                : Path.Combine(folder, "XPDRV.INF");
        }

        public static string FindInfPath()
        {
            string folder = FindDriverFolder();
            if (folder == null) return null;
            string inf = InfPathIn(folder);
            return File.Exists(inf) ? inf : null;
        }

        public static bool DriverFilesPresent()
        {
            return FindInfPath() != null;
        }

        /// <summary>
        /// Keeps names starting with "XP-" in any case, removes case-insensitive duplicates and
        /// sorts them. An enumeration failure gives an empty list, so AnyDriverInstalled reports
        /// false instead of throwing.
        /// </summary>
        public static List<string> InstalledXPrinterDrivers()
        {
            try
            {
                return EnumDriverNames()
                    .Where(n => !string.IsNullOrEmpty(n)
                        && n.StartsWith("XP-", StringComparison.OrdinalIgnoreCase))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch { return new List<string>(); }
        }

        public static bool AnyDriverInstalled()
        {
            return InstalledXPrinterDrivers().Count > 0;
        }

        /// <summary>
        /// AddNetworkPrinter's duplicate check uses this list. If reading it throws, the list is
        /// empty and that check passes.
        /// </summary>
        public static List<string> InstalledPrinters()
        {
            try
            {
                return PrinterSettings.InstalledPrinters.Cast<string>()
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            }
            catch { return new List<string>(); }
        }

        /// <summary>
        /// Matches substrings anywhere in the upper-cased name. "Kitchen pos-80" becomes "KITCHEN
        /// POS-80", which contains "POS-", so the result is true.
        /// </summary>
        public static bool LooksLikeThermalPos(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName)) return false;
            string n = printerName.ToUpperInvariant();
            return n.Contains("XP-") || n.Contains("XPRINTER") || n.Contains("XINYE")
                || n.Contains("POS-") || n.Contains("POS58") || n.Contains("POS80")
                || n.Contains("THERMAL") || n.Contains("RECEIPT") || n.Contains("TM-T");
        }

        public static XPrinterResult InstallDrivers(IEnumerable<string> models = null)
        {
            string inf = FindInfPath();
            if (inf == null)
                return XPrinterResult.Fail(Loc.T("Ui.XPrinterSetup.DriverFilesMissing"));

            // Blank entries are dropped and duplicates are removed ignoring case, keeping the
            // first spelling. For example, {"xp-58", "XP-58", " "} becomes {"xp-58"}.
            List<string> toInstall = (models ?? SupportedModels)
                .Where(m => !string.IsNullOrWhiteSpace(m))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            // When every entry was filtered out, the default model is used, so the script always
            // tries at least one Add-Model.
            if (toInstall.Count == 0) toInstall.Add(DefaultModel);

            StringBuilder script = new StringBuilder();
            AppendScriptPreamble(script);
            script.AppendLine("$inf = " + PsQuote(inf));
            script.AppendLine("Say (\"pnputil /add-driver \" + $inf)");
            script.AppendLine("$out = & pnputil.exe /add-driver $inf /install");
            script.AppendLine("$code = $LASTEXITCODE");
            script.AppendLine("Say ($out | Out-String)");
            script.AppendLine("Say (\"pnputil exit=\" + $code)");
            // pnputil exit codes 0 and 259 both let the script continue. Any other code ends it
            // with exit 2, which FriendlyHint maps to its own hint.
            script.AppendLine("if ($code -ne 0 -and $code -ne 259) { Say 'FATAL: pnputil failed'; Done 2 }");
            // A failed Add-Model is only logged and the next model is still tried. The script
            // fails with exit 3 only when no model was added or already present.
            foreach (string model in toInstall)
                script.AppendLine("Add-Model " + PsQuote(model));
            script.AppendLine("if ($script:added -eq 0) { Say 'FATAL: no driver could be added'; Done 3 }");
            script.AppendLine("Done 0");

            return RunElevated(script.ToString(), Loc.T("Ui.XPrinterSetup.OpInstallDriver"));
        }

        public static XPrinterResult AddNetworkPrinter(string ip, string printerName,
            string model = DefaultModel, int port = DefaultRawPort)
        {
            // Checks run in order: address, name, forbidden characters, duplicate name. The first
            // failure returns before any process is started.
            if (!IsValidIPv4(ip))
                return XPrinterResult.Fail(Loc.T("Ui.XPrinterSetup.BadIp"));
            if (string.IsNullOrWhiteSpace(printerName))
                return XPrinterResult.Fail(Loc.T("Ui.XPrinterSetup.NameRequired"));
            printerName = printerName.Trim();
            if (printerName.IndexOfAny(new[] { '\\', ',', '!', '"' }) >= 0)
                return XPrinterResult.Fail(Loc.T("Ui.XPrinterSetup.NameBadChars"));
            // Names are compared with the spooler's list ignoring case, so "Bar" matches an
            // existing "bar".
            if (InstalledPrinters().Any(p =>
                    string.Equals(p, printerName, StringComparison.OrdinalIgnoreCase)))
                return XPrinterResult.Fail(Loc.T("Ui.XPrinterSetup.DuplicateName"));
            // A port out of range is replaced with the default rather than reported.
            if (port <= 0 || port > 65535) port = DefaultRawPort;
            if (string.IsNullOrWhiteSpace(model)) model = DefaultModel;

            // When no INF is found, the package step is skipped and Add-Model alone must find or
            // add the driver. Here pnputil's exit code is only logged, unlike in InstallDrivers.
            string inf = FindInfPath();
            string portName = "IP_" + ip;

            StringBuilder script = new StringBuilder();
            AppendScriptPreamble(script);
            if (inf != null)
            {
                script.AppendLine("$inf = " + PsQuote(inf));
                script.AppendLine("$out = & pnputil.exe /add-driver $inf /install");
                script.AppendLine("Say ($out | Out-String)");
            }
            script.AppendLine("Add-Model " + PsQuote(model));
            script.AppendLine("if ($script:added -eq 0) { Say 'FATAL: driver not available'; Done 3 }");
            script.AppendLine("$portName = " + PsQuote(portName));
            script.AppendLine("if (-not (Get-PrinterPort -Name $portName -ErrorAction SilentlyContinue)) {");
            script.AppendLine("  Add-PrinterPort -Name $portName -PrinterHostAddress " + PsQuote(ip)
                + " -PortNumber " + port.ToString(CultureInfo.InvariantCulture) + " -ErrorAction Stop");
            script.AppendLine("  Say ('port created: ' + $portName)");
            script.AppendLine("} else { Say ('port already exists: ' + $portName) }");
            // The model doubles as the driver name. A failure here is a terminating error, so the
            // preamble's trap logs it and exits with 1.
            script.AppendLine("Add-Printer -Name " + PsQuote(printerName) + " -DriverName " + PsQuote(model)
                + " -PortName $portName -ErrorAction Stop");
            script.AppendLine("Say ('printer created: ' + " + PsQuote(printerName) + ")");
            script.AppendLine("Done 0");

            return RunElevated(script.ToString(), Loc.T("Ui.XPrinterSetup.OpAddLanPrinter"));
        }

        public static bool IsValidIPv4(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip)) return false;
            string[] parts = ip.Trim().Split('.');
            if (parts.Length != 4) return false;
            foreach (string p in parts)
            {
                if (!int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out int n)) return false;
                if (n < 0 || n > 255) return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the slip as RAW data. A false return from the spooler calls becomes the rejected
        /// message, and any exception becomes a failure carrying its message.
        /// </summary>
        public static XPrinterResult TestPrintRaw(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
                return XPrinterResult.Fail(Loc.T("Ui.XPrinterSetup.SelectPrinterFirst"));
            try
            {
                byte[] data = BuildTestSlip(printerName);
                if (!SendBytesToPrinter(printerName, data))
                    return XPrinterResult.Fail(
                        Loc.F("Ui.XPrinterSetup.SpoolerRejected", printerName));
                return XPrinterResult.Ok(Loc.F("Ui.XPrinterSetup.TestSent", printerName));
            }
            catch (Exception ex)
            {
                return XPrinterResult.Fail(Loc.F("Ui.XPrinterSetup.TestSendFailed", ex.Message));
            }
        }

        /// <summary>
        /// Mixes control sequences with text and encodes everything as ASCII. Both names go through
        /// SanitizeAscii first, and the date uses the invariant culture so its format does not
        /// follow the UI culture.
        /// </summary>
        private static byte[] BuildTestSlip(string printerName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\x1B\x40");
            sb.Append("\x1B\x61\x01");
            sb.Append("\x1B\x21\x30");
            sb.Append("TEST PRINT\n");
            sb.Append("\x1B\x21\x00");
            sb.Append("TORVIREL SYSTEM\n");
            sb.Append("--------------------------------\n");
            sb.Append("\x1B\x61\x00");
            sb.Append("Printer : " + SanitizeAscii(printerName) + "\n");
            sb.Append("Date    : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\n");
            sb.Append("Machine : " + SanitizeAscii(Environment.MachineName) + "\n");
            sb.Append("Driver  : XPrinter " + BundledVersion + "\n");
            sb.Append("--------------------------------\n");
            sb.Append("\x1B\x61\x01");
            sb.Append("0123456789  ABC abc\n");
            sb.Append("If you can read this,\n");
            sb.Append("the printer is working.\n");
            sb.Append("\n\n\n");
            sb.Append("\x1D\x56\x00");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Keeps printable ASCII from 0x20 to 0x7E and replaces everything else with '?'. For
        /// example, "Caisse-é1" becomes "Caisse-?1". Newlines and other control characters are
        /// replaced too, so a name cannot add line breaks or control bytes to the slip.
        /// </summary>
        private static string SanitizeAscii(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
                sb.Append(c >= 0x20 && c < 0x7F ? c : '?');
            return sb.ToString();
        }

        /// <summary>
        /// The log path must match the one RunElevated reads; both resolve to
        /// torvirel_xprinter_setup.log in TEMP. An elevated process under a different account may
        /// see a different TEMP folder.
        /// </summary>
        private static void AppendScriptPreamble(StringBuilder s)
        {
            // Makes errors from cmdlets without their own ErrorAction terminate, so they reach the
            // trap instead of being skipped.
            s.AppendLine("$ErrorActionPreference = 'Stop'");
            // Counts models that were added or already present. Both FATAL checks read this
            // counter after the Add-Model lines.
            s.AppendLine("$script:added = 0");
            s.AppendLine("$log = Join-Path $env:TEMP 'torvirel_xprinter_setup.log'");
            // Swallows write failures so that logging cannot end the script.
            s.AppendLine("function Say($m) { try { Add-Content -Path $log -Value ([string]$m) -Encoding utf8 } catch {} }");
            // The code passed to exit becomes proc.ExitCode in RunElevated.
            s.AppendLine("function Done($c) { Say ('EXIT=' + $c); exit $c }");
            // Any error not caught elsewhere is logged and ends the script with exit code 1.
            s.AppendLine("trap { Say ('ERROR: ' + $_.Exception.Message); Say 'EXIT=1'; exit 1 }");
            // A driver that is already present counts as added, so repeating an install succeeds.
            // The inner catch keeps one model's failure away from the trap.
            s.AppendLine("function Add-Model($name) {");
            s.AppendLine("  try {");
            s.AppendLine("    if (Get-PrinterDriver -Name $name -ErrorAction SilentlyContinue) {");
            s.AppendLine("      Say ('already installed: ' + $name); $script:added++; return");
            s.AppendLine("    }");
            s.AppendLine("    Add-PrinterDriver -Name $name -ErrorAction Stop");
            s.AppendLine("    Say ('installed: ' + $name); $script:added++");
            s.AppendLine("  } catch { Say ('failed: ' + $name + ' -> ' + $_.Exception.Message) }");
            s.AppendLine("}");
            // Say appends, so a log left from an earlier run is removed first.
            s.AppendLine("try { Remove-Item $log -Force -ErrorAction SilentlyContinue } catch {}");
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles each quote character, so PowerShell reads
        /// it literally with no variable expansion. O'Brien becomes 'O''Brien', and null becomes
        /// ''.
        /// </summary>
        private static string PsQuote(string value)
        {
            if (value == null) value = "";
            // PowerShell treats typographic single quotes as quote delimiters too.
            StringBuilder sb = new StringBuilder(value.Length + 2);
            sb.Append('\'');
            foreach (char c in value)
            {
                // A matching character is appended here and again on the next line, which doubles
                // it.
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B')
                    sb.Append(c);
                sb.Append(c);
            }
            sb.Append('\'');
            return sb.ToString();
        }

        /// <summary>
        /// The script is UTF-16LE text in base64 for -EncodedCommand, so no quoting is needed on
        /// the command line. Elevation through the runas verb requires UseShellExecute. The log is
        /// read only after the process exits.
        /// </summary>
        private static XPrinterResult RunElevated(string script, string operationLabel)
        {
            string logPath = Path.Combine(Path.GetTempPath(), "torvirel_xprinter_setup.log");
            // Clears the old log so a stale one is not reported when the script never starts.
            try { if (File.Exists(logPath)) File.Delete(logPath); } catch { }

            try
            {
                string encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
                var psi = new ProcessStartInfo
                {
                    FileName = ResolvePowerShellPath(),
                    Arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand "
                        + encoded,
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                using (Process proc = Process.Start(psi))
                {
                    if (proc == null)
                        return XPrinterResult.Fail(Loc.T("Ui.XPrinterSetup.LaunchFailed"));
                    // Waits 180000 ms, which is three minutes. On timeout no log is read, and
                    // disposing the Process object releases only the handle, not the running
                    // script.
                    if (!proc.WaitForExit(180000))
                        return XPrinterResult.Fail(
                            Loc.F("Ui.XPrinterSetup.StillRunning", operationLabel));

                    string details = ReadLogSafe(logPath);
                    if (proc.ExitCode == 0)
                        return XPrinterResult.Ok(
                            Loc.F("Ui.XPrinterSetup.OpSucceeded", operationLabel), details);

                    string hint = FriendlyHint(proc.ExitCode);
                    return XPrinterResult.Fail(
                        Loc.F("Ui.XPrinterSetup.OpFailedCode", operationLabel, proc.ExitCode, hint),
                        details);
                }
            }
            catch (System.ComponentModel.Win32Exception w) when (w.NativeErrorCode == 1223)
            {
                return XPrinterResult.Fail(
                    Loc.F("Ui.XPrinterSetup.UacDeclined", operationLabel));
            }
            catch (Exception ex)
            {
                return XPrinterResult.Fail(
                    Loc.F("Ui.XPrinterSetup.OpFailedEx", operationLabel, ex.Message),
                    ReadLogSafe(logPath));
            }
        }

        /// <summary>
        /// Code 2 comes from the pnputil failure line and 3 from the no-model lines. The trap's 1
        /// and any other code get the generic hint.
        /// </summary>
        private static string FriendlyHint(int exitCode)
        {
            switch (exitCode)
            {
                case 2: return Loc.T("Ui.XPrinterSetup.HintRegisterFailed");
                case 3: return Loc.T("Ui.XPrinterSetup.HintNoModel");
                default: return Loc.T("Ui.XPrinterSetup.HintSeeDetails");
            }
        }

        private static string ReadLogSafe(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path) : ""; }
            catch { return ""; }
        }

        /// <summary>
        /// A 32-bit process on 64-bit Windows is redirected away from System32. The Sysnative alias
        /// reaches the 64-bit PowerShell, so printer cmdlets act on the OS's own driver store.
        /// Otherwise the bare name is resolved through the search path.
        /// </summary>
        private static string ResolvePowerShellPath()
        {
            try
            {
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    string sysnative = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                        "Sysnative", "WindowsPowerShell", "v1.0", "powershell.exe");
                    if (File.Exists(sysnative)) return sysnative;
                }
            }
            catch { }
            return "powershell.exe";
        }

        /// <summary>
        /// Each level 1 entry holds a single name pointer, so stepping by IntPtr.Size walks the
        /// array. The strings sit inside the same buffer, so they are copied out before the buffer
        /// is freed. A needed size of 0 from the sizing call means there is nothing to list.
        /// </summary>
        private static List<string> EnumDriverNames()
        {
            List<string> names = new List<string>();
            uint cbNeeded = 0, cReturned = 0;
            EnumPrinterDrivers(null, null, 1, IntPtr.Zero, 0, ref cbNeeded, ref cReturned);
            if (cbNeeded == 0) return names;

            IntPtr buf = Marshal.AllocHGlobal((int)cbNeeded);
            try
            {
                if (!EnumPrinterDrivers(null, null, 1, buf, cbNeeded, ref cbNeeded, ref cReturned))
                    return names;

                IntPtr cur = buf;
                int ptrSize = IntPtr.Size;
                for (uint i = 0; i < cReturned; i++)
                {
                    IntPtr namePtr = Marshal.ReadIntPtr(cur);
                    if (namePtr != IntPtr.Zero)
                        names.Add(Marshal.PtrToStringUni(namePtr));
                    cur = IntPtr.Add(cur, ptrSize);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
            return names;
        }

        /// <summary>
        /// Steps run in the order open, start doc, start page, write, end page, end doc, close.
        /// Nested finally blocks end every stage that started, even when a later step fails or
        /// returns early. RAW passes the bytes to the printer unchanged. A partial write counts as
        /// failure. When OpenPrinter fails there is no handle, so nothing is closed.
        /// </summary>
        private static bool SendBytesToPrinter(string printerName, byte[] bytes)
        {
            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
                return false;

            IntPtr unmanaged = IntPtr.Zero;
            try
            {
                DOCINFOW di = new DOCINFOW
                {
                    pDocName = "TORVIREL Printer Test",
                    pOutputFile = null,
                    pDataType = "RAW"
                };
                if (!StartDocPrinter(hPrinter, 1, ref di)) return false;
                try
                {
                    if (!StartPagePrinter(hPrinter)) return false;
                    try
                    {
                        unmanaged = Marshal.AllocCoTaskMem(bytes.Length);
                        Marshal.Copy(bytes, 0, unmanaged, bytes.Length);
                        bool ok = WritePrinter(hPrinter, unmanaged, bytes.Length, out int written);
                        return ok && written == bytes.Length;
                    }
                    finally { EndPagePrinter(hPrinter); }
                }
                finally { EndDocPrinter(hPrinter); }
            }
            finally
            {
                if (unmanaged != IntPtr.Zero) Marshal.FreeCoTaskMem(unmanaged);
                ClosePrinter(hPrinter);
            }
        }
    }

    /// <summary>
    /// Can only be built through Ok or Fail, which turn null details into "". Callers can therefore
    /// show Details without a null check.
    /// </summary>
    public class XPrinterResult
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }
        public string Details { get; private set; }

        public static XPrinterResult Ok(string message, string details = null)
        {
            return new XPrinterResult { Success = true, Message = message, Details = details ?? "" };
        }

        public static XPrinterResult Fail(string message, string details = null)
        {
            return new XPrinterResult { Success = false, Message = message, Details = details ?? "" };
        }
    }
}
