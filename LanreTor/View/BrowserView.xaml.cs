/*
 * Binds a new BrowserViewModel as the data context and closes the window whenever that view model
 * raises CloseRequested.
 */
using LanreTor.ViewModel;
using WelreNix.Util;
using System.Windows;

namespace LanreTor.View
{
	/// <summary>
	/// Interaction logic for BrowserView.xaml
	/// </summary>
	public partial class BrowserView : Window
	{
		public BrowserView()
		{
			InitializeComponent();
			BrowserViewModel browserViewModel = new BrowserViewModel();
			browserViewModel.CloseRequested += delegate
			{
				Close();
			};
			DataContext = browserViewModel;
		}
	}
}
