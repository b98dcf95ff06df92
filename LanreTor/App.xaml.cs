/*
 * Sets the thread's culture from the configured setting, sends unhandled exceptions from the app
 * domain and the WPF dispatcher to one logging method, then registers services and shows the main
 * window, unless another instance already runs: that one is brought forward and this one ends.
 */
using System;
using System.Windows;
using NLog;

namespace LanreTor
{
    public partial class App
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        protected override void OnStartup(StartupEventArgs e)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(WelreNix.Infrastructure.Properties.Settings.Default.ApplicationCulture);

            AppDomain.CurrentDomain.UnhandledException += (obj, ev) => OnUnhandledException(obj, (Exception)ev.ExceptionObject);
            Current.DispatcherUnhandledException += (obj, ev) => OnUnhandledException(obj, ev.Exception);

            ServiceInjector.InjectServices();

            // A window that found another instance running holds nothing and is not shown.
            var mainWindow = new View.MainWindow();
            if (mainWindow.Started)
            {
                mainWindow.Show();
            }
            else
            {
                Shutdown();
            }
        }

        public void OnUnhandledException(object sender, Exception e)
        {
            logger.ErrorException("Got exception.", e);
        }
    }
}
