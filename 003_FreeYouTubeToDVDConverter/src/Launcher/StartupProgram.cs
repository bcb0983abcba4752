/*
 * Starts the WinForms application by setting up visual styles, trying to show a splash image read
 * from an embedded resource, building the main form and handing it the splash, then running the
 * message loop on that form. Failures are handled in layers: a splash failure is swallowed and
 * _splash stays null, a CaughtAndHandledException only closes the splash, and any other exception
 * also shows a modal error report.
 */
namespace Launcher {
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;

  
    internal static class StartupProgram {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StartApplication() {
            // These settings must be applied before any window is created, so they come before the
            // splash and the main form.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            gV5W4A4a03kAE7x6Mm.h.phGg3wnzi7yh8();
            string _programName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            FreeYouTubeToDVDConverter.Main _mainForm = null;
            AlnoZa.Utils.Splash _splash = null;
            try {
                _splash = AlnoZa.Utils.Splash.ShowSplash(_programName, new System.Drawing.Bitmap(typeof(FreeYouTubeToDVDConverter.Main).Assembly.GetManifestResourceStream(_programName + Strings.StringLookup.Get(5040))));
            }
            catch {
            }
            try {
                _mainForm = new FreeYouTubeToDVDConverter.Main();
                _mainForm.SetSplash(_splash);
            }
            catch (AlnoZa.AppFxApi.CaughtAndHandledException) {
                if (_splash != null) {
                    _splash.Close();
                }
            }
            catch (System.Exception _exception) {
                if (_splash != null) {
                    _splash.Close();
                }
                AlnoZa.DialogForms.ErrorReportForm _reportForm = new AlnoZa.DialogForms.ErrorReportForm(AlnoZa.Utils.Programs.GetHumanName(_programName), _exception.Message);
                _reportForm.ProgramPageUrlSubstring = AlnoZa.Utils.Programs.GetProgramPageUrlSubstring(_programName);
                _reportForm.Icon = FreeYouTubeToDVDConverter.Properties.Resources.FormIcon;
                _reportForm.ShowModal(null);
                _mainForm = null;
            }
            // _mainForm is null when either catch ran, so the message loop is skipped and the
            // method returns.
            if (_mainForm != null) {
                System.Windows.Forms.Application.Run(_mainForm);
            }
            else {
                if (_splash != null) {
                    _splash.Close();
                }
            }
        }
    }

}
