using System;
using System.Windows;
using Velopack;

namespace launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Velopack installs/updates launch with a lifecycle flag (--veloapp-install)
        // as the first argument. Its hooks must run and may exit before WPF starts.
        [STAThread]
        public static void Main(string[] args)
        {
            // Runs the Velopack hooks before any WPF object exists, so an install, uninstall or
            // update run can finish and exit without a window opening.
            VelopackApp.Build().SetArgs(args).Run();

            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
