/*
 * Starts the WPF application. The constructor hooks a handler that shows unhandled exceptions in
 * an ExceptionDialog. Startup creates the main window, loads a workspace when given exactly one
 * argument, then shows the window.
 */
using System;
using System.Windows;
using SelraNia.Views;
using SelraNia.Models;

namespace SelraNia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow wnd = new MainWindow();

            // Only a single argument is taken as a workspace path; zero or several arguments start
            // without loading one.
            if (e.Args.Length == 1)
                WorkspaceManager.Instance.LoadWorkspace(e.Args[0]);

            wnd.Show();

        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The handler only shows a dialog when the thrown object is an Exception; any other
            // thrown object is passed over.
            if(e.ExceptionObject is Exception exc)
            {
                ExceptionDialog dlg = new ExceptionDialog()
                {
                    Exception = exc
                };
                dlg.ShowDialog();
            }
        }
    }
}
