using System.Reflection;
using System.Windows;

namespace AboutGui_WpfApp
{
    /// <summary>
    /// Help > About: the program's title and the version of the running assembly.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            VersionLabel.Content = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
