using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PELRETEC.Helpers;

namespace PELRETEC
{
    /// <summary>
    /// The start: Helper, Config.cfg, the localization, the splashes, then the main window.
    /// </summary>
    public partial class App
    {
        private static Mutex _singleInstance;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            PELRETEC.MainWindow.Helper = new Helper();
            var helper = PELRETEC.MainWindow.Helper;

            // Config.cfg may name another language than the system's.
            helper.ConfigFile.Init(ref helper.LocaleForced);
            if (helper.ConfigFile.CurrentCultureConfig != null)
                helper.CurrentCulture = helper.ConfigFile.CurrentCultureConfig;

            PELRETEC.MainWindow.Localization = new Localization.Localization();
            PELRETEC.MainWindow.Localization.GetLocale(false);
            PELRETEC.MainWindow.Localization.GetLocale(true);

            // One instance at a time, unless -multipleInstances.
            _singleInstance = new Mutex(true, "PELRETEC", out var firstInstance);
            if (!firstInstance && !helper.MultipleInstances)
            {
                Shutdown();
                return;
            }

            if (helper.splash)
            {
                PELRETEC.MainWindow.SplashBase = new SplashWindow(null);
                PELRETEC.MainWindow.SplashBase.Show();
                PELRETEC.MainWindow.SplashProgress = new SplashWindow("");
                PELRETEC.MainWindow.SplashProgress.Show();
                // The first window shown became the main one; the panels need the real one.
                MainWindow = null;
            }

            var window = new MainWindow();
            MainWindow = window;
            window.Show();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            PELRETEC.MainWindow.Helper.ExceptionDialog(e.Exception, PELRETEC.MainWindow.Localization?.PrivateLocalizationElementsMap["TextUnh"], ExceptionType.Error, true, false);
        }
    }
}
