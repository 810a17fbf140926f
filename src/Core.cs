/*
 * Defines the application's WPF windows (about box, license-key prompt, credits and license
 * agreement) and the application's startup and unhandled-exception hooks. Application_Startup
 * stores the command-line arguments and a shared icon frame in static fields, and Credits and
 * License take that frame as their Icon, so startup has to run before they open. The windows log
 * through the static App.PluginHost, and License records agreement through its SetState, so that
 * field must be set before these windows are used.
 */
namespace Bmark
{
    using Bmark.PluginSDK;
    using Cylerio.Support;
    using NETXPF.Library;
    using System;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    public sealed partial class About : Window
    {
        public About()
        {
            // About and Activate build their own icon frame from the pack URI instead of reusing
            // App.IconFrame.
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/Bmark;component/Common/Bmarkface2.ico"));
            this.InitializeComponent();
            // When the copy is not activated, the label keeps whatever content the XAML gives it.
            if (MainWindow.GetApplication().IsActivated)
            {
                this.ActivationLabel.Content = "This copy is activated.";
            }
            // For example, if CurrentVersion prints as 2.1 and Beta is true, the label reads
            // "Version 2.1 Beta".
            this.VersionLabel.Content = "Version " + MainWindow.GetApplication().CurrentVersion.ToString() + (MainWindow.GetApplication().Beta ? " Beta" : string.Empty);
            this.WebsiteLink.Click += new RoutedEventHandler(this.LinkBmarkWeb_Click);
            this.CloseButton.Click += new RoutedEventHandler(this.OkButton_Click);
            App.PluginHost.WriteLog("About window opened");
        }

        /// <summary>
        /// Each click creates a new Credits window, and Activate brings it to the front.
        /// </summary>
        private void Label_Click(object sender, RoutedEventArgs e)
        {
            Credits credits = new Credits();
            credits.Show();
            credits.Activate();
        }

        private void LinkBmarkWeb_Click(object sender, RoutedEventArgs e)
        {
            App.PluginHost.WriteLog("Website link clicked");
            ProcessLaunch.Web("http://www.homepage.example/");
        }

        private void LinkLicense_Click(object sender, RoutedEventArgs e)
        {
            // The relative path resolves against the process's current working directory.
            ProcessLaunch.Start(@"data\License.txt");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            App.PluginHost.WriteLog("About window closed");
            this.Close();
        }
    }

    public sealed partial class Activate : Window
    {
        private string result;

        public Activate()
        {
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/Bmark;component/Common/Bmarkface2.ico"));
            this.InitializeComponent();
            App.PluginHost.WriteLog("Activate window opened");
        }

        /// <summary>
        /// Callers read this after the window closes; it is null if Close was pressed or the window
        /// was closed without pressing Uninstall.
        /// </summary>
        public string GetResult()
        {
            return this.result;
        }

        private void SetResult(string value)
        {
            this.result = value;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetResult(null);
            this.Close();
        }

        private void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            // The result is stored before logging, so the log line contains the entered text.
            this.SetResult(this.InputBox.Text);
            App.PluginHost.WriteLog("User activated Uninstall with license " + this.GetResult());
            this.Close();
        }
    }

    public sealed partial class App : System.Windows.Application
    {
        internal static string[] CommandLineArgs;
        internal static IBmarkApplication PluginHost;
        internal static System.Windows.Media.Imaging.BitmapFrame IconFrame;

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Throws if PluginHost is not a CylerioApplication. e.Handled is left false, so WPF
            // still ends the app after this returns.
            CylerioApplication.HandleException((CylerioApplication)App.PluginHost, e.Exception);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CommandLineArgs = e.Args;
            IconFrame = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("pack://application:,,,/Bmark;component/Common/Bmarkface2.ico", UriKind.RelativeOrAbsolute));
            // Pinning both cultures to en-US makes number and date formatting on the UI thread
            // independent of the machine's locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
        }
    }

    public sealed partial class Credits : Window
    {
        public Credits()
        {
            this.Icon = App.IconFrame;
            this.InitializeComponent();
        }
    }

    public sealed partial class License : Window
    {
        public License()
        {
            this.Icon = App.IconFrame;
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.License_Loaded);
        }

        private void License_Loaded(object sender, RoutedEventArgs e)
        {
            // ASCII decoding turns any non-ASCII bytes in the file into '?'.
            StreamReader reader = new StreamReader(@"data\License.txt", Encoding.ASCII);
            this.LicenseText.AppendText(reader.ReadToEnd());
            reader.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Only this button records agreement; Exit closes the window without setting the
            // state.
            App.PluginHost.SetState("LicenseAgreed", true);
            this.Close();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
