/*
 * A modal credentials window bound to a new UserPassViewModel; its public ok flag tells the caller
 * which button closed it.
 */
using System.Windows;
using LanreTor.ViewModel;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for UserPassView.xaml
    /// </summary>
    public partial class UserPassView : Window
    {
        /// <summary>
        /// This stays false unless button1 closed the window, so the caller reads it after
        /// ShowDialog returns to tell OK from cancel.
        /// </summary>
        public bool ok = false;

        public UserPassView()
        {
            this.InitializeComponent();
            var userPassViewModel = new UserPassViewModel();
            DataContext = userPassViewModel;
        }

        private void button1Click(object sender, RoutedEventArgs e)
        {
            this.ok = true;
            Close();
        }

        private void button2Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
