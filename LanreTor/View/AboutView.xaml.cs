/*
 * Shows the program's version, copyright and site from a new AboutViewModel, and closes when its
 * Close command ends the view.
 */
using System.Windows;
using LanreTor.ViewModel;

namespace LanreTor.View
{
    public partial class AboutView : Window
    {
        public AboutView()
        {
            InitializeComponent();
            var aboutViewModel = new AboutViewModel();
            aboutViewModel.EditEnded += (s, e) => Close();
            DataContext = aboutViewModel;
        }
    }
}
