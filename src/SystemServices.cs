/*
 * Reports basic system facts, measures and deletes temporary and browser-cache files, lists large
 * files and duplicate names, moves startup entries, starts uninstallers, and saves and checks a
 * licence. Every file scan goes through FilesUnder, which walks folders with a stack and skips
 * reparse points, so measuring and cleaning a folder set see the same files. ProgramFile splits
 * stored commands, and both the missing-program check and RunUninstaller depend on that split.
 * Licences are saved as JSON by ActivateOffline, which online activation calls only after the
 * server's answer passes all its checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace SystemOptimizerV8
{
    public static class SystemServices
    {
        /// <summary>
        /// Read under both HKCU and HKLM; disabling an entry moves its value from here to
        /// DisabledStartupKey in the same hive.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Values here are reported by GetStartupItems with Enabled = false, and EnableStartup
        /// moves them back to RunKey.
        /// </summary>
        private const string DisabledStartupKey = @"Software\SystemOptimizer\DisabledStartup";
        /// <summary>
        /// UninstallEntries also reads the WOW6432Node view of this path, built by inserting that
        /// segment after Software\.
        /// </summary>
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Inclusive threshold for GetLargeFiles: a file of exactly 104857600 bytes is listed, and
        /// one byte less is not.
        /// </summary>
        private const long LargeFileBytes = 100L * 1024 * 1024;
        /// <summary>
        /// Default base URL. The PAYHIP_API_URL environment variable overrides it, and a trailing
        /// slash is trimmed before /license/verify is appended.
        /// </summary>
        private const string PayhipApi = "https://payhip.com/api/v2";
        /// <summary>
        /// Sent as the product-secret-key request header on each online verification.
        /// </summary>
        private const string PayhipProductSecret = "YOUR_PAYHIP_PRODUCT_SECRET_KEY";
        /// <summary>
        /// The vendor's public key. An offline key is the vendor's RSA SHA-256 signature of the
        /// machine code; the private half stays with the vendor.
        /// </summary>
        private const string VendorPublicKey = "<RSAKeyValue><Modulus>oLtSttIqXJvkdiBKu2NGFkkc+soFpMlz0n7OxkGamV1nKcUMvhwBetds/CZk4vg5a/AoOGOOlAgV4WtMrs9MIvtOgWgHfAmlzOeK8y9N4M6lybbYwlXBTDgVsItlYCb/cYAqx/6Euiu05QUqClprqTciJkNDlBaMa4pJRfYgpTI7TpcNkTJo3EULdQI9i0b0h3mHlcPKKAVvRo6LRVujkIgJ2kdbP4IJvWfjp04t9AmQKRr9j3Y1geDnNsKWg+0yAXnhn684GW9eBcwwWnY6Rx8GO+ROdW+LpRaImE6fLNH0rPvV0gczBGcGhpq9z0IXAD99zvhusjw2dCrM8OzR6w==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Uses binary units with one decimal in the current culture. For example, 1536 / 1024 =
        /// 1.5 gives "1.5 KB", and values under 1024 show the raw count with no decimals. Each
        /// bound is exclusive, so exactly 1048576 bytes gives "1.0 MB", not "1024.0 KB".
        /// </summary>
        public static string FormatSize(long bytes)
        {
            if (bytes < 1024) return bytes + " B";
            if (bytes < 1024L * 1024) return (bytes / 1024.0).ToString("0.0") + " KB";
            if (bytes < 1024L * 1024 * 1024) return (bytes / (1024.0 * 1024)).ToString("0.0") + " MB";
            return (bytes / (1024.0 * 1024 * 1024)).ToString("0.0") + " GB";
        }

        // ---- System card ----
        public static string GetOS() { return Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit"); }

        public static string GetCpu()
        {
            string name = null;
            // If the first processor's key or value is missing or unreadable, name stays null and
            // only the count is returned, such as "8 cores"; otherwise the result is "name, 8
            // cores".
            try { using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0")) name = k?.GetValue("ProcessorNameString") as string; } catch { }
            return (string.IsNullOrWhiteSpace(name) ? "" : name.Trim() + ", ") + Environment.ProcessorCount + " cores";
        }

        /// <summary>
        /// TotalPhysicalMemory is unsigned and is cast to long for FormatSize.
        /// </summary>
        public static string GetMemory() { return FormatSize((long)new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory) + " RAM"; }

        public static string GetStorage()
        {
            long free = 0, total = 0;
            // Only fixed drives that are ready are summed. A drive that throws while being read is
            // left out of both totals instead of stopping the sum.
            foreach (DriveInfo d in DriveInfo.GetDrives())
                try { if (d.DriveType == DriveType.Fixed && d.IsReady) { free += d.TotalFreeSpace; total += d.TotalSize; } } catch { }
            return FormatSize(free) + " free of " + FormatSize(total);
        }

        public static bool IsAdmin()
        {
            // Any failure to read the current identity counts as not an administrator.
            try { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); } catch { return false; }
        }

        // ---- Junk and privacy ----
        private static IEnumerable<string> JunkFolders()
        {
            // GetFolderPath returns an empty string when a special folder is unknown here, so
            // Windows\Temp is added only when a Windows folder is reported.
            yield return Path.GetTempPath();
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (windows != "") yield return Path.Combine(windows, "Temp");
        }

        private static IEnumerable<string> PrivacyFolders()
        {
            // The two cache paths may not exist; FilesUnder drops missing folders, so they then
            // add nothing.
            string recent = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
            if (recent != "") yield return recent;
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            yield return Path.Combine(local, "Microsoft", "Edge", "User Data", "Default", "Cache");
            yield return Path.Combine(local, "Google", "Chrome", "User Data", "Default", "Cache");
        }

        /// <summary>
        /// Every file under the folders, each once. Unreadable folders are skipped and linked
        /// folders are not followed, so nothing outside the folders is reached.
        /// </summary>
        private static List<FileInfo> FilesUnder(IEnumerable<string> folders)
        {
            // Keyed by full path, so a file reached twice (a folder listed twice, or one folder
            // inside another) is still counted and deleted once.
            var files = new Dictionary<string, FileInfo>();
            // The walk is depth-first with an explicit stack instead of recursion, and folders
            // that don't exist are dropped before it starts.
            var pending = new Stack<DirectoryInfo>(folders.Where(Directory.Exists).Select(f => new DirectoryInfo(f)));
            while (pending.Count > 0)
            {
                DirectoryInfo dir = pending.Pop();
                // An error while listing one folder skips only that folder's remaining entries;
                // the walk continues with the rest of the stack.
                try
                {
                    foreach (FileInfo f in dir.GetFiles()) files[f.FullName] = f;
                    // Reparse points such as symbolic links and junctions are never pushed, which
                    // keeps the walk inside the given trees.
                    foreach (DirectoryInfo sub in dir.GetDirectories())
                        if ((sub.Attributes & FileAttributes.ReparsePoint) == 0) pending.Push(sub);
                }
                catch { }
            }
            return files.Values.ToList();
        }

        /// <summary>
        /// A file that vanished or can't be read counts as 0 bytes instead of failing the whole
        /// sum.
        /// </summary>
        private static long Length(FileInfo f) { try { return f.Length; } catch { return 0; } }

        /// <summary>
        /// Deletes the files under the folders, skipping those in use or refused, then removes the
        /// subfolders left empty. Returns how many files were deleted.
        /// </summary>
        private static int CleanFolders(IEnumerable<string> folders)
        {
            int count = 0;
            // All files are collected before any is deleted, so deleting doesn't disturb the walk.
            // A failed delete, such as a file held open, is skipped and not counted.
            foreach (FileInfo f in FilesUnder(folders))
                try { f.Delete(); count++; } catch { }
            // Runs after every deletion so the folders they emptied can go. The given top folders
            // are kept; only their subfolders are removed.
            foreach (string folder in folders.Where(Directory.Exists))
                RemoveEmptySubfolders(new DirectoryInfo(folder));
            return count;
        }

        private static void RemoveEmptySubfolders(DirectoryInfo dir)
        {
            // An error at this level ends the loop over this folder's remaining subfolders; errors
            // in deeper calls are caught in those calls.
            try
            {
                // Post-order: children are emptied first, so a chain like cache\deep is removed
                // bottom-up in one pass.
                foreach (DirectoryInfo sub in dir.GetDirectories())
                {
                    // Links are neither entered nor deleted, so a link to an outside folder
                    // survives.
                    if ((sub.Attributes & FileAttributes.ReparsePoint) != 0) continue;
                    RemoveEmptySubfolders(sub);
                    // A folder still holding a file that couldn't be deleted stays.
                    if (!sub.EnumerateFileSystemInfos().Any()) sub.Delete();
                }
            }
            catch { }
        }

        /// <summary>
        /// Size and cleaning use the same folder list, so this measures exactly what CleanJunk will
        /// try to delete.
        /// </summary>
        public static long GetJunkSize() { return FilesUnder(JunkFolders()).Sum(Length); }
        public static int CleanJunk() { return CleanFolders(JunkFolders()); }
        public static long GetPrivacySize() { return FilesUnder(PrivacyFolders()).Sum(Length); }
        public static int CleanPrivacy() { return CleanFolders(PrivacyFolders()); }

        // ---- Large files and duplicates ----
        public static List<string> GetLargeFiles()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Downloads is built from the user profile. Folders that GetFolderPath can't report
            // come back empty and are filtered out below.
            string downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            // Length is read once per file, so filtering, sorting and the shown size agree. Each
            // row is "size | full path", and DeleteLargeFileRow relies on that separator.
            return FilesUnder(new[] { desktop, documents, downloads }.Where(f => f != ""))
                .Select(f => new { f.FullName, Size = Length(f) })
                .Where(f => f.Size >= LargeFileBytes)
                .OrderByDescending(f => f.Size)
                .Select(f => FormatSize(f.Size) + " | " + f.FullName)
                .ToList();
        }

        public static bool DeleteLargeFileRow(string row, out string msg)
        {
            // The path is everything after the first " | ", so "300.0 MB | C:\a.bin" gives
            // C:\a.bin. A null row or one without the separator gives an empty path, which
            // File.Exists rejects.
            int bar = (row ?? "").IndexOf(" | ");
            string path = bar < 0 ? "" : row.Substring(bar + 3);
            if (!File.Exists(path)) { msg = "Select a large file in the list first."; return false; }
            try { File.Delete(path); msg = "Deleted: " + path; return true; }
            catch (Exception ex) { msg = "Could not delete " + path + ": " + ex.Message; return false; }
        }

        public static List<string> GetDuplicateHints()
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Groups files by name ignoring case and keeps a name only when its files sit in more
            // than one folder. The count is the number of files, and each folder is listed once.
            // The shown name is the spelling of the first file met.
            return FilesUnder(new[] { documents })
                .GroupBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => new { Name = g.Key, Count = g.Count(), Folders = g.Select(f => f.DirectoryName).Distinct().ToList() })
                .Where(g => g.Folders.Count > 1)
                .OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.Name + ": " + g.Count + " copies in " + string.Join(", ", g.Folders))
                .ToList();
        }

        public static ScanSummary FullScan()
        {
            // Junk and privacy folders are each walked once, and the same list supplies both size
            // and count.
            List<FileInfo> junk = FilesUnder(JunkFolders());
            List<FileInfo> privacy = FilesUnder(PrivacyFolders());
            // The other figures call the public listing methods, so they equal what those return.
            // StartupItems counts only entries still in the Run keys.
            return new ScanSummary
            {
                JunkSize = junk.Sum(Length), JunkItems = junk.Count,
                PrivacySize = privacy.Sum(Length), PrivacyItems = privacy.Count,
                RegistryIssues = RegistryIssues().Count,
                StartupItems = GetStartupItems().Count(i => i.Enabled),
                LargeFiles = GetLargeFiles().Count,
                Duplicates = GetDuplicateHints().Count
            };
        }

        // ---- Registry, startup and uninstall ----
        private static RegistryKey Hive(string hive) { return hive == "HKLM" ? Registry.LocalMachine : Registry.CurrentUser; }

        /// <summary>
        /// Splits a command into its program file (the quoted path, else the text up to and
        /// including ".exe", else the first word) and its arguments.
        /// </summary>
        private static string ProgramFile(string command, out string arguments)
        {
            // Examples: "\"C:\Program Files\A\a.exe\" /s" gives C:\Program Files\A\a.exe and "/s";
            // "C:\Tools\b.exe -q" gives C:\Tools\b.exe and "-q"; "cmd /c x" gives "cmd" and "/c
            // x"; null gives "" with empty arguments.
            command = (command ?? "").Trim();
            // An opening quote with no closing one gives -1, and the command falls through to the
            // unquoted rules.
            int end = command.StartsWith("\"") ? command.IndexOf('"', 1) : -1;
            if (end > 0) { arguments = command.Substring(end + 1).Trim(); return command.Substring(1, end - 1); }
            end = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            end = end >= 0 ? end + 4 : command.IndexOf(' ');
            // With no .exe and no space, the whole command is the file and the arguments are
            // empty.
            if (end < 0) end = command.Length;
            arguments = command.Substring(end).Trim();
            return command.Substring(0, end);
        }

        /// <summary>
        /// A program file given by its full path that no longer exists. A bare name is found
        /// through the system's search path, so it is never judged missing.
        /// </summary>
        private static bool ProgramMissing(string command)
        {
            // Variables are expanded first, so a %VAR%-based path is checked where it really
            // points. A relative or bare name isn't rooted and so is never reported.
            string file = Environment.ExpandEnvironmentVariables(ProgramFile(command, out _));
            return Path.IsPathRooted(file) && !File.Exists(file);
        }

        private static List<StartupItem> ReadStartup(string hive, string key, bool enabled)
        {
            // Each value name under the key becomes an item with its data as text. A missing key
            // gives no items, and a registry error returns whatever was read so far.
            var items = new List<StartupItem>();
            try
            {
                // Hive maps "HKLM" to LocalMachine and every other string to CurrentUser.
                using (RegistryKey k = Hive(hive).OpenSubKey(key))
                    if (k != null)
                        foreach (string name in k.GetValueNames())
                            items.Add(new StartupItem { Name = name, Command = Convert.ToString(k.GetValue(name)), Hive = hive, Enabled = enabled });
            }
            catch { }
            return items;
        }

        public static List<StartupItem> GetStartupItems()
        {
            var items = new List<StartupItem>();
            // Enabled entries come first, HKCU before HKLM, then disabled entries in the same hive
            // order.
            foreach (string hive in new[] { "HKCU", "HKLM" }) items.AddRange(ReadStartup(hive, RunKey, true));
            foreach (string hive in new[] { "HKCU", "HKLM" }) items.AddRange(ReadStartup(hive, DisabledStartupKey, false));
            return items;
        }

        public static bool DisableStartup(StartupItem item, out string msg) { return MoveStartup(item, RunKey, DisabledStartupKey, "disabled", out msg); }
        public static bool EnableStartup(StartupItem item, out string msg) { return MoveStartup(item, DisabledStartupKey, RunKey, "enabled", out msg); }

        /// <summary>
        /// Copies the value, unchanged, to the other key before deleting it, so a refused write
        /// loses nothing.
        /// </summary>
        private static bool MoveStartup(StartupItem item, string from, string to, string done, out string msg)
        {
            try
            {
                // Opened writable because the value is deleted from it afterwards. A missing key
                // leaves source null, which leads to the not-found message.
                using (RegistryKey source = Hive(item.Hive).OpenSubKey(from, true))
                {
                    // DoNotExpandEnvironmentNames keeps %VAR% text as stored, and the GetValueKind
                    // call below keeps an expandable string expandable.
                    object value = source?.GetValue(item.Name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    if (value == null) { msg = item.Name + " was not found [" + item.Hive + "]."; return false; }
                    // CreateSubKey creates the target key on first use, and a value of the same
                    // name already there is overwritten.
                    using (RegistryKey target = Hive(item.Hive).CreateSubKey(to)) target.SetValue(item.Name, value, source.GetValueKind(item.Name));
                    source.DeleteValue(item.Name);
                }
                msg = item.Name + " " + done + " [" + item.Hive + "].";
                return true;
            }
            catch (Exception ex)
            {
                // Access errors, common when writing HKLM without elevation, get advice to run
                // elevated; any other error passes its own message.
                msg = ex is UnauthorizedAccessException || ex is SecurityException
                    ? "Administrator rights are needed to change " + item.Name + " [" + item.Hive + "]. Run System Optimizer as administrator."
                    : "Could not change " + item.Name + ": " + ex.Message;
                return false;
            }
        }

        private static List<string> RegistryIssues()
        {
            // Only enabled Run entries and uninstall entries are checked. Uninstall entries aren't
            // merged by name here, so an app registered in several keys can be listed more than
            // once.
            var issues = ReadStartup("HKCU", RunKey, true).Concat(ReadStartup("HKLM", RunKey, true))
                .Where(i => ProgramMissing(i.Command))
                .Select(i => "Missing startup program: " + i.Name + " [" + i.Hive + "] " + i.Command).ToList();
            issues.AddRange(UninstallEntries().Where(a => ProgramMissing(a.UninstallString))
                .Select(a => "Missing uninstaller: " + a.Name + " " + a.UninstallString));
            return issues;
        }

        public static List<string> ScanRegistryIssues()
        {
            List<string> issues = RegistryIssues();
            // The placeholder line is only for display. FullScan counts RegistryIssues directly,
            // so a machine with no issues scores 0, not 1.
            if (issues.Count == 0) issues.Add("No registry issues found.");
            return issues;
        }

        public static int FixRegistrySafe()
        {
            // Removes only HKCU Run values whose rooted program path is gone; HKLM and uninstall
            // entries are reported but never removed here. An error stops the loop, and the count
            // of values already deleted is returned.
            int removed = 0;
            try
            {
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                    if (run != null)
                        foreach (string name in run.GetValueNames())
                            if (ProgramMissing(Convert.ToString(run.GetValue(name)))) { run.DeleteValue(name); removed++; }
            }
            catch { }
            return removed;
        }

        private static List<InstalledApp> UninstallEntries()
        {
            var apps = new List<InstalledApp>();
            // Four locations are read: HKLM then HKCU, each in the native view and then the
            // WOW6432Node view. Subkeys that lack a display name or an uninstall command are
            // skipped.
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
                foreach (string path in new[] { UninstallKey, UninstallKey.Replace(@"Software\", @"Software\WOW6432Node\") })
                    try
                    {
                        using (RegistryKey key = hive.OpenSubKey(path))
                            if (key != null)
                                foreach (string sub in key.GetSubKeyNames())
                                    using (RegistryKey app = key.OpenSubKey(sub))
                                    {
                                        string name = app?.GetValue("DisplayName") as string, uninstall = app?.GetValue("UninstallString") as string;
                                        // The name is trimmed, but the uninstall string is kept as
                                        // stored for ProgramFile to split.
                                        if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(uninstall)) apps.Add(new InstalledApp { Name = name.Trim(), UninstallString = uninstall });
                                    }
                    }
                    catch { }
            return apps;
        }

        public static List<InstalledApp> GetInstalledApps()
        {
            // Names that differ only in case collapse to the first entry met, which by
            // UninstallEntries' order prefers HKLM's native view.
            return UninstallEntries().GroupBy(a => a.Name, StringComparer.OrdinalIgnoreCase).Select(g => g.First())
                .OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public static bool RunUninstaller(InstalledApp app, out string msg)
        {
            // Only the file part is expanded; the rest is passed as arguments, so "uninst.exe /S"
            // runs uninst.exe with "/S".
            string file = Environment.ExpandEnvironmentVariables(ProgramFile(app.UninstallString, out string arguments));
            try
            {
                // Shell execute lets a bare name resolve through the search path. The method
                // returns once the process starts and doesn't wait for it.
                Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = true });
                msg = "Uninstaller started for " + app.Name + ".";
                return true;
            }
            catch (Exception ex) { msg = "Could not start the uninstaller of " + app.Name + ": " + ex.Message; return false; }
        }

        // ---- Licence ----
        private static string LicensePath { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SystemOptimizer", "license.json"); } }

        public static LicenseInfo LoadLicense()
        {
            try
            {
                // A missing file, an unreadable file, bad JSON or JSON null all end in a fresh
                // LicenseInfo.
                LicenseInfo info = new JavaScriptSerializer().Deserialize<LicenseInfo>(File.ReadAllText(LicensePath));
                // JavaScriptSerializer reads dates back as UTC, so ExpiresAt is converted to local
                // time to match the DateTime.Now it was saved from.
                if (info != null) { info.ExpiresAt = info.ExpiresAt.ToLocalTime(); return info; }
            }
            catch { }
            return new LicenseInfo();
        }

        public static string GetMachineCode()
        {
            using (SHA256 sha = SHA256.Create())
            {
                // Machine name, processor count and OS version string, joined by "|", are hashed.
                // Changing any of the three changes the code and so voids an offline key signed
                // for it.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.VersionString));
                string hex = BitConverter.ToString(hash, 0, 8).Replace("-", "");
                // The first 8 hash bytes become 16 uppercase hex digits, grouped in fours as
                // XXXX-XXXX-XXXX-XXXX.
                return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
            }
        }

        public static bool IsValidLicenseKey(string key)
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(VendorPublicKey);
                    // VerifyData hashes the machine code with SHA-256 and checks the decoded key
                    // as a signature under the vendor key. A null key, bad Base64 or a wrong
                    // signature ends in false.
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(GetMachineCode()), "SHA256", Convert.FromBase64String(key.Trim()));
                }
            }
            catch { return false; }
        }

        public static LicenseInfo ActivateOffline(string email, string key)
        {
            // Email and key are trimmed and the expiry is one year from now. The folder is created
            // if needed before writing.
            var info = new LicenseInfo { Email = email.Trim(), Key = key.Trim(), ExpiresAt = DateTime.Now.AddYears(1) };
            Directory.CreateDirectory(Path.GetDirectoryName(LicensePath));
            File.WriteAllText(LicensePath, new JavaScriptSerializer().Serialize(info));
            return info;
        }

        public static bool ActivateOnlinePayhip(string email, string key, out LicenseInfo info, out string msg)
        {
            info = new LicenseInfo();
            // Blank fields are refused before any network call.
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(key)) { msg = "Enter email and license key."; return false; }
            try
            {
                string api = Environment.GetEnvironmentVariable("PAYHIP_API_URL");
                if (string.IsNullOrWhiteSpace(api)) api = PayhipApi;
                string body;
                using (var web = new WebClient())
                {
                    web.Headers["product-secret-key"] = PayhipProductSecret;
                    // The key is URL-escaped, so "AB+CD" is sent as AB%2BCD. Network and HTTP
                    // errors throw and end in the catch below.
                    body = web.DownloadString(api.TrimEnd('/') + "/license/verify?license_key=" + Uri.EscapeDataString(key.Trim()));
                }
                // An empty body means the server doesn't know the key, and a data value that isn't
                // an object also gives null and the not-found message.
                var data = string.IsNullOrWhiteSpace(body) ? null : new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body)?["data"] as Dictionary<string, object>;
                if (data == null) { msg = "License key not found."; return false; }
                // Only a JSON true passes: a missing field, false, or the string "true" is
                // refused.
                if (!(data.TryGetValue("enabled", out object enabled) && enabled is bool on && on)) { msg = "This license key is disabled."; return false; }
                // The comparison ignores case and the entered email's surrounding spaces. A
                // missing or non-string buyer_email never matches, because the entered email isn't
                // blank.
                if (!string.Equals(data.TryGetValue("buyer_email", out object buyer) ? buyer as string : null, email.Trim(), StringComparison.OrdinalIgnoreCase))
                { msg = "This license key belongs to another email."; return false; }
                // The licence is saved locally only after all three checks pass.
                info = ActivateOffline(email, key);
                msg = "PRO activated online.";
                return true;
            }
            catch (Exception ex) { msg = "Online activation failed: " + ex.Message; return false; }
        }

        /// <summary>
        /// A Payhip-style test key derived from the email. It is no licence: only Payhip's server
        /// can accept a key, and IsValidLicenseKey refuses it.
        /// </summary>
        public static string GeneratePayhipKey(string email)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant()));
                // Five groups of five characters are built from the first 25 hash bytes, each byte
                // mod 32 picking from a 32-character alphabet that lacks I, O, 0 and 1. The email
                // is trimmed and lowercased first, so spacing and case don't change the key.
                return string.Join("-", Enumerable.Range(0, 5).Select(g => new string(Enumerable.Range(0, 5).Select(i => chars[hash[g * 5 + i] % chars.Length]).ToArray())));
            }
        }
    }
}
