/*
 * Tests registry-backed features against real keys in the scratch registry: finding and fixing
 * broken Run entries, disabling and re-enabling a startup value, and listing and launching
 * uninstall entries. Each test writes its own values into the Run or Uninstall keys of HKCU and
 * HKLM and calls SystemServices. It then checks both the returned result and the registry state
 * left behind, and deletes the keys at the end so the next test starts empty. The uninstall test
 * writes a shell script and runs chmod on it, so it needs a Unix-like system.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace SystemOptimizerV8.Tests
{
    public class RegistryTests : ScratchTest
    {
        private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string Uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        [Fact]
        public void SafeFixRemovesOnlyBrokenCurrentUserRunValues()
        {
            // The folder name contains a space and the value has a trailing argument, so the path
            // must be parsed without treating " --tray" as part of the file.
            string working = MakeFile(Path.Combine(Home, "apps", "Working App", "working.exe"), 10);
            string gone = Path.Combine(Home, "apps", "gone.exe");
            using (RegistryKey cu = Registry.CurrentUser.CreateSubKey(Run))
            {
                cu.SetValue("Working", working + " --tray");
                cu.SetValue("Broken", gone + " --tray");
                // A bare file name with no folder must not be reported as broken.
                cu.SetValue("BareName", "ctfmon.exe");
            }
            using (RegistryKey lm = Registry.LocalMachine.CreateSubKey(Run)) lm.SetValue("BrokenMachine", "\"" + gone + "\"");

            var issues = SystemServices.ScanRegistryIssues();
            // Only the two values pointing at the missing file count; Working and BareName are not
            // reported.
            Assert.Equal(2, issues.Count);
            Assert.Contains(issues, i => i.Contains("Broken [HKCU]"));
            Assert.Contains(issues, i => i.Contains("BrokenMachine [HKLM]"));
            Assert.Equal(2, SystemServices.FullScan().RegistryIssues);

            // The safe fix removes only the HKCU value and returns 1, leaving the HKLM value in
            // place, as the checks below confirm.
            Assert.Equal(1, SystemServices.FixRegistrySafe());
            using (RegistryKey cu = Registry.CurrentUser.OpenSubKey(Run))
                Assert.Equal(new[] { "BareName", "Working" }, cu.GetValueNames().OrderBy(n => n));
            using (RegistryKey lm = Registry.LocalMachine.OpenSubKey(Run, true))
            {
                Assert.NotNull(lm.GetValue("BrokenMachine"));
                // The test removes the HKLM value itself so that the next scan finds nothing.
                lm.DeleteValue("BrokenMachine");
            }
            // When nothing is found, the scan returns a single message line rather than an empty
            // list.
            Assert.Equal(new[] { "No registry issues found." }, SystemServices.ScanRegistryIssues());
            Registry.CurrentUser.DeleteSubKeyTree(Run);
        }

        [Fact]
        public void StartupValueIsDisabledAndEnabledAgainUnchanged()
        {
            // The ExpandString value with %HOME% checks that re-enabling keeps both the value kind
            // and the unexpanded text.
            using (RegistryKey cu = Registry.CurrentUser.CreateSubKey(Run)) cu.SetValue("Updater", "%HOME%\\updater.exe /quiet", RegistryValueKind.ExpandString);
            StartupItem item = SystemServices.GetStartupItems().Single(i => i.Name == "Updater");
            Assert.True(item.Enabled);
            Assert.Equal("HKCU", item.Hive);

            string msg;
            Assert.True(SystemServices.DisableStartup(item, out msg));
            Assert.Contains("disabled", msg);
            StartupItem disabled = SystemServices.GetStartupItems().Single(i => i.Name == "Updater");
            Assert.False(disabled.Enabled);
            // Disabling an item that is already disabled must fail.
            Assert.False(SystemServices.DisableStartup(item, out msg));
            // Disabled startup values are not counted by FullScan.
            Assert.Equal(0, SystemServices.FullScan().StartupItems);

            // Re-enabling uses the item read back after disabling, not the original item.
            Assert.True(SystemServices.EnableStartup(disabled, out msg));
            Assert.True(SystemServices.GetStartupItems().Single(i => i.Name == "Updater").Enabled);
            using (RegistryKey cu = Registry.CurrentUser.OpenSubKey(Run))
            {
                Assert.Equal(RegistryValueKind.ExpandString, cu.GetValueKind("Updater"));
                // DoNotExpandEnvironmentNames returns the raw text; without it, GetValue would
                // expand %HOME%.
                Assert.Equal("%HOME%\\updater.exe /quiet", cu.GetValue("Updater", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
            }
            Registry.CurrentUser.DeleteSubKeyTree(Run);
        }

        [Fact]
        public void UninstallEntriesAreListedOnceAndTheirUninstallerStarted()
        {
            string marker = Path.Combine(Home, "uninstalled.txt");
            string script = Path.Combine(Home, "Tool Kit", "uninstall.sh");
            Directory.CreateDirectory(Path.GetDirectoryName(script));
            // The script writes its first argument to the marker file, which records what
            // arguments the uninstaller received.
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > \"" + marker + "\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            // The same ToolKit key in both hives, plus an Update1 entry with no DisplayName, must
            // still produce exactly one listed app.
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
                using (RegistryKey app = hive.CreateSubKey(Uninstall + @"\ToolKit"))
                {
                    app.SetValue("DisplayName", "Tool Kit");
                    app.SetValue("UninstallString", "\"" + script + "\" /S");
                }
            using (RegistryKey noName = Registry.CurrentUser.CreateSubKey(Uninstall + @"\Update1")) noName.SetValue("UninstallString", "\"" + script + "\"");

            InstalledApp tool = Assert.Single(SystemServices.GetInstalledApps());
            Assert.Equal("Tool Kit", tool.Name);
            string msg;
            Assert.True(SystemServices.RunUninstaller(tool, out msg));
            // The uninstaller runs in the background, so the test polls for the marker for up to
            // 100 × 100 ms = 10 s, then waits 200 ms more for the write to finish.
            for (int i = 0; i < 100 && !File.Exists(marker); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            // The "/S" after the quoted path must reach the script as its argument.
            Assert.Equal("/S", File.ReadAllText(marker).Trim());

            // A missing uninstaller must return false, with a message that names the app.
            Assert.False(SystemServices.RunUninstaller(new InstalledApp { Name = "Gone", UninstallString = "\"" + Path.Combine(Home, "gone", "un.exe") + "\"" }, out msg));
            Assert.Contains("Gone", msg);
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall);
            Registry.CurrentUser.DeleteSubKeyTree(Uninstall);
        }
    }
}
