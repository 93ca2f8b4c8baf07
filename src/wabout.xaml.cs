/*
 * An About dialog that MainWindow opens modally, with a button that closes it.
 */
using System.Windows;
using System.Windows.Controls;
namespace WndHider
{
	/// <summary>
	/// WAbout.xaml 的交互逻辑
	/// </summary>
	public partial class WAbout : Window
	{
		public WAbout()
		{
            
			this.InitializeComponent();
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
            this.Close();
		}
	}
}
