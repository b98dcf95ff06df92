/*
 * Binds a new BrowserViewModel as the data context and closes the window whenever that view model
 * raises CloseRequested.
 */
using LanreTor.ViewModel;
using WelreNix.Util;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;

namespace LanreTor.View
{
	/// <summary>
	/// Interaction logic for BrowserView.xaml
	/// </summary>
	public partial class BrowserView : Window, IComponentConnector
	{
		public BrowserView()
		{
			InitializeComponent();
			BrowserViewModel browserViewModel = new BrowserViewModel();
			browserViewModel.CloseRequested += delegate
			{
				Close();
			};
			base.DataContext = browserViewModel;
		}
	}
}
