using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using AlnoZa.Resources;
using AlnoZa.Utils;

namespace AlnoZa.AppFx
{
    /// <summary>
    /// The main window of an application: its log, properties, registry key, user folders,
    /// language and theme. Init reads the properties file "&lt;assembly name&gt;.properties" and the
    /// themes ("Themes" folder) beside the program, checks the prerequisites and loads the presets.
    /// </summary>
    public class DvsMain : LocalizableForm
    {
        public const string App_Title_PN = "App.Title";
        public const string App_TagsEditingEnabled_EN = Controller.UI_EN + "TagsEditingEnabled";
        public const string PresetEditor_PN = "PresetEditor";
        public const string InputFileFilter_PN = "InputFileFilter";
        public const string UpdateUrl_PN = "UpdateUrl";
        public const string DefaultThemeId = "Default";
        // The name that the options store the theme under (see the applications' string lookup).
        public const string CurrentTheme_RN = "314";

        protected ILogWriter log;
        protected Controller controller;
        protected PropertyManager propman;
        protected Regedit registry;
        protected LocalizationManager locMgr;
        protected ThemeLoader themeLoader;
        protected List<string> availableThemes;
        protected string currentTheme;
        protected string appRegKey;
        protected string appPersonalProfileDir;
        protected string appRoamingDir;
        protected bool visualStylesEnabled = Application.RenderWithVisualStyles;
        protected float dpiX = 96f;
        protected SystemThemeChangedHandler systemThemeChangedEvent;
        protected string versionStr;
        protected bool tbOfferShallBeLaunched;
        protected bool suppressWndProc;

        private readonly string appName;
        private readonly string appFile;
        private readonly string appDir;
        private readonly string logFile;
        private StreamWriter logStream;
        private Splash splash;

        public DvsMain()
        {
            appName = GetType().Assembly.GetName().Name;
            // The program's own file, also where a test host runs a shadow copy of it.
            appFile = new Uri(GetType().Assembly.CodeBase).LocalPath;
            appDir = Path.GetDirectoryName(appFile);
            versionStr = GetType().Assembly.GetName().Version.ToString();
            appRegKey = @"Software\AlnoZa\" + appName;
            appRoamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlnoZa", appName) + Path.DirectorySeparatorChar;
            appPersonalProfileDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), appName);

            Directory.CreateDirectory(appRoamingDir);
            logFile = appRoamingDir + "log.txt";
            logStream = new StreamWriter(new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
            log = new LogWriter(logStream);

            registry = new Regedit(appRegKey, Regedit.HKEY.HKEY_CURRENT_USER, true);
            // The stored language is set before the window reads its texts.
            locMgr = new LocalizationManager(registry);
        }

        public virtual void Init(bool configurationRequired)
        {
            // Paths in the properties are relative to the program's folder.
            Directory.SetCurrentDirectory(appDir);
            controller = new Controller(Path.Combine(appDir, appName + ".properties"));
            propman = controller.PropMan;
            themeLoader = new ThemeLoader(Path.Combine(appDir, "Themes"));
            availableThemes = themeLoader.GetAvailableThemes();
            Directory.CreateDirectory(appPersonalProfileDir);
            locMgr.Add(this);

            CheckForPrerequisites();
            if (!LoadPresets())
                throw new AppFxApi.InitException(CommonData.FailedToLoadPresets);
        }

        protected virtual bool CheckForPrerequisites()
        {
            return true;
        }

        protected virtual bool LoadPresets()
        {
            return true;
        }

        public override void OnSystemThemeChanged(bool visualStylesEnabled)
        {
            this.visualStylesEnabled = visualStylesEnabled;
            if (systemThemeChangedEvent != null)
                systemThemeChangedEvent(visualStylesEnabled);
        }

        /// <summary>
        /// Gives the window the colours of the loaded theme.
        /// </summary>
        public virtual void SetTheme(bool createBackgrounds)
        {
            if (!themeLoader.Loaded)
                return;
            currentTheme = themeLoader.Id;
            BackColor = ThemeColor("BackColor", SystemColors.Control);
            ForeColor = ThemeColor("ForeColor", SystemColors.ControlText);
        }

        private Color ThemeColor(string name, Color defaultColor)
        {
            string value = themeLoader.GetProperty(name);
            return string.IsNullOrEmpty(value) ? defaultColor : ColorTranslator.FromHtml(value);
        }

        public string GetAppTitleWithVersion()
        {
            return propman[App_Title_PN] + " " + versionStr;
        }

        public string GetProfileXmlFileName()
        {
            return "Presets.xml";
        }

        public string GetInputFileFilter()
        {
            return propman[InputFileFilter_PN];
        }

        /// <summary>
        /// The splash closes once this window shows.
        /// </summary>
        public void SetSplash(Splash splash)
        {
            this.splash = splash;
            Shown += (s, e) => { if (this.splash != null) this.splash.Close(); };
        }

        /// <summary>
        /// Asks the update service (the UpdateUrl property) for the newest version and says whether
        /// it is newer; at start-up only a newer version is shown. Returns true when there is one.
        /// </summary>
        public bool CheckForUpdates(bool startupCheck)
        {
            string newest;
            try
            {
                using (WebClient client = new WebClient())
                    newest = client.DownloadString(propman[UpdateUrl_PN] + "?program=" + appName + "&version=" + versionStr).Trim();
            }
            catch (Exception ex)
            {
                log.Error("CheckForUpdates: " + ex.Message);
                if (!startupCheck)
                    MessageBox.Show(this, CommonData.UpdateCheckFailed, CommonData.Information);
                return false;
            }
            bool newer = new Version(newest) > new Version(versionStr);
            if (newer)
                MessageBox.Show(this, string.Format(CommonData.NewVersionAvailable, newest), CommonData.Information);
            else if (!startupCheck)
                MessageBox.Show(this, CommonData.NoNewVersion, CommonData.Information);
            return newer;
        }

        /// <summary>
        /// Starts the program again with the same arguments and closes this one.
        /// </summary>
        public void Restart(bool clearLog)
        {
            string[] args = Environment.GetCommandLineArgs();
            string arguments = string.Join(" ", args.Skip(1).Select(a => "\"" + a + "\""));
            string program = appFile;
            // Under Mono the program runs through the runtime.
            if (Type.GetType("Mono.Runtime") != null)
            {
                arguments = "\"" + program + "\" " + arguments;
                program = Process.GetCurrentProcess().MainModule.FileName;
            }
            Close();
            if (clearLog)
            {
                logStream.Close();
                File.Delete(logFile);
            }
            Process.Start(program, arguments);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                logStream.Dispose();
            base.Dispose(disposing);
        }
    }
}
