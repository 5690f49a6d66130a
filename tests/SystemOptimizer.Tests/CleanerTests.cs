/*
 * Exercises the file side of SystemServices against real folders: size formatting, cleaning temp
 * and browser-cache files, listing and deleting large files, duplicate-name hints, and the full
 * scan with its HTML report. Each test creates files with the inherited MakeFile helper, checks
 * the measured sizes and counts, then removes what it made. Tests that total junk clean it first
 * so leftovers don't change the expected sums.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SystemOptimizerV8.Tests
{
    public class CleanerTests : ScratchTest
    {
        /// <summary>
        /// Same path as the Chrome entry in PrivacyFolders, so files placed here count as privacy
        /// data.
        /// </summary>
        private static string ChromeCache { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default", "Cache"); } }

        [Fact]
        public void FormatSizeUsesBytesKilobytesMegabytesAndGigabytes()
        {
            // One case per unit: 1536 / 1024 = 1.5 KB, exactly 100 MiB is 100.0 MB, and 5.2 GiB
            // formats back as 5.2 GB.
            Assert.Equal("1023 B", SystemServices.FormatSize(1023));
            Assert.Equal("1.5 KB", SystemServices.FormatSize(1536));
            Assert.Equal("100.0 MB", SystemServices.FormatSize(100L * 1024 * 1024));
            Assert.Equal("5.2 GB", SystemServices.FormatSize((long)(5.2 * 1024 * 1024 * 1024)));
        }

        [Fact]
        public void JunkIsMeasuredThenCleanedWithItsEmptiedFolders()
        {
            // Empties temp first so that only the files made below are measured.
            SystemServices.CleanJunk();
            MakeFile(Path.Combine(Path.GetTempPath(), "a.tmp"), 1000);
            MakeFile(Path.Combine(Path.GetTempPath(), "cache", "deep", "b.tmp"), 2000);
            string outside = MakeFile(Path.Combine(Home, "kept", "photo.jpg"), 5000);
            // Puts a symbolic link inside temp that points to a folder outside it, using ln, so
            // this test needs a Unix-like host.
            Process.Start("ln", "-s \"" + Path.GetDirectoryName(outside) + "\" \"" + Path.Combine(Path.GetTempPath(), "link") + "\"").WaitForExit();
            // 1000 + 2000 bytes; the 5000-byte file behind the link isn't counted because links
            // aren't followed.
            Assert.Equal(3000, SystemServices.GetJunkSize());
            Assert.Equal(2, SystemServices.CleanJunk());
            Assert.Equal(0, SystemServices.GetJunkSize());
            // cache\deep is emptied and removed bottom-up, and cache goes with it.
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "cache")));
            Assert.True(File.Exists(outside));
        }

        [Fact]
        public void BrowserCacheIsMeasuredThenCleaned()
        {
            MakeFile(Path.Combine(ChromeCache, "data_1"), 4096);
            Assert.Equal(4096, SystemServices.GetPrivacySize());
            Assert.Equal(1, SystemServices.CleanPrivacy());
            Assert.Equal(0, SystemServices.GetPrivacySize());
            // The top cache folder itself is kept.
            Assert.True(Directory.Exists(ChromeCache));
        }

        [Fact]
        public void LargeFilesAreListedOnceLargestFirstAndDeletedByTheirRow()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Files one byte under the threshold, exactly at it, and three times it: only the last
            // two are listed, largest first.
            string small = MakeFile(Path.Combine(desktop, "small.bin"), 100L * 1024 * 1024 - 1);
            string large = MakeFile(Path.Combine(desktop, "large.bin"), 100L * 1024 * 1024);
            string larger = MakeFile(Path.Combine(Home, "Downloads", "larger.bin"), 300L * 1024 * 1024);
            Assert.Equal(new[] { "300.0 MB | " + larger, "100.0 MB | " + large }, SystemServices.GetLargeFiles());

            string msg;
            // A row without the " | " separator yields no path and the select-first message.
            Assert.False(SystemServices.DeleteLargeFileRow("Large file scan: Desktop, Documents and Downloads.", out msg));
            Assert.Contains("Select", msg);
            // Row 0 is the largest file, so larger.bin is the one deleted.
            Assert.True(SystemServices.DeleteLargeFileRow(SystemServices.GetLargeFiles()[0], out msg));
            Assert.False(File.Exists(larger));
            Assert.Contains(larger, msg);
            File.Delete(large); File.Delete(small);
        }

        [Fact]
        public void DuplicateNamesAcrossFoldersAreHintedIgnoringCase()
        {
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            MakeFile(Path.Combine(docs, "dup", "one", "Invoice.pdf"), 10);
            MakeFile(Path.Combine(docs, "dup", "two", "invoice.PDF"), 10);
            MakeFile(Path.Combine(docs, "dup", "two", "unique.txt"), 10);
            // Invoice.pdf and invoice.PDF match ignoring case across two folders, while
            // unique.txt, found once, gets no hint.
            string hint = SystemServices.GetDuplicateHints().Single(h => h.StartsWith("Invoice.pdf", StringComparison.OrdinalIgnoreCase));
            Assert.Contains("2 copies", hint);
            Assert.Contains(Path.Combine(docs, "dup", "one"), hint);
            Assert.Contains(Path.Combine(docs, "dup", "two"), hint);
            Assert.DoesNotContain(SystemServices.GetDuplicateHints(), h => h.StartsWith("unique.txt"));
            Directory.Delete(Path.Combine(docs, "dup"), true);
        }

        [Fact]
        public void FullScanCountsWhatIsThereAndTheReportShowsIt()
        {
            SystemServices.CleanJunk();
            SystemServices.CleanPrivacy();
            MakeFile(Path.Combine(Path.GetTempPath(), "j1.tmp"), 500);
            MakeFile(Path.Combine(Path.GetTempPath(), "sub", "j2.tmp"), 700);
            MakeFile(Path.Combine(ChromeCache, "c1"), 300);
            string big = MakeFile(Path.Combine(Home, "Desktop", "big.bin"), 120L * 1024 * 1024);

            // Junk is 500 + 700 = 1200 bytes in two files and privacy is one 300-byte file. The
            // other figures are compared with the listing methods because the machine's own files
            // affect them.
            ScanSummary s = SystemServices.FullScan();
            Assert.Equal(1200, s.JunkSize);
            Assert.Equal(2, s.JunkItems);
            Assert.Equal(300, s.PrivacySize);
            Assert.Equal(1, s.PrivacyItems);
            Assert.Equal(SystemServices.GetLargeFiles().Count, s.LargeFiles);
            Assert.True(s.LargeFiles >= 1);
            Assert.Equal(SystemServices.GetDuplicateHints().Count, s.Duplicates);
            Assert.Equal(SystemServices.GetStartupItems().Count(i => i.Enabled), s.StartupItems);

            string html = File.ReadAllText(ReportService.CreateHtmlReport(s));
            // The report is expected to show 1200 bytes as 1.2 KB and 300 bytes as 300 B.
            Assert.Contains("Junk: 1.2 KB / Items: 2", html);
            Assert.Contains("Privacy: 300 B / Items: 1", html);
            Assert.Contains("Large Files: " + s.LargeFiles + " ", html);
            File.Delete(big);
        }
    }
}
