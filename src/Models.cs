/*
 * Plain data holders for scan totals, startup entries, installed apps and license details; only
 * the startup and app types format themselves for display, and only the license type derives a
 * value.
 */
using System;

namespace SystemOptimizerV8
{
    public class ScanSummary
    {
        public long JunkSize; public int JunkItems;
        public long PrivacySize; public int PrivacyItems;
        public int RegistryIssues; public int StartupItems; public int LargeFiles; public int Duplicates;
    }

    public class StartupItem
    {
        public string Name = "";
        public string Command = "";
        public string Hive = "";
        public bool Enabled = true;
        /// <summary>
        /// Produces text such as "Updater - Disabled [HKCU]", with Hive printed as stored.
        /// </summary>
        public override string ToString() { return Name + " - " + (Enabled ? "Enabled" : "Disabled") + " [" + Hive + "]"; }
    }

    public class InstalledApp
    {
        public string Name = "";
        public string UninstallString = "";
        public override string ToString() { return Name; }
    }

    public class LicenseInfo
    {
        public string Email = "";
        public string Key = "";
        public DateTime ExpiresAt;
        /// <summary>
        /// True only when Key has non-whitespace text and local now is not after ExpiresAt; an
        /// unset ExpiresAt is DateTime.MinValue, so the license then reads inactive.
        /// </summary>
        public bool Active { get { return !string.IsNullOrWhiteSpace(Key) && DateTime.Now <= ExpiresAt; } }
    }
}
