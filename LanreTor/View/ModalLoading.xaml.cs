/*
 * Shows a loading window with the caller's message as its status text, bound to a new
 * ModalLoadingViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanreTor.View
{
    /// <summary>
    /// Interação lógica para ModalLoading.xaml
    /// </summary>
    public partial class ModalLoading : Window
    {
        public ModalLoading(string message)
        {
            InitializeComponent();
            DataContext = new ViewModel.ModalLoadingViewModel();
            statusText.Text = message;
        }
    }
}
