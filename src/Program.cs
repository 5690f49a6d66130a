/*
 * Starts the WinForms main form under handlers that append exceptions to a Desktop crash log and,
 * for UI-thread errors, show a message box. Report code writes a scan summary as an HTML file
 * under Documents and can open it through the shell; the update check returns a fixed string.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;

namespace SystemOptimizerV8
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Must run before any form exists; it sends UI-thread exceptions to ThreadException
            // instead of the default error dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s,e)=>SafeError(e.Exception);
            // Exceptions from other threads are only logged, with no message box, and the process
            // may still end.
            AppDomain.CurrentDomain.UnhandledException += (s,e)=>{ if(e.ExceptionObject is Exception ex) Log(ex); };
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
            catch(Exception ex){ SafeError(ex); }
        }
        static void SafeError(Exception ex){ Log(ex); MessageBox.Show("System Optimizer handled an error safely.\n\n"+ex.Message+"\n\nCrash log saved on Desktop.","System Optimizer"); }
        /// <summary>
        /// Appends a timestamp and the full exception text; any I/O failure is swallowed so a
        /// handler can never throw from here.
        /// </summary>
        static void Log(Exception ex){ try{ string p=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),"SystemOptimizer_CrashLog.txt"); File.AppendAllText(p,DateTime.Now+"\r\n"+ex+"\r\n\r\n"); }catch{} }
    }

    public static class ReportService
    {
        public static string CreateHtmlReport(ScanSummary s)
        {
            string folder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"System Optimizer Reports");
            Directory.CreateDirectory(folder);
            // The name has one-second resolution, so two reports in the same second share a path
            // and the later write replaces the earlier.
            string path=Path.Combine(folder,"SystemOptimizer_Report_"+DateTime.Now.ToString("yyyyMMdd_HHmmss")+".html");
            StringBuilder sb=new StringBuilder();
            sb.AppendLine("<html><body style='font-family:Segoe UI;background:#071b2e;color:white;padding:30px'>");
            sb.AppendLine("<h1>System Optimizer PRO - Scan Report</h1>");
            sb.AppendLine("<p>Junk: "+SystemServices.FormatSize(s.JunkSize)+" / Items: "+s.JunkItems+"</p>");
            sb.AppendLine("<p>Privacy: "+SystemServices.FormatSize(s.PrivacySize)+" / Items: "+s.PrivacyItems+"</p>");
            sb.AppendLine("<p>Registry: "+s.RegistryIssues+" Startup: "+s.StartupItems+" Large Files: "+s.LargeFiles+" Duplicates: "+s.Duplicates+"</p>");
            sb.AppendLine("</body></html>");
            File.WriteAllText(path,sb.ToString(),Encoding.UTF8);
            return path;
        }
        /// <summary>
        /// UseShellExecute lets the .html open in its associated program; a missing path does
        /// nothing.
        /// </summary>
        public static void Open(string path){ if(File.Exists(path)) Process.Start(new ProcessStartInfo(path){ UseShellExecute=true }); }
    }

    public static class UpdateService
    {
        public static string Check(){ return "System Optimizer PRO v8.0.0"; }
    }
}
