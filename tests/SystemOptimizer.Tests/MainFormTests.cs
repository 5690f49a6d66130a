/*
 * Drives the main window through reflection to check its start-up layout, the dashboard scan, a
 * feature page, the settings and support pages, the licence display and the crash log. Each test
 * builds a MainForm and calls its private handlers by name with Call. It reads private fields with
 * Field and searches the whole nested control tree with All. Expected values are taken from
 * SystemServices itself, so the checks do not depend on the machine the tests run on.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SystemOptimizerV8.Tests
{
    public class MainFormTests : ScratchTest
    {
        [Fact]
        public void StartBuildsTheFullWindowWithTheComputedSystemCard()
        {
            using (var form = new MainForm())
            {
                Assert.Equal("System Optimizer PRO v10 Commercial", form.Text);
                var texts = All(form).Select(c => c.Text).ToList();
                Assert.Contains("Upgrade to PRO", texts);
                Assert.Contains("Settings", texts);
                // Single requires exactly one control whose text starts with "System" followed by
                // a newline, so a missing or duplicated system card fails here.
                string card = texts.Single(t => t.StartsWith("System\n"));
                // Adding "\n" to the card lets its last line match too, so each value must appear
                // as a whole line of the card, not as part of one.
                foreach (string value in new[] { SystemServices.GetOS(), SystemServices.GetCpu(), SystemServices.GetMemory(), SystemServices.GetStorage() })
                    Assert.Contains("\n" + value + "\n", card + "\n");
            }
        }

        [Fact]
        public void DashboardScanShowsTheFullScanAndOffersActivation()
        {
            // This 3000-byte file under the temp folder's scan subfolder gives the scan something
            // to find, which the JunkItems check below depends on.
            MakeFile(Path.Combine(Path.GetTempPath(), "scan", "junk.tmp"), 3000);
            using (var form = new MainForm())
            {
                Call(form, "StartScan", null, EventArgs.Empty);
                // The timer handler is called directly; the test relies on 25 ticks being enough
                // for the scan to finish and set lastSummary.
                for (int i = 0; i < 25; i++) Call(form, "ScanTick", null, EventArgs.Empty);
                ScanSummary summary = Field<ScanSummary>(form, "lastSummary");
                Assert.True(summary.JunkItems >= 1);
                // The issues label must show the sum of the three counts; for example, 2 junk
                // items, 0 privacy items and 1 registry issue must read "3".
                Assert.Equal((summary.JunkItems + summary.PrivacyItems + summary.RegistryIssues).ToString(), Field<Label>(form, "issuesLabel").Text);
                Assert.Equal("Needs Cleaning", Field<Label>(form, "stateLabel").Text);
                Assert.Equal("Activate", Field<Button>(form, "cleanAllButton").Text);
            }
        }

        [Fact]
        public void ScanNowFillsTheModuleListFromTheServices()
        {
            // 150 * 1024 * 1024 bytes must be listed as "150.0 MB", so the list counts a megabyte
            // as 1024 * 1024 bytes.
            string big = MakeFile(Path.Combine(Home, "Downloads", "movie.iso"), 150L * 1024 * 1024);
            using (var form = new MainForm())
            {
                Call(form, "ShowFeature", "Large File Finder");
                // OnClick is protected on Button, and Call finds it because it searches non-public
                // instance methods.
                Call(All(form).OfType<Button>().Single(b => b.Text == "Scan Now"), "OnClick", EventArgs.Empty);
                ListBox list = All(form).OfType<ListBox>().Single();
                Assert.Contains("150.0 MB | " + big, list.Items.Cast<object>().Select(i => i.ToString()));
                Assert.Contains("Activate to Delete", All(form).Select(c => c.Text));
            }
            // The large file is removed only after the form is disposed.
            File.Delete(big);
        }

        [Fact]
        public void SettingsShowTheAdminModeAndSupportTheContact()
        {
            using (var form = new MainForm())
            {
                Call(form, "ShowSettings");
                // The expected text follows IsAdmin, so the test passes whether or not the process
                // is elevated.
                string expected = "Admin mode: " + (SystemServices.IsAdmin() ? "Enabled" : "Not running as admin");
                Assert.Contains(All(form), c => c.Text.Contains(expected));
                Call(form, "ShowSupport");
                Assert.Contains(All(form), c => c.Text.Contains("Email: support@vendor.example"));
            }
        }

        [Fact]
        public void ActiveLicenceUnlocksTheCardsAndShowsOnTheUpgradePage()
        {
            // The finally block deletes LicenseFile, so later tests start with no licence.
            LicenseInfo licence = SystemServices.ActivateOffline("buyer@example.com", "KEY");
            try
            {
                using (var form = new MainForm())
                {
                    // Status labels are picked out by their Y position of 200, and their Tag holds
                    // the card name, giving lines such as "Name: Pending".
                    var statuses = All(form).OfType<Label>().Where(l => l.Location.Y == 200).Select(l => l.Tag + ": " + l.Text).ToList();
                    // Nothing was cleaned yet: every card, the four cleaners too, waits.
                    Assert.Equal(9, statuses.Count);
                    Assert.All(statuses, s => Assert.EndsWith(": Pending", s));
                    Call(form, "ShowUpgrade");
                    Assert.Contains("PRO License Active", All(form).Select(c => c.Text));
                    Assert.Contains(All(form), c => c.Text.Contains("Expires: " + licence.ExpiresAt.ToString("dd MMM yyyy")));
                }
            }
            finally { File.Delete(LicenseFile); }
        }

        [Fact]
        public void CrashLogIsAppendedOnTheDesktop()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            // Log is a private static method on Program, so it can only be reached through
            // reflection.
            MethodInfo log = typeof(MainForm).Assembly.GetType("SystemOptimizerV8.Program").GetMethod("Log", BindingFlags.NonPublic | BindingFlags.Static);
            log.Invoke(null, new object[] { new InvalidOperationException("first failure") });
            log.Invoke(null, new object[] { new InvalidOperationException("second failure") });
            // Both messages must be in the same file, which shows that Log appends to it rather
            // than replacing it.
            string text = File.ReadAllText(Path.Combine(desktop, "SystemOptimizer_CrashLog.txt"));
            Assert.Contains("first failure", text);
            Assert.Contains("second failure", text);
        }
    }
}
