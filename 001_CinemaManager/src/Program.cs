/*
 * Starts the WinForms application. It installs a handler that shows and logs any unhandled
 * exception, switches to the eventmanager.config configuration, logs the assembly version, and
 * runs MainDlg until it closes.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace CinemaManager
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Registered first, so errors in the later startup steps also reach the handler.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(UncaughtExceptionHandler);

            AppConfig.Change("eventmanager.config");
            FileLogger.Vital(null, "Starting Event Manager v" + Assembly.GetExecutingAssembly().GetName().Version);

            Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run( new MainDlg() );
        }

        private static void UncaughtExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            // Adds the inner exception's full text, or nothing when there is none.
            string s = string.Format("Uncaught Exception: {0} \n\nStack: {1} \n\nInner Exception:{2}", e.Message, e.StackTrace, e.InnerException != null ? e.InnerException.ToString() : "");

            MessageBox.Show(s);
            FileLogger.Error(null, s);
        }
    }
}
