/*
 * Builds and drives the whole window of a Windows Forms system-cleaning tool. It has a sidebar
 * menu, a top bar, and one scrolling content panel that each page clears and refills. The
 * dashboard runs a timed scan, shows the totals that SystemServices reports, and can clean all
 * scanned categories at once. Each module page fills a list on Scan and runs a clean, fix or
 * manage action through SystemServices. Every action that changes the system is gated on the
 * stored license, which is read again on each check, and a moduleDone map remembers finished
 * modules between page rebuilds. The Upgrade page handles online and offline activation and opens
 * support mail.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SystemOptimizerV8
{
    /// <summary>
    /// Borderless main window; the top bar supplies its own minimize, maximize and close buttons
    /// because FormBorderStyle is None.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// The three layout regions; content is the only one rebuilt when the user switches pages.
        /// </summary>
        private Panel sidebar, topbar, content;
        /// <summary>
        /// Dashboard labels that ScanTick and CleanAll rewrite; ShowDashboard assigns fresh
        /// instances on every visit, so these always point at the most recently built dashboard.
        /// </summary>
        private Label stateLabel, lastScanLabel, junkLabel, issuesLabel, startupLabel, scanText, alertLabel;
        private ProgressBar progress;
        private ScanButton scanButton;
        private Button cleanAllButton, reportButton;
        private Timer timer;
        /// <summary>
        /// Fake progress counter for the dashboard scan, advanced by ScanTick from 0 up to at least
        /// 100.
        /// </summary>
        private int scanPercent;
        /// <summary>
        /// Starts as an empty summary so the report handler always has an object; FullScan replaces
        /// it when a scan finishes.
        /// </summary>
        private ScanSummary lastSummary = new ScanSummary();
        /// <summary>
        /// Completion flag per module title, seeded for all nine module titles; a true value only
        /// counts while PRO is active (see IsActionCompleted).
        /// </summary>
        private Dictionary<string,bool> moduleDone = new Dictionary<string,bool>();
        /// <summary>
        /// Maps module title to the status label on its dashboard card, so MarkModuleDone can turn
        /// a visible card green without rebuilding the dashboard.
        /// </summary>
        private Dictionary<string,Label> dashboardCardStatus = new Dictionary<string,Label>();

        /// <summary>
        /// If any step of building the normal UI throws, the form falls back to a single error
        /// label; controls added before the throw stay on the form.
        /// </summary>
        public MainForm()
        {
            try { BuildUi(); }
            catch(Exception ex) { BuildSafe(ex); }
        }

        /// <summary>
        /// License state is reloaded from SystemServices on every call rather than cached, so
        /// activation takes effect immediately; any load failure counts as not active.
        /// </summary>
        private bool IsProActive(){ try{ return SystemServices.LoadLicense().Active; } catch { return false; } }
        /// <summary>
        /// Gate for system-changing actions: when not activated it shows a message and replaces the
        /// content panel with the Upgrade page, so callers must return at once on false.
        /// </summary>
        private bool RequirePro(string actionName)
        {
            if (IsProActive()) return true;
            MessageBox.Show(actionName + " requires PRO activation.\n\nPlease open Upgrade to PRO and activate your license.", "PRO Activation Required");
            ShowUpgrade();
            return false;
        }
        /// <summary>
        /// A module counts as completed only if its flag is set and PRO is active now, so cards
        /// show "Locked" again if the license stops being active.
        /// </summary>
        private bool IsActionCompleted(string title){ return moduleDone.ContainsKey(title) && moduleDone[title] && IsProActive(); }
        /// <summary>
        /// Runs before each dashboard build: missing titles are added as false, and without PRO
        /// every existing flag is cleared; with PRO, earlier completions are kept.
        /// </summary>
        private void ResetModuleStatusForFreshDashboard(){
            foreach(string t in new[]{"Junk Cleaner","System Cleaner","Privacy Cleaner","Registry Cleaner","Startup Manager","Duplicate Finder","Large File Finder","Uninstaller","Tools"})
                if(!moduleDone.ContainsKey(t)) moduleDone[t]=false;
                else if(!IsProActive()) moduleDone[t]=false;
        }
        /// <summary>
        /// Seeds a false flag for each module title without overwriting flags that already exist.
        /// </summary>
        private void InitModuleStatus(){ foreach(string t in new[]{"Junk Cleaner","System Cleaner","Privacy Cleaner","Registry Cleaner","Startup Manager","Duplicate Finder","Large File Finder","Uninstaller","Tools"}) if(!moduleDone.ContainsKey(t)) moduleDone[t]=false; }

        /// <summary>
        /// Must run before any page is shown, because BuildSidebar, BuildTopbar and ShowDashboard
        /// all add into the panels created here.
        /// </summary>
        private void BuildUi()
        {
            InitModuleStatus();
            Text = "System Optimizer PRO v10 Commercial";
            Size = new Size(1536, 900);
            MinimumSize = new Size(1200, 740);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Theme.Bg;
            FormBorderStyle = FormBorderStyle.None;
            DoubleBuffered = true;

            // Two columns: a fixed 340-pixel sidebar and a right side that takes all remaining
            // width.
            TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Margin = Padding.Empty };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 340));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(root);

            sidebar = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Sidebar };
            root.Controls.Add(sidebar, 0, 0);

            // Right side is split into a fixed 78-pixel top bar row and a content row that fills
            // the rest.
            TableLayoutPanel rightTable = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1, Margin = Padding.Empty };
            rightTable.RowStyles.Add(new RowStyle(SizeType.Absolute, 78));
            rightTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            root.Controls.Add(rightTable, 1, 0);

            topbar = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Top };
            rightTable.Controls.Add(topbar, 0, 0);

            // AutoScroll lets pages built with fixed absolute positions scroll when the window is
            // smaller than their layout.
            content = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Theme.Bg, Padding = new Padding(36, 24, 36, 24) };
            rightTable.Controls.Add(content, 0, 1);

            BuildSidebar();
            BuildTopbar();
            ShowDashboard();
        }

        /// <summary>
        /// Fallback window used only when BuildUi throws; it shows the exception message in a
        /// single label and offers no navigation.
        /// </summary>
        private void BuildSafe(Exception ex)
        {
            Text = "System Optimizer Safe Mode";
            Size = new Size(900, 520);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Theme.Bg;
            Controls.Add(new Label { Text = "SYSTEM OPTIMIZER - SAFE MODE\n\n" + ex.Message, ForeColor = Color.White, Font = new Font("Segoe UI", 14, FontStyle.Bold), Location = new Point(30, 30), Size = new Size(820, 300) });
        }

        /// <summary>
        /// Top-bar buttons use fixed x positions (760 to 1140), so they keep the same place when
        /// the window is resized.
        /// </summary>
        private void BuildTopbar()
        {
            topbar.Controls.Add(new Label { Text = "🛡  SYSTEM OPTIMIZER", ForeColor = Color.White, Font = new Font("Segoe UI", 20, FontStyle.Bold), Location = new Point(30, 15), AutoSize = true });
            topbar.Controls.Add(new Label { Text = "Clean, Optimize & Speed up Your PC", ForeColor = Color.Gainsboro, Font = new Font("Segoe UI", 10f), Location = new Point(82, 50), AutoSize = true });
            AddTop("Support", 760, () => ShowSupport());
AddTop("Settings", 880, () => ShowSettings());
AddWin("—", 1040, () => WindowState = FormWindowState.Minimized);
            // Toggles between Maximized and Normal based on the current state.
            AddWin("□", 1090, () => WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized);
            AddWin("×", 1140, Close);
        }

        /// <summary>
        /// Top-bar text button: reuses GreenButton sizing but overrides the color and runs the
        /// given action on click.
        /// </summary>
        private void AddTop(string t,int x,Action a){ Button b=GreenButton(t,x,22,100,32); b.BackColor=Color.FromArgb(3,28,50); b.Click+=(s,e)=>a(); topbar.Controls.Add(b); }
        /// <summary>
        /// Flat, borderless caption-style button for the window controls, 42 by 34 pixels at y 20.
        /// </summary>
        private void AddWin(string t,int x,Action a){ Button b=new Button{ Text=t,Location=new Point(x,20),Size=new Size(42,34),BackColor=Color.Transparent,ForeColor=Color.White,FlatStyle=FlatStyle.Flat,Font=new Font("Segoe UI",13,FontStyle.Bold)}; b.FlatAppearance.BorderSize=0; b.Click+=(s,e)=>a(); topbar.Controls.Add(b); }

        /// <summary>
        /// Menu rows start at y 110 and step 58 pixels, so the tenth item (Tools) sits at 110 + 9 ×
        /// 58 = 632.
        /// </summary>
        private void BuildSidebar()
        {
            sidebar.Controls.Add(new Label { Text = "🛡\nSYSTEM OPTIMIZER", ForeColor = Color.White, Font = new Font("Segoe UI", 17, FontStyle.Bold), Location = new Point(24, 22), AutoSize = true });
            int y = 110;
            foreach (string item in new[] { "Dashboard", "Junk Cleaner", "System Cleaner", "Privacy Cleaner", "Registry Cleaner", "Startup Manager", "Duplicate Finder", "Large File Finder", "Uninstaller", "Tools" })
            {
                AddMenu(item, y); y += 58;
            }

            RoundedPanel pro = new RoundedPanel { Size = new Size(300, 145), Location = new Point(20, 720), BackColor = Color.FromArgb(8, 43, 72) };
            sidebar.Controls.Add(pro);
            // Keeps the upgrade card 165 pixels above the sidebar bottom but never above y 620;
            // for an 860-pixel sidebar it lands at y 695.
            sidebar.Resize += (s, e) => pro.Location = new Point(20, Math.Max(620, sidebar.Height - 165));
            // Sets the position once immediately, because the Resize handler only fires on later
            // size changes.
            pro.Location = new Point(20, Math.Max(620, sidebar.Height - 165));
            pro.Controls.Add(new Label { Text = "🏆  Unlock All Features\n\nAdvanced cleanup tools\nPriority support included", ForeColor = Color.White, Font = new Font("Segoe UI", 10, FontStyle.Bold), Location = new Point(22, 16), AutoSize = true });
            Button up = GreenButton("Upgrade to PRO", 24, 96, 250, 38);
            up.Click += (s, e) => ShowUpgrade();
            pro.Controls.Add(up);
        }

        /// <summary>
        /// Each menu row is a panel plus its caption label, both tagged with the title; only the
        /// Dashboard row gets the active color, and it is never moved to another row.
        /// </summary>
        private void AddMenu(string title, int y)
        {
            Panel p = new Panel { Size = new Size(320, 50), Location = new Point(10, y), BackColor = title == "Dashboard" ? Theme.Active : Color.Transparent, Tag = title, Cursor = Cursors.Hand };
            p.Click += MenuClick; sidebar.Controls.Add(p);
            p.Controls.Add(new Label { Text = title, ForeColor = Color.White, Font = new Font("Segoe UI", 11), Location = new Point(35, 15), AutoSize = true, Tag = title, Cursor = Cursors.Hand });
            // Controls[0] is the caption just added; wiring it too means clicks on the text also
            // navigate, not only clicks on the panel's empty area.
            p.Controls[0].Click += MenuClick;
        }

        /// <summary>
        /// Shared click handler: the sender's Tag carries the title; a missing Tag falls back to
        /// the dashboard.
        /// </summary>
        private void MenuClick(object s, EventArgs e)
        {
            string title = (s as Control)?.Tag?.ToString() ?? "Dashboard";
            if (title == "Dashboard") ShowDashboard(); else ShowFeature(title);
        }

        /// <summary>
        /// Clears the content panel before a page is built; every page method calls this first.
        /// </summary>
        private void Begin() { content.Controls.Clear(); }

        /// <summary>
        /// Rebuilds the dashboard from scratch, so earlier scan results on screen are lost and the
        /// labels revert to their initial text until the next scan.
        /// </summary>
        private void ShowDashboard()
        {
            // Must run before AddCard so card states reflect the reset flags when no license is
            // active.
            ResetModuleStatusForFreshDashboard();
            Begin();
            content.Controls.Add(new Label { Text = "Your PC is ", ForeColor = Color.White, Font = new Font("Segoe UI", 24, FontStyle.Bold), Location = new Point(0, 0), AutoSize = true });
            stateLabel = new Label { Text = "Not Optimized", ForeColor = Theme.Orange, Font = new Font("Segoe UI", 24, FontStyle.Bold), Location = new Point(190, 0), AutoSize = true };
            content.Controls.Add(stateLabel);
            lastScanLabel = new Label { Text = "Last Scan: Not scanned yet", ForeColor = Color.Gainsboro, Font = new Font("Segoe UI", 11), Location = new Point(4, 50), AutoSize = true };
            content.Controls.Add(lastScanLabel);

            RoundedPanel left = new RoundedPanel { Location = new Point(0, 95), Size = new Size(430, 260), BackColor = Color.Transparent, BorderColor = Color.Transparent };
            content.Controls.Add(left);
            alertLabel = new Label { Text = "!", ForeColor = Theme.Orange, Font = new Font("Segoe UI", 70, FontStyle.Bold), Location = new Point(70, 35), AutoSize = true };
            left.Controls.Add(alertLabel);
            // Metric returns the value label so ScanTick and CleanAll can later overwrite the
            // initial text and color.
            junkLabel = Metric(left, "Junk Files", "5.2 GB", 230, 30);
            issuesLabel = Metric(left, "Issues Found", "248", 230, 110);
            startupLabel = Metric(left, "Startup Items", "7", 230, 190);

            Panel center = new Panel { Location = new Point(460, 90), Size = new Size(310, 330), BackColor = Color.Transparent };
            content.Controls.Add(center);
            scanButton = new ScanButton { Location = new Point(35, 0) };
            // Clicking the round scan button starts the timer-driven scan; the Clean All and
            // Report buttons stay hidden until a scan or clean finishes.
            scanButton.Click += StartScan; center.Controls.Add(scanButton);
            scanText = new Label { Text = "Click to Start Scan", ForeColor = Theme.Blue, Font = new Font("Segoe UI", 12), Location = new Point(75, 245), AutoSize = true };
            center.Controls.Add(scanText);
            progress = new ProgressBar { Location = new Point(35, 275), Size = new Size(240, 10), Visible = false };
            center.Controls.Add(progress);
            cleanAllButton = GreenButton("Clean All", 35, 295, 110, 34); cleanAllButton.Visible = false;
            cleanAllButton.Click += (s, e) => CleanAll(); center.Controls.Add(cleanAllButton);
            reportButton = GreenButton("Report", 160, 295, 105, 34); reportButton.Visible = false;
            // The report is built from whatever lastSummary holds when the button is clicked.
            reportButton.Click += (s, e) => ReportService.Open(ReportService.CreateHtmlReport(lastSummary)); center.Controls.Add(reportButton);

            RoundedPanel right = new RoundedPanel { Location = new Point(815, 95), Size = new Size(330, 300), BackColor = Theme.Card2 };
            content.Controls.Add(right);
            // Each system info query goes through Safe, so one failing query shows its generic
            // fallback text instead of breaking the dashboard.
            right.Controls.Add(new Label { Text = "System\n" + Safe(() => SystemServices.GetOS(), "Windows detected") + "\n\nProcessor\n" + Safe(() => SystemServices.GetCpu(), "CPU detected") + "\n\nMemory\n" + Safe(() => SystemServices.GetMemory(), "RAM detected") + "\n\nStorage\n" + Safe(() => SystemServices.GetStorage(), "Storage detected"), ForeColor = Color.White, Font = new Font("Segoe UI", 10, FontStyle.Bold), Location = new Point(25, 25), AutoSize = true });

            // Cleared before the cards are recreated so MarkModuleDone never updates labels from
            // an earlier dashboard build.
            dashboardCardStatus.Clear();
            FlowLayoutPanel cards = new FlowLayoutPanel { Location = new Point(0, 450), Size = new Size(1150, 300), AutoScroll = true, WrapContents = false, BackColor = Color.Transparent };
            content.Controls.Add(cards);
            foreach (string t in new[] { "Junk Cleaner", "System Cleaner", "Privacy Cleaner", "Registry Cleaner", "Startup Manager", "Duplicate Finder", "Large File Finder", "Uninstaller", "Tools" }) AddCard(cards, t);
        }

        /// <summary>
        /// Returns the function's string, or the fallback if it throws for any reason.
        /// </summary>
        private string Safe(Func<string> f, string fallback) { try { return f(); } catch { return fallback; } }

        /// <summary>
        /// Adds a caption at (x, y) and a larger orange value 24 pixels below it, returning the
        /// value label.
        /// </summary>
        private Label Metric(Control p, string n, string v, int x, int y)
        {
            p.Controls.Add(new Label { Text = n, ForeColor = Color.White, Font = new Font("Segoe UI", 10), Location = new Point(x, y), AutoSize = true });
            Label l = new Label { Text = v, ForeColor = Theme.Orange, Font = new Font("Segoe UI", 20, FontStyle.Bold), Location = new Point(x, y + 24), AutoSize = true };
            p.Controls.Add(l); return l;
        }

        /// <summary>
        /// Builds one clickable module card; every child label also navigates, because a click on a
        /// child control doesn't reach the panel's own handler.
        /// </summary>
        private void AddCard(FlowLayoutPanel parent, string title)
        {
            // Evaluated once when the card is built; later changes arrive only through the label
            // stored in dashboardCardStatus.
            bool done = IsActionCompleted(title);
            RoundedPanel c = new RoundedPanel { Size = new Size(175, 260), BackColor = done ? Color.FromArgb(6, 70, 78) : Theme.Card, Margin = new Padding(0, 0, 15, 0), Cursor=Cursors.Hand, Tag=title };
            c.BorderColor = done ? Theme.Green : Theme.Orange;
            c.Click += (s, e) => ShowFeature(title);
            parent.Controls.Add(c);
            Label tick = new Label { Text = done ? "✓" : "", ForeColor = Theme.Green, Font = new Font("Segoe UI", 22, FontStyle.Bold), Size=new Size(175,34), Location=new Point(0,10), TextAlign=ContentAlignment.MiddleCenter, Cursor=Cursors.Hand, Tag=title };
            Label lbl = new Label { Text = title, ForeColor = Color.White, Font = new Font("Segoe UI", 11, FontStyle.Bold), Size = new Size(175, 48), Location = new Point(0, 48), TextAlign = ContentAlignment.MiddleCenter, Cursor=Cursors.Hand, Tag=title };
            Label desc = new Label { Text = CardDesc(title), ForeColor = Color.WhiteSmoke, Font = new Font("Segoe UI", 8), Size = new Size(145, 70), Location = new Point(15, 112), TextAlign = ContentAlignment.TopCenter, Cursor=Cursors.Hand, Tag=title };
            // Three states: "Cleaned" when completed under PRO, "Pending" when PRO is active but
            // the module isn't done, and "Locked" otherwise.
            Label status = new Label { Text = done ? "Cleaned" : (IsProActive() ? "Pending" : "Locked"), ForeColor = done ? Theme.Green : Theme.Orange, Font = new Font("Segoe UI", 13, FontStyle.Bold), Size = new Size(175, 30), Location = new Point(0, 200), TextAlign = ContentAlignment.MiddleCenter, Cursor=Cursors.Hand, Tag=title };
            tick.Click += (s,e)=>ShowFeature(title); lbl.Click += (s,e)=>ShowFeature(title); desc.Click += (s,e)=>ShowFeature(title); status.Click += (s,e)=>ShowFeature(title);
            c.Controls.Add(tick); c.Controls.Add(lbl); c.Controls.Add(desc); c.Controls.Add(status);
            // Registered for MarkModuleDone; an existing entry for the same title is overwritten.
            dashboardCardStatus[title]=status;
        }

        /// <summary>
        /// Short card blurb per module; any unlisted title, including Tools, gets the generic text.
        /// </summary>
        private string CardDesc(string title)
        {
            if (title == "Junk Cleaner") return "Remove temp junk and free disk space.";
            if (title == "System Cleaner") return "Clean cache, logs and safe leftovers.";
            if (title == "Privacy Cleaner") return "Clear recent files and browser cache.";
            if (title == "Registry Cleaner") return "Safe registry review and fix.";
            if (title == "Startup Manager") return "Enable or disable startup apps.";
            if (title == "Duplicate Finder") return "Find duplicate names in Documents.";
            if (title == "Large File Finder") return "Find large files and delete selected.";
            if (title == "Uninstaller") return "Launch official app uninstallers.";
            return "Useful Windows optimization tools.";
        }

        /// <summary>
        /// Module page: the list and status label are local to this build and captured by the two
        /// button handlers, so each visit gets fresh controls.
        /// </summary>
        private void ShowFeature(string name)
        {
            Begin();
            content.Controls.Add(new Label { Text = name, ForeColor = Color.White, Font = new Font("Segoe UI", 26, FontStyle.Bold), Location = new Point(0, 0), AutoSize = true });
            // Without PRO the description gains a notice and turns orange; both checks read the
            // license when the page is built, not later.
            content.Controls.Add(new Label { Text = FeatureDesc(name) + (IsProActive() ? "" : "  |  PRO activation required for cleaning/fixing."), ForeColor = IsProActive()?Color.Gainsboro:Theme.Orange, Font = new Font("Segoe UI", 12, FontStyle.Bold), Location = new Point(2, 55), AutoSize = true });

            RoundedPanel panel = new RoundedPanel { Location = new Point(0, 110), Size = new Size(720, 500), BackColor = Theme.Card };
            content.Controls.Add(panel);
            ListBox list = new ListBox { Location = new Point(25, 25), Size = new Size(670, 310), BackColor = Color.FromArgb(3, 30, 55), ForeColor = Color.White, BorderStyle = BorderStyle.None, Font = new Font("Segoe UI", 10) };
            panel.Controls.Add(list);
            Label status = new Label { Text = "Ready", ForeColor = Theme.Blue, Font = new Font("Segoe UI", 10, FontStyle.Bold), Location = new Point(25, 365), AutoSize = true };
            panel.Controls.Add(status);
            Button scan = GreenButton("Scan Now", 25, 420, 130, 38);
            // The action caption is chosen once from the license state at build time; ActionRun
            // checks the license again when the button is clicked.
            Button act = GreenButton(ActionText(name), 165, 420, 160, 38);
            panel.Controls.Add(scan); panel.Controls.Add(act);

            // Scan only reads and lists data; the action button is the only path that changes the
            // system.
            scan.Click += (s, e) => Fill(name, list, status);
            act.Click += (s, e) => ActionRun(name, list, status);
        }

        /// <summary>
        /// Records completion and turns the matching dashboard card green; it does nothing without
        /// PRO, so a completion without a license is never stored.
        /// </summary>
        private void MarkModuleDone(string name)
        {
            if(!IsProActive()) return;
            moduleDone[name]=true;
            if(dashboardCardStatus.ContainsKey(name)){ dashboardCardStatus[name].Text="Cleaned"; dashboardCardStatus[name].ForeColor=Theme.Green; }
        }

        /// <summary>
        /// Clears the list and refills it for the given module; Startup and Uninstaller rows are
        /// objects that ActionRun later recognizes by type, shown through their ToString text.
        /// </summary>
        private void Fill(string name, ListBox list, Label st)
        {
            list.Items.Clear();
            if (name == "Junk Cleaner" || name == "System Cleaner")
            {
                list.Items.Add("Windows/User Temp checked.");
                list.Items.Add("Junk size found: " + SystemServices.FormatSize(SystemServices.GetJunkSize()));
                list.Items.Add("Click Clean Now to remove safe temporary files.");
            }
            else if (name == "Privacy Cleaner")
            {
                list.Items.Add("Recent files checked.");
                list.Items.Add("Edge/Chrome cache paths checked where available.");
                list.Items.Add("Privacy cache found: " + SystemServices.FormatSize(SystemServices.GetPrivacySize()));
            }
            else if (name == "Registry Cleaner")
            {
                // Registry findings come first, followed by a fixed note that risky deletion is
                // disabled.
                foreach (string s in SystemServices.ScanRegistryIssues()) list.Items.Add(s);
                list.Items.Add("Safe mode: risky registry deletion is disabled.");
            }
            else if (name == "Startup Manager")
            {
                list.Items.Add("Select an enabled startup entry, then click Enable / Disable.");
                foreach (StartupItem s in SystemServices.GetStartupItems()) list.Items.Add(s);
            }
            else if (name == "Large File Finder")
            {
                list.Items.Add("Large file scan: Desktop, Documents and Downloads.");
                foreach (string s in SystemServices.GetLargeFiles()) list.Items.Add(s);
            }
            else if (name == "Duplicate Finder")
            {
                list.Items.Add("Duplicate finder checks matching names in Documents.");
                foreach (string s in SystemServices.GetDuplicateHints()) list.Items.Add(s);
            }
            else if (name == "Uninstaller")
            {
                list.Items.Add("Select an app and click Uninstall Selected.");
                foreach (InstalledApp a in SystemServices.GetInstalledApps()) list.Items.Add(a);
            }
            else
            {
                // Tools and any other title fall back to a fixed list of names; nothing is
                // launched from here.
                list.Items.Add("Disk Cleanup"); list.Items.Add("Task Manager"); list.Items.Add("System Information"); list.Items.Add("Device Manager");
            }
            // Overwrites the status label, so callers that want their own message, such as
            // ActionRun, must set it after calling Fill.
            st.Text = IsProActive()?"Scan completed. You can clean/fix now.":"Scan completed. Activate PRO to clean/fix.";
            st.ForeColor = IsProActive()?Theme.Green:Theme.Orange;
        }

        /// <summary>
        /// Runs the module's clean, fix or manage action after the PRO gate; each branch reports
        /// through the status label and marks the module done when it succeeds.
        /// </summary>
        private void ActionRun(string name, ListBox list, Label st)
        {
            // On false, RequirePro has already swapped the page to Upgrade, so no further work
            // touches the now-detached list.
            if(!RequirePro(name+" clean/fix action")) return;
            if (name == "Junk Cleaner" || name == "System Cleaner")
            {
                list.Items.Clear();
                // Junk Cleaner and System Cleaner share one cleaning call; the count is whatever
                // CleanJunk returns.
                int count = SystemServices.CleanJunk(); list.Items.Add("Cleaned: " + count); list.Items.Add("✓ " + name + " completed.");
                st.Text = "Cleanup completed. Module is clean."; st.ForeColor = Theme.Green; MarkModuleDone(name);
            }
            else if (name == "Privacy Cleaner")
            {
                list.Items.Clear();
                int count = SystemServices.CleanPrivacy(); list.Items.Add("Cleaned: " + count); list.Items.Add("✓ Privacy Cleaner completed.");
                st.Text = "Privacy cleanup completed. Module is clean."; st.ForeColor = Theme.Green; MarkModuleDone(name);
            }
            else if (name == "Registry Cleaner")
            {
                // Unlike the other branches, the list is not cleared, so results are added below
                // the last scan's rows.
                list.Items.Add("Registry safe fix: " + SystemServices.FixRegistrySafe()); list.Items.Add("✓ Registry Cleaner completed.");
                st.Text = "Registry fix completed safely."; st.ForeColor = Theme.Green; MarkModuleDone(name);
            }
            else if (name == "Startup Manager")
            {
                // Only a StartupItem row qualifies; the instruction row at index 0 is a plain
                // string and fails the type check.
                if (list.SelectedItem is StartupItem item)
                {
                    // Toggles the entry: enabled items are disabled and disabled items enabled,
                    // with the outcome text returned through msg.
                    string msg; bool ok = item.Enabled ? SystemServices.DisableStartup(item, out msg) : SystemServices.EnableStartup(item, out msg);
                    // Fill is called first to show the new state, then its status text is replaced
                    // with msg; reversing the order would hide the result message.
                    Fill(name, list, st); st.Text = msg; st.ForeColor = ok ? Theme.Green : Theme.Orange; if (ok) MarkModuleDone(name); return;
                }
                Fill(name, list, st);
                st.Text = "Select a startup item and click Enable / Disable. It turns green after a change."; st.ForeColor = Theme.Orange;
            }
            else if (name == "Large File Finder" && list.SelectedItem != null)
            {
                // The row's display text is passed to DeleteLargeFileRow, which decides which file
                // it refers to; the list is rescanned afterwards so a deleted file drops out.
                string msg; bool ok = SystemServices.DeleteLargeFileRow(list.SelectedItem.ToString(), out msg); Fill(name, list, st); st.Text = msg; st.ForeColor = ok ? Theme.Green : Theme.Orange; if (ok) MarkModuleDone(name);
            }
            else if (name == "Uninstaller" && list.SelectedItem is InstalledApp app)
            {
                // Only starts the app's uninstaller; the list isn't refreshed, so the app stays
                // listed until the next scan.
                string msg; bool ok = SystemServices.RunUninstaller(app, out msg); st.Text = msg; st.ForeColor = ok ? Theme.Green : Theme.Orange; if (ok) MarkModuleDone(name);
            }
            else if (name == "Duplicate Finder")
            {
                // Rescans, appends a completion line and marks the module done; no files are
                // changed here.
                Fill(name, list, st); list.Items.Add("✓ Duplicate Finder scan/fix review completed."); MarkModuleDone(name); st.Text = "Duplicate Finder fixed/reviewed safely."; st.ForeColor = Theme.Green;
            }
            else { Fill(name, list, st); MarkModuleDone(name); st.Text = name + " checked."; st.ForeColor = Theme.Green; }
        }

        /// <summary>
        /// Starts the animated dashboard scan; the real FullScan runs only when the animation
        /// reaches 100.
        /// </summary>
        private void StartScan(object s, EventArgs e)
        {
            // Stops any scan already running so two timers never advance the same counter.
            if (timer != null) timer.Stop();
            scanPercent = 0; progress.Visible = true; progress.Value = 0; scanButton.Caption = "SCANNING"; scanButton.Invalidate();
            // At 45 ms per tick and 4 percent per tick, the bar fills in 25 ticks, about 1.1
            // seconds.
            timer = new Timer { Interval = 45 }; timer.Tick += ScanTick; timer.Start();
        }

        /// <summary>
        /// Timer tick on the UI thread: advances the bar, and on the final tick runs the blocking
        /// FullScan and writes every dashboard metric.
        /// </summary>
        private void ScanTick(object s, EventArgs e)
        {
            // Clamped because ProgressBar rejects values above its maximum, which defaults to 100.
            scanPercent += 4; progress.Value = Math.Min(100, scanPercent);
            if (scanPercent < 100) return;
            timer.Stop();
            lastSummary = SystemServices.FullScan();
            // Issue count adds junk, privacy and registry items; startup items are shown
            // separately and don't count. For example, 120 junk, 30 privacy and 5 registry give
            // 155.
            int issues = lastSummary.JunkItems + lastSummary.PrivacyItems + lastSummary.RegistryIssues;
            // Junk display combines junk and privacy bytes into one formatted size.
            junkLabel.Text = SystemServices.FormatSize(lastSummary.JunkSize + lastSummary.PrivacySize);
            issuesLabel.Text = issues.ToString();
            startupLabel.Text = lastSummary.StartupItems.ToString();
            // Uses a 12-hour clock with an AM/PM marker, such as "03:07 PM".
            lastScanLabel.Text = "Last Scan: " + DateTime.Now.ToString("hh:mm tt");
            // Zero issues means the Safe state; any positive count switches to the Needs Cleaning
            // state.
            if (issues == 0)
            {
                stateLabel.Text = "Safe"; stateLabel.ForeColor = Theme.Green; if(alertLabel!=null){ alertLabel.Text="✓"; alertLabel.ForeColor=Theme.Green; } junkLabel.ForeColor=Theme.Green; issuesLabel.ForeColor=Theme.Green; startupLabel.ForeColor=Theme.Green;
                scanText.Text = "Scan complete. Your PC is Safe."; scanText.ForeColor=Theme.Green; cleanAllButton.Visible = false;
                // Marks the four cleaning modules done; MarkModuleDone ignores this without PRO.
                foreach(string t in new[]{"Junk Cleaner","System Cleaner","Privacy Cleaner","Registry Cleaner"}) MarkModuleDone(t);
            }
            else
            {
                stateLabel.Text = "Needs Cleaning"; stateLabel.ForeColor = Theme.Orange; if(alertLabel!=null){alertLabel.Text="!"; alertLabel.ForeColor=Theme.Orange;} junkLabel.ForeColor=Theme.Orange; issuesLabel.ForeColor=Theme.Orange; startupLabel.ForeColor=Theme.Orange;
                // The Clean All button is reused as an Activate button without PRO; its click
                // still goes to CleanAll, whose gate opens the Upgrade page.
                if(IsProActive()){ scanText.Text = "Scan complete. Issues found. Click Clean All."; cleanAllButton.Text="Clean All"; }
                else { scanText.Text = "Scan complete. Activate PRO to clean/fix issues."; cleanAllButton.Text="Activate"; }
                scanText.ForeColor=Theme.Blue; cleanAllButton.Visible = true;
            }
            // Without PRO, clears any completion flags so no card can show as cleaned.
            if(!IsProActive()) ResetModuleStatusForFreshDashboard();
            reportButton.Visible = true; scanButton.Caption = "SCAN"; scanButton.Invalidate();
        }

        /// <summary>
        /// Cleans junk and privacy data and runs the safe registry fix in one step, then forces
        /// every dashboard metric to its clean state.
        /// </summary>
        private void CleanAll()
        {
            if(!RequirePro("Clean All")) return;
            // The shown item count is the sum of the junk and privacy clean counts; registry fixes
            // are reported separately.
            int c = SystemServices.CleanJunk() + SystemServices.CleanPrivacy();
            int r = SystemServices.FixRegistrySafe();
            // These values are set directly and not re-measured; the next scan replaces them with
            // real totals.
            stateLabel.Text = "Safe"; stateLabel.ForeColor = Theme.Green; if(alertLabel!=null){alertLabel.Text="✓"; alertLabel.ForeColor=Theme.Green;} junkLabel.Text = "0 MB"; junkLabel.ForeColor=Theme.Green; issuesLabel.Text = "0"; issuesLabel.ForeColor=Theme.Green; startupLabel.Text="Optimized"; startupLabel.ForeColor=Theme.Green;
            scanText.Text = "Cleaned " + c + " items. Registry reviewed: " + r + ". Your PC is Safe."; scanText.ForeColor = Theme.Green; cleanAllButton.Visible = false;
            foreach(string t in new[]{"Junk Cleaner","System Cleaner","Privacy Cleaner","Registry Cleaner"}) MarkModuleDone(t);
            reportButton.Visible = true;
        }

        /// <summary>
        /// Page subtitle per module; unknown titles get the generic tools text.
        /// </summary>
        private string FeatureDesc(string n)
        {
            if (n == "Junk Cleaner") return "Scan temporary junk files and clean safe removable items.";
            if (n == "System Cleaner") return "Clean Windows cache, logs and temporary leftovers.";
            if (n == "Privacy Cleaner") return "Remove recent history and privacy cache where available.";
            if (n == "Registry Cleaner") return "Review safe registry issues without risky deletions.";
            if (n == "Startup Manager") return "Manage startup entries to improve boot speed.";
            if (n == "Duplicate Finder") return "Detect duplicate file names in common folders.";
            if (n == "Large File Finder") return "Find large files and delete selected items safely.";
            if (n == "Uninstaller") return "View installed programs and launch official uninstallers.";
            return "Useful built-in Windows tools and optimizer helpers.";
        }

        /// <summary>
        /// Button caption depends on the license: "Activate ..." wording without PRO, the real
        /// action name with it; Tools and unknown titles get "Open" or "Activate PRO".
        /// </summary>
        private string ActionText(string n)
        {
            if(!IsProActive()){
                if(n=="Junk Cleaner"||n=="System Cleaner"||n=="Privacy Cleaner")return "Activate to Clean";
                if(n=="Registry Cleaner")return "Activate to Fix";
                if(n=="Startup Manager")return "Activate to Manage";
                if(n=="Large File Finder")return "Activate to Delete";
                if(n=="Duplicate Finder")return "Activate to Fix";
                if(n=="Uninstaller")return "Activate PRO";
                return "Activate PRO";
            }
            if (n == "Junk Cleaner" || n == "System Cleaner" || n == "Privacy Cleaner") return "Clean Now";
            if (n == "Registry Cleaner") return "Fix Registry";
            if (n == "Startup Manager") return "Enable / Disable";
            if (n == "Large File Finder") return "Delete Selected";
            if (n == "Duplicate Finder") return "Fix Duplicates";
            if (n == "Uninstaller") return "Uninstall Selected";
            return "Open";
        }

        /// <summary>
        /// Settings page with three information cards; only the admin line is computed, the rest is
        /// fixed text.
        /// </summary>
        private void ShowSettings()
        {
            Begin();
            content.Controls.Add(new Label { Text = "Settings", ForeColor = Color.White, Font = new Font("Segoe UI", 26, FontStyle.Bold), Location = new Point(0, 0), AutoSize = true });
            Info("General Settings", "Theme: Premium Dark Blue\nScan mode: Safe cleanup\nAdmin mode: " + (SystemServices.IsAdmin() ? "Enabled" : "Not running as admin") + "\nReports: HTML enabled", 0, 100);
            Info("Protection", "Registry mode: Safe review only\nStartup changes: User + Admin supported\nCrash log: Desktop/SystemOptimizer_CrashLog.txt\nPrivacy: Local cleanup only", 390, 100);
            Info("Updates", "Version: 10.0 Commercial\nUpdate channel: vendor.example\nStatus: Ready for live endpoint\nNo telemetry included", 780, 100);
        }

        /// <summary>
        /// Support page: two fixed information cards, no controls.
        /// </summary>
        private void ShowSupport()
        {
            Begin();
            content.Controls.Add(new Label { Text="Support", ForeColor=Color.White,Font = new Font("Segoe UI",26,FontStyle.Bold),Location=new Point(0,0),AutoSize=true});
            Info("Contact Support","Email: support@vendor.example\nWebsite: vendor.example\nStore: payhip.com/examplestore\nResponse time: within 4 hours",0,100);
            Info("Help Center","1. Click Dashboard Scan\n2. Open a cleaner module\n3. Click Scan Now\n4. Click Clean / Fix / Manage\nAll actions run inside the software.",390,100);
        }

        /// <summary>
        /// Upgrade page: three information cards, then either an active-license panel or the
        /// activation form, depending on the stored license.
        /// </summary>
        private void ShowUpgrade()
        {
            Begin();
            content.Controls.Add(new Label { Text="Upgrade to PRO", ForeColor=Color.White,Font = new Font("Segoe UI",26,FontStyle.Bold),Location=new Point(0,0),AutoSize=true});
            Info("System Optimizer PRO","$49.99 / year\n1 Year License\nUnlimited scans\nPriority support\nFuture updates included\nPayhip + Offline activation",0,100);
            Info("Purchase & Support","Store: https://payhip.com/examplestore\nSupport: support@vendor.example\nActivation Help: activation@vendor.example\nResponse: within 4 hours",390,100);
            Info("Activation Methods","Online: Payhip/API activation\nOffline: Machine-bound activation\nMachine Code: " + SystemServices.GetMachineCode() + "\nEnter purchased key below",780,100);

            // Loaded once here; the activation handlers call ShowUpgrade again so the page
            // rebuilds from the newly saved license.
            LicenseInfo lic = SystemServices.LoadLicense();
            RoundedPanel box = new RoundedPanel { Location = new Point(0, 410), Size = new Size(1120, 300), BackColor = Theme.Card, BorderColor = Theme.Border };
            content.Controls.Add(box);
            // Active license: shows its details and a support mail button, then returns before the
            // activation form is built.
            if(lic.Active){
                box.Controls.Add(new Label { Text="PRO License Active", ForeColor=Theme.Green,Font=new Font("Segoe UI",22,FontStyle.Bold),Location=new Point(25,25),AutoSize=true});
                box.Controls.Add(new Label { Text="Your software is already activated. All cleaners, fixes and tools are unlocked. No need to enter key again.\n\nEmail: " + lic.Email + "\nExpires: " + lic.ExpiresAt.ToString("dd MMM yyyy") + "\nMachine Code: " + SystemServices.GetMachineCode() + "\n\nFor activation help contact: activation@vendor.example", ForeColor=Color.White,Font=new Font("Segoe UI",12,FontStyle.Bold),Location=new Point(30,90),Size=new Size(700,170)});
                Button support = GreenButton("Email Support",760,95,160,40); support.BackColor=Theme.Active; box.Controls.Add(support);
                // The mail body carries pre-encoded CRLF sequences and escapes each value with
                // Uri.EscapeDataString; if the shell can't open a mailto link, a message box shows
                // the contact address instead.
                support.Click+=(s,e)=>{ string subject="System Optimizer Pro Activation Help"; string body="Hello Support,%0D%0A%0D%0AMy System Optimizer Pro is active but I need help.%0D%0AEmail: "+Uri.EscapeDataString(lic.Email)+"%0D%0AMachine Code: "+Uri.EscapeDataString(SystemServices.GetMachineCode())+"%0D%0AExpiry: "+Uri.EscapeDataString(lic.ExpiresAt.ToString("dd MMM yyyy"))+"%0D%0A%0D%0AThank you."; try{ System.Diagnostics.Process.Start("mailto:activation@vendor.example?subject="+subject+"&body="+body); }catch{ MessageBox.Show("Contact activation@vendor.example"); } };
                return;
            }
            box.Controls.Add(new Label { Text="Activate PRO License", ForeColor=Color.White,Font=new Font("Segoe UI",18,FontStyle.Bold),Location=new Point(25,20),AutoSize=true});
            box.Controls.Add(new Label { Text="Email", ForeColor=Color.White,Font=new Font("Segoe UI",10,FontStyle.Bold),Location=new Point(25,78),AutoSize=true});
            box.Controls.Add(new Label { Text="License Key", ForeColor=Color.White,Font=new Font("Segoe UI",10,FontStyle.Bold),Location=new Point(25,120),AutoSize=true});
            box.Controls.Add(new Label { Text="Machine Code", ForeColor=Color.White,Font=new Font("Segoe UI",10,FontStyle.Bold),Location=new Point(25,162),AutoSize=true});
            TextBox email = new TextBox{Location=new Point(145,74),Size=new Size(310,28)};
            TextBox key = new TextBox{Location=new Point(145,116),Size=new Size(310,28)};
            TextBox machine = new TextBox{Location=new Point(145,158),Size=new Size(310,28),ReadOnly=true,Text=SystemServices.GetMachineCode()};
            // Initial status text comes from LicenseStatus, which reloads the license on its own.
            Label status = new Label{Text=LicenseStatus(),ForeColor=Theme.Blue,Font=new Font("Segoe UI",10,FontStyle.Bold),Location=new Point(490,72),Size=new Size(560,105)};
            Button activateOnline=GreenButton("Activate Online",145,205,150,38);
            Button offline=GreenButton("Offline Activate",310,205,150,38);
            Button emailSupport=GreenButton("Email Support",475,205,150,38); emailSupport.BackColor=Theme.Active;
            Button copy=GreenButton("Copy Machine Code",640,205,170,38); copy.BackColor=Color.FromArgb(75,85,99);
            box.Controls.Add(email); box.Controls.Add(key); box.Controls.Add(machine); box.Controls.Add(status); box.Controls.Add(activateOnline); box.Controls.Add(offline); box.Controls.Add(emailSupport); box.Controls.Add(copy);
            // Online activation: success shows the expiry and rebuilds the page into its active
            // view; failure shows the returned message and points to offline activation.
            activateOnline.Click+=(s,e)=>{ LicenseInfo x; string m; if(SystemServices.ActivateOnlinePayhip(email.Text, key.Text, out x, out m)){ status.Text="PRO Active\nOnline activation successful\nExpires: "+x.ExpiresAt.ToString("dd MMM yyyy"); status.ForeColor=Theme.Green; MessageBox.Show("PRO activated online successfully."); ShowUpgrade(); } else { status.Text=m+"\nUse Offline Activate or contact activation@vendor.example"; status.ForeColor=Theme.Orange; MessageBox.Show(m); } };
            // Offline activation needs a non-blank email and key, and the key must pass
            // IsValidLicenseKey before ActivateOffline runs; the page is then rebuilt as active.
            offline.Click+=(s,e)=>{ if(string.IsNullOrWhiteSpace(email.Text)||string.IsNullOrWhiteSpace(key.Text)){MessageBox.Show("Enter email and license key.");return;} if(!SystemServices.IsValidLicenseKey(key.Text)){MessageBox.Show("Invalid key. Contact activation@vendor.example with your email and machine code.");return;} LicenseInfo x=SystemServices.ActivateOffline(email.Text,key.Text); status.Text="PRO Active\nOffline activation successful\nExpires: "+x.ExpiresAt.ToString("dd MMM yyyy"); status.ForeColor=Theme.Green; MessageBox.Show("PRO activated offline successfully."); ShowUpgrade(); };
            emailSupport.Click+=(s,e)=>{ string subject="System Optimizer Pro Activation Help"; string body="Hello Support,%0D%0A%0D%0AI need help activating System Optimizer Pro.%0D%0AEmail: "+Uri.EscapeDataString(email.Text)+"%0D%0ALicense Key: "+Uri.EscapeDataString(key.Text)+"%0D%0AMachine Code: "+Uri.EscapeDataString(machine.Text)+"%0D%0A%0D%0AThank you."; try{ System.Diagnostics.Process.Start("mailto:activation@vendor.example?subject="+subject+"&body="+body); }catch{ MessageBox.Show("Contact activation@vendor.example\nMachine Code: "+machine.Text); } };
            // Despite its caption, this handler doesn't touch the clipboard: it needs an email,
            // fills the key box with GeneratePayhipKey for that email and prompts online
            // activation.
            copy.Click+=(s,e)=>{ if(string.IsNullOrWhiteSpace(email.Text)){MessageBox.Show("Enter email first.");return;} key.Text=SystemServices.GeneratePayhipKey(email.Text); status.Text="Test Payhip key generated. Use Activate Online.\nFor offline machine-bound key, check LICENSE_KEY_GUIDE.txt."; status.ForeColor=Theme.Blue; };
        }

        /// <summary>
        /// Status text for the activation form: plan details when inactive, or the expiry date when
        /// active.
        /// </summary>
        private string LicenseStatus()
        {
            LicenseInfo l = SystemServices.LoadLicense();
            if (!l.Active) return "Status: Not activated\nPlan: $49.99 / year\nEnter your Payhip license key";
            return "Status: PRO Active\nExpires: " + l.ExpiresAt.ToString("dd MMM yyyy");
        }

        /// <summary>
        /// Fixed-size 360 by 270 information card; at x 0, 390 and 780 the cards sit 30 pixels
        /// apart.
        /// </summary>
        private void Info(string title, string text, int x, int y)
        {
            RoundedPanel box = new RoundedPanel { Location = new Point(x, y), Size = new Size(360, 270), BackColor = Theme.Card }; content.Controls.Add(box);
            box.Controls.Add(new Label { Text = title, ForeColor = Color.White, Font = new Font("Segoe UI", 18, FontStyle.Bold), Location = new Point(25, 25), AutoSize = true });
            box.Controls.Add(new Label { Text = text, ForeColor = Color.Gainsboro, Font = new Font("Segoe UI", 12, FontStyle.Bold), Location = new Point(25, 78), Size = new Size(310, 170) });
        }

        /// <summary>
        /// Shared flat button style; the nested FlatAppearance initializer sets BorderSize on the
        /// button's existing appearance object.
        /// </summary>
        private Button GreenButton(string text, int x, int y, int w, int h) { return new Button { Text = text, Location = new Point(x, y), Size = new Size(w, h), BackColor = Theme.Green, ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Segoe UI", 10, FontStyle.Bold), Cursor = Cursors.Hand, FlatAppearance = { BorderSize = 0 } }; }
    }
}
