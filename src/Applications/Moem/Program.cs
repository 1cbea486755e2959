/*
 * Entry point that starts the application only in the first running instance. It configures
 * Windows Forms rendering, chooses the data directory, loads App, and shows the main form until
 * the message loop ends. The data directory comes from the "profile" command-line option. Failing
 * that, it comes from an .ini file in the working directory, and otherwise from a folder named
 * after the app under the user's application data folder. After the loop ends, the form saves its
 * state first, then App writes the settings, and each stage is logged.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using CysaTor.IO.Profile;
using CysaTor.IO.Profile.Ini;
using CysaTor.Text;

namespace CysaTor.Applications.Moem
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            using (AppInstanceMonitor monitor = new AppInstanceMonitor())
            {
                // A second instance just disposes the monitor and exits without showing anything.
                if (monitor.IsFirstInstance)
                {
                    // Visual styles and text rendering must be configured before any form is
                    // created.
                    SetupWindowsForms();
                    Run(args);
                }
            }
        }

        private static void SetupWindowsForms()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ToolStripManager.RenderMode = ToolStripManagerRenderMode.Professional;
            ToolStripManager.VisualStylesEnabled = true;
        }

        private static void Run(string[] args)
        {
            using (App app = new App())
            {
                CommandLineParser commandLine = CommandLineParser.Create(args);
                string dataDirectory = commandLine.GetOptionValue("profile");
                if (String.IsNullOrEmpty(dataDirectory))
                {
                    // The .ini file is consulted only when the option is missing or empty.
                    dataDirectory = ReadIniProfileDataDirectory(app);
                }
                if (String.IsNullOrEmpty(dataDirectory))
                {
                    dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), app.BaseName);
                }
                
                // The process's current directory serves as the working directory, which also
                // locates Resources and the .ini file.
                app.Load(dataDirectory, Environment.CurrentDirectory);

                if (commandLine.HasOption("minimized"))
                {
                    // The flag overrides the loaded setting for this run; because settings are
                    // saved at exit, the value is written back unless it changes during the run.
                    app.Settings.Dock.Minimized = true;
                }

                // Must follow Load, which sets the log path; it deletes the previous run's log
                // before the first line is written.
                app.Logger.New();
                app.Logger.AppendLine("Data Directory Opened");

                using (UI.WindowsForms.MainForm mainForm = new UI.WindowsForms.MainForm(app))
                {
                    app.MainForm = mainForm;

                    app.Logger.AppendLine("Running");

                    if (app.Settings.Dock.Minimized)
                    {
                        mainForm.MinimizeToTray();
                    }
                    else
                    {
                        mainForm.Visible = true;
                    }
                    // Run without a form keeps the loop going until Application.Exit is called, so
                    // hiding or minimizing the main window does not end it.
                    Application.Run();

                    // The form writes its state while it still exists, before App.Save writes the
                    // settings to disk.
                    app.MainForm.Save();
                    app.MainForm = null;
                }

                app.Logger.AppendLine("Closed");

                app.Save();

                app.Logger.AppendLine("Exit");
            }
        }

        private static string ReadIniProfileDataDirectory(App app)
        {
            // For a base name of "Moem" this resolves to WorkingDirectory\Moem.ini.
            string iniFileName = Path.Combine(app.WorkingDirectory, Path.ChangeExtension(app.BaseName, ".ini"));
            if (File.Exists(iniFileName))
            {
                string dataDirectory = null;
                using (FileStream stream = new FileStream(iniFileName, FileMode.Open, FileAccess.Read))
                {
                    // With BOM detection on, a file carrying a byte order mark is read in that
                    // encoding; otherwise the system default code page is used.
                    using (StreamReader reader = new StreamReader(stream, Encoding.Default, true))
                    {
                        IniProfile profile = new IniProfile();
                        profile.Read(reader);

                        dataDirectory = profile.GetValue("Profile", "Path");
                    }
                }

                // An .ini file without a Profile/Path value still selects UserData under the
                // working directory; only a missing .ini falls through to the application data
                // folder.
                if (String.IsNullOrEmpty(dataDirectory))
                {
                    dataDirectory = Path.Combine(app.WorkingDirectory, "UserData");
                }

                return dataDirectory;
            }

            return String.Empty;
        }
    }
}
