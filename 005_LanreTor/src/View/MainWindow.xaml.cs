/*
 * The main window. It is also the Windows Forms owner (IWin32Window) of the message boxes and the
 * folder dialog that MessageBoxService shows over it.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace LanreTor.View
{
    public partial class MainWindow : Window, System.Windows.Forms.IWin32Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public IntPtr Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        private void ExitClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
