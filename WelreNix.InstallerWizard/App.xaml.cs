/*
 * Sets the thread's culture from the configured setting, sends unhandled exceptions from the app
 * domain and the WPF dispatcher to one logging method, then registers services; the main window
 * comes from the start-up URI.
 */
using System;
using System.Windows;
using NLog;

namespace WelreNix.InstallerWizard
{
    public partial class App
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        protected override void OnStartup(StartupEventArgs e)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(InstallerWizard.Properties.Settings.Default.ApplicationCulture);

            AppDomain.CurrentDomain.UnhandledException += (obj, ev) => OnUnhandledException(obj, (Exception)ev.ExceptionObject);
            // Dispatcher exceptions are only logged: Handled stays false, so the application still
            // shuts down.
            Current.DispatcherUnhandledException += (obj, ev) => OnUnhandledException(obj, ev.Exception);

            ServiceInjector.InjectServices();
        }

        public void OnUnhandledException(object sender, Exception e)
        {
            logger.ErrorException("Got exception.", e);
        }
    }
}
