/*
 * Sends unhandled exceptions from the app domain and the WPF dispatcher to one logging method,
 * then registers services; the main window comes from the start-up URI.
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
            AppDomain.CurrentDomain.UnhandledException += (obj, ev) => OnUnhandledException(obj, (Exception)ev.ExceptionObject);
            Current.DispatcherUnhandledException += (obj, ev) => OnUnhandledException(obj, ev.Exception);

            ServiceInjector.InjectServices();
        }

        public void OnUnhandledException(object sender, Exception e)
        {
            logger.ErrorException("Got exception.", e);
        }
    }
}
