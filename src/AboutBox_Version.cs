/*
 * Shows the running assembly's name and its version, prefixed with バージョン, in an about window that
 * closes on OK. The labels are set only after InitializeComponent, which creates them from the
 * XAML.
 */
using System.Reflection;
using System.Windows;

namespace bigui
{
    /// <summary>
    /// AboutBox_Version.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutBox_Version : Window
    {
        public AboutBox_Version()
        {
            InitializeComponent();

            // プログラム名とバージョンはアセンブリから取得
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            lblProduct.Content = name.Name;
            lblVersion.Content = "バージョン " + name.Version.ToString();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
