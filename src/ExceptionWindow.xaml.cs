using System;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace PELRETEC
{
    public partial class ExceptionWindow : Window
    {
        /// <summary>
        /// Backs the window title through the binding in ExceptionWindow.xaml.
        /// </summary>
        public static readonly DependencyProperty ExceptionTitleProperty = DependencyProperty.Register("ExceptionTitle", typeof(string), typeof(ExceptionWindow), new UIPropertyMetadata(null));
        public string ExceptionTitle
        {
            get { return (string)GetValue(ExceptionTitleProperty); }
            set { SetValue(ExceptionTitleProperty, value); }
        }

        /// <summary>
        /// update: 0 keeps the label and sets its text, 1 hides it, 2 leaves the XAML text as it
        /// is; other values also leave it unchanged.
        /// </summary>
        public ExceptionWindow(Exception ex, byte update)
        {
            this.InitializeComponent();

            this.MainText.Text = ex.Message + "\n";
            this.MainText.Text = this.MainText.Text + ex.TargetSite + "\n";
            this.MainText.Text = this.MainText.Text + ex.StackTrace + "\n";

            this.TextBox.Text = "Please send us a screenshot of this window to our Discord channel or our email: feedback@support.example" + Environment.NewLine + "We will investigate this problem as soon as possible. Thanks!";

            switch (update)
            {
                case 0:
                    this.Update_Label.Content = "Check for updates";
                    break;

                case 1:
                    this.Update_Label.Visibility = Visibility.Collapsed;
                    break;

                case 2:
                    break;
            }
        }

        public MessageBoxResult Open(string Text, string Title, bool TerminateApp, bool StartupError)
        {
            string AppVersionString1 = "";

            try
            {
                AppVersionString1 = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                AppVersionString1 = AppVersionString1.Remove(AppVersionString1.Length - 2);
                this.DebugInfo.Content = AppVersionString1 + " Debug Info:";
            }
            catch { }

            this.ExceptionTitle = Title;
            // The caller's text goes before the exception details that the constructor put in
            // MainText.
            this.MainText.Text = Text + "\n" + this.MainText.Text;

            try
            {
                string CurCulture = "";
                try
                {
                    CurCulture = Thread.CurrentThread.CurrentCulture.Name;
                }
                catch { }

                // Any failure here, including a missing key or a null key, falls through to the
                // "Failed to retrive." text.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                this.ProductName.Content = key.GetValue("ProductName") as string;
                this.BuildLabEx.Text = (key.GetValue("BuildLabEx") as string) + CurCulture;
                try
                {
                    this.BuildLabEx.Text.ToString();
                }
                catch
                {
                    this.BuildLabEx.Text = (key.GetValue("BuildLab") as string) + CurCulture;
                }
            }
            catch
            {
                this.ProductName.Content = "Failed to retrive.";
                this.BuildLabEx.Text = "Failed to retrive.";

            }

            try
            {
                // The splash windows may not exist or may already be closed at this point, so
                // errors are ignored.
                MainWindow.SplashBase.Close();
                MainWindow.SplashProgress.Close();
            }
            catch { }

            try
            {
                SystemSounds.Exclamation.Play();
                // This blocks until the user closes the window, so the return value below only
                // comes after the dialog is dismissed.
                this.ShowDialog();
            }
            catch { }



            // OK tells the caller to terminate; Cancel tells it to continue, and for a startup
            // error the splash screen is shown again first.
            if (TerminateApp)
            {
                return MessageBoxResult.OK;
            }
            else
            {
                if (StartupError)
                {
                    try { MainWindow.SplashBase.Show(); }
                    catch { }
                }
                return MessageBoxResult.Cancel;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Update_Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(@"https://updates.example");
        }

        private void Update_Label_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor override applies to the whole app, so MouseLeave must reset it to null,
            // or the hand cursor stays.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Update_Label_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
