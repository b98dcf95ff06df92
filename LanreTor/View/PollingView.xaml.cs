using Microsoft.Win32;
using NLog;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using WelreNix.Util.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace LanreTor.View
{
    public partial class PollingView : Window
    {
        #region Private
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private PollingViewModel pollingViewModel = null;
        private Dictionary<string, string> previousText;
        #endregion

        #region Constructors
        public PollingView(IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository)
        {
            InitializeComponent();

            pollingViewModel = new PollingViewModel(equipmentPoolManagerConfigRepository);
            pollingViewModel.CloseRequested += (s, e) => { Close(); };
            this.DataContext = pollingViewModel;

            buttonRecordsPath.Focus();

            previousText = new Dictionary<string, string>();
        }
        #endregion

        #region Public
        /// <summary>
        /// Checks if the configuration has changed.
        /// </summary>
        /// <returns>Returns true if an information has changed, otherwise false.</returns>
        public bool ConfigurationHasChanged()
        {
            return pollingViewModel.ConfigurationHasChanged;
        }
        #endregion

        #region Events
        private void FileDialogClick(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                CheckFileExists = false,
                ValidateNames = false,
                CheckPathExists = true,
                FileName = WelreNix.Util.Properties.Resources.Select_Folder,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            if (dlg.ShowDialog() == true)
            {
                textBoxComtradePath.Text = System.IO.Path.GetDirectoryName(dlg.FileName);
            }
        }

        /// <summary>
        /// Validates numbers only in a TextBox control, storing its previous content in case of failure for recovery.
        /// </summary>
        private void textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Regex regex = new Regex("[^0-9]");

            TextBox textBox = sender as TextBox;

            if (!string.IsNullOrEmpty(textBox.Text)
                && regex.IsMatch(textBox.Text))
            {
                textBox.Text = previousText.ContainsKey(textBox.Name) ? previousText[textBox.Name] : "";
                textBox.SelectionStart = textBox.Text.Length;
                e.Handled = true;
            }
            else
            {
                previousText[textBox.Name] = textBox.Text;
            }
        }

        /// <summary>
        /// Updates the model with the new value whenever the user leaves the control
        /// </summary>
        private void textBox_SqlLimit_LostFocus(object sender, RoutedEventArgs e)
        {
            pollingViewModel.RepositoryRequestLimit = pollingViewModel.ValidateValue(pollingViewModel.SQLLimit, textBox_SqlLimit.Text);
        }

        /// <summary>
        /// Updates the model with the new value whenever the user leaves the control
        /// </summary>
        private void textBox_ManualAge_LostFocus(object sender, RoutedEventArgs e)
        {
            pollingViewModel.AgeOfAvailableComtradeRecordsForDisplay = pollingViewModel.ValidateValue(pollingViewModel.ManualComtradeAge, textBox_ManualAge.Text);
        }

        /// <summary>
        /// Updates the model with the new value whenever the user leaves the control
        /// </summary>
        private void textBox_AutoRefreshInterval_LostFocus(object sender, RoutedEventArgs e)
        {
            pollingViewModel.AutoRefreshTimeInterval = pollingViewModel.ValidateValue(pollingViewModel.AutoRefreshingInterval, textBox_AutoRefreshInterval.Text);
        }

        /// <summary>
        /// Updates the model with the new value whenever the user leaves the control
        /// </summary>
        private void textBox_AutoPoolInterval_LostFocus(object sender, RoutedEventArgs e)
        {
            pollingViewModel.AutoPollingTimeInterval = pollingViewModel.ValidateValue(pollingViewModel.AutoPollingInterval, textBox_AutoPoolInterval.Text);
        }

        /// <summary>
        /// Updates the model with the new value whenever the user leaves the control
        /// </summary>
        private void textBox_AutoAge_LostFocus(object sender, RoutedEventArgs e)
        {
            pollingViewModel.AgeOfAvailableComtradeRecordsForAutomaticDownload = pollingViewModel.ValidateValue(pollingViewModel.AutoPollingComtradeAge, textBox_AutoAge.Text);
        }

        /// <summary>
        /// Updates the model with the new value whenever the user leaves the control
        /// </summary>
        private void textBox_WebServiceLimit_LostFocus(object sender, RoutedEventArgs e)
        {
            pollingViewModel.EquipmentRequestLimit = pollingViewModel.ValidateValue(pollingViewModel.EquipmentWebServiceLimit, textBox_WebServiceLimit.Text);
        }
        #endregion
    }
}
