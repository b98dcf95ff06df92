/*
 * Window for locating a line fault by hand from travelling-wave records taken at both ends of a
 * chosen line. All state lives in ManualFaultLocationViewModel. The handlers feed it the chosen
 * line, the record picked at each end, the timestamp switch and any typed timestamps, then call
 * LocateFault and SaveFaultLocationResults. Choosing a line and locating both run their view model
 * work on a BackgroundWorker while a modal loading dialog blocks input, and each worker's
 * completion closes that dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using LanreTor.ViewModel;
using LanreTor.Domain.Repository;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using WelreNix.Util.Properties;
using LanreTor.Domain.Model;
using System.Windows.Threading;
using NLog;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for ManualFaultLocationView.xaml
    /// </summary>
    public partial class ManualFaultLocationView : Window
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private ManualFaultLocationViewModel manualFaultLocationViewModel;

        public ManualFaultLocationView(IPowerlineRepository powerTransmissionLineRepository, IFaultLocationRepository faultLocationRepository,
            IFaultLocationAlgorithmRepository faultLocationAlgorithmRepository, IComtradeRepository comtradeRecordsRepository,
            string comtradeRecordsLocalPath)
        {
            InitializeComponent();
            manualFaultLocationViewModel = new ManualFaultLocationViewModel(powerTransmissionLineRepository,
                faultLocationRepository, faultLocationAlgorithmRepository, comtradeRecordsRepository, comtradeRecordsLocalPath);

            DataContext = manualFaultLocationViewModel;

            // The record list boxes are fed straight from the view model's collections, not
            // through bindings, and the line selection handler reassigns them after reloading.
            comboBox_PowerTransmissionLine.ItemsSource = manualFaultLocationViewModel.PowerTransmissionLineCollection;
            listBox_TravelingWaveRecordItemsFromSource.ItemsSource = manualFaultLocationViewModel.TravelingWaveRecordItemsFromSource;
            listBox_TravelingWaveRecordItemsFromTarget.ItemsSource = manualFaultLocationViewModel.TravelingWaveRecordItemsFromTarget;

            Logger.Info("Manual Fault Location: started.");
        }

        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Logger.Info("Manual Fault Location: canceled.");
        }

        private void button_Save_Click(object sender, RoutedEventArgs e)
        {
            manualFaultLocationViewModel.SaveFaultLocationResults();
        }

        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (manualFaultLocationViewModel.SaveResults)
            {
                // The user is asked only when the view model reports a result to save. Yes saves
                // and then closes, No closes without saving, and any other answer leaves the
                // window open.
                var messageBoxResult = manualFaultLocationViewModel.GetService<Services.IMessageBoxService>()
                    .ShowQuestionMessage(WelreNix.Util.Properties.Resources.Would_you_like_to_save_the_fault_location_result, true);
                if (messageBoxResult == Services.MessageBoxResult.Yes)
                {
                    // The save handler ignores its arguments, so nulls are enough here.
                    button_Save_Click(null, null);
                    Close();
                    Logger.Info("Manual Fault Location: finished.");
                }
                else if (messageBoxResult == Services.MessageBoxResult.No)
                {
                    Close();
                    Logger.Info("Manual Fault Location: finished and the result was not saved.");
                }
            }
            else
            {
                Close();
                Logger.Info("Manual Fault Location: finished.");
            }
        }

        private void button_Locate_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Manual Fault Location: working...");
            ModalLoading modalLoading = new ModalLoading(WelreNix.Util.Properties.Resources.Manual_fault_location_is_running_Please_wait);
            bool faultWasFound = false;
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            // LocateFault runs off the UI thread and hands its result through the captured flag,
            // which is read only in the completion handler after DoWork has ended. If LocateFault
            // throws, the error is logged and shown to the user.
            backgroundWorker.DoWork += (s, args) =>
            {
                faultWasFound = manualFaultLocationViewModel.LocateFault();
            };
            // The worker is created on the UI thread, so this handler runs there and may close the
            // dialog.
            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                if (args.Error != null)
                {
                    Logger.Error($"Manual Fault Location: failed. Reason: {args.Error.Message}");
                    manualFaultLocationViewModel.GetService<Services.IMessageBoxService>().ShowErrorMessage(WelreNix.Util.Properties.Resources.Unable_to_locate_fault_Check_the_log_messages_file);
                }
                else if (faultWasFound)
                {
                    Logger.Info("Manual Fault Location: fault was found.");
                }
                else
                {
                    Logger.Info("Manual Fault Location: fault was not found.");
                }
                modalLoading.Close();
            };
            // The worker must start before ShowDialog, which blocks here until the completion
            // handler closes the dialog.
            backgroundWorker.RunWorkerAsync();
            modalLoading.ShowDialog();
        }

        private void comboBox_PowerTransmissionLine_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ModalLoading modalLoading = new ModalLoading(WelreNix.Util.Properties.Resources.Listing_traveling_wave_records_from_repository);
            // The selected line is read on the UI thread before the worker starts, because the
            // combo box can't be touched from DoWork.
            var powerTransmissionLine = (Powerline)comboBox_PowerTransmissionLine.SelectedItem;
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (s, args) =>
            {
                manualFaultLocationViewModel.PowerTransmissionLine = powerTransmissionLine;
            };
            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                // Reassigned after the setter finishes so the list boxes show whatever collections
                // the view model now holds.
                listBox_TravelingWaveRecordItemsFromSource.ItemsSource = manualFaultLocationViewModel.TravelingWaveRecordItemsFromSource;
                listBox_TravelingWaveRecordItemsFromTarget.ItemsSource = manualFaultLocationViewModel.TravelingWaveRecordItemsFromTarget;
                modalLoading.Close();
            };
            backgroundWorker.RunWorkerAsync();
            modalLoading.ShowDialog();
        }

        private void listBox_SelectRecordFromSource_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and that null is passed on to
            // the view model.
            manualFaultLocationViewModel.TravelingWaveRecordFromSource = (Domain.Model.Comtrade.Comtrade)listBox_TravelingWaveRecordItemsFromSource.SelectedItem;
        }

        private void listBox_SelectRecordFromTarget_SelectionChanged(object sender, RoutedEventArgs e)
        {
            manualFaultLocationViewModel.TravelingWaveRecordFromTarget = (Domain.Model.Comtrade.Comtrade)listBox_TravelingWaveRecordItemsFromTarget.SelectedItem;
        }

        private void checkBox_EnableTimestamp_Check(object sender, RoutedEventArgs e)
        {
            // The check box is two-state, so IsChecked is never null and the cast holds. Checking
            // and unchecking both land here.
            manualFaultLocationViewModel.TimestampInputEnabled = (bool)checkbox_EnableTimestamp.IsChecked;
        }

        private void textbox_TimestampFromSource_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The TextBox binding is one-way, so typed text is copied back by hand into the single
            // timestamp slot. Empty text is skipped, which keeps the last non-empty value, and
            // lists with any other count are left untouched.
            e.Handled = true;
            var textBox = (sender as TextBox);
            if (!String.IsNullOrEmpty(textBox.Text))
            {
                if (manualFaultLocationViewModel.TimestampFromSource.Count == 1)
                {
                    manualFaultLocationViewModel.TimestampFromSource[0] = textBox.Text;
                }
            }
        }

        private void textbox_TimestampFromTarget_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule as the terminal A box, applied to the terminal B timestamp.
            e.Handled = true;
            var textBox = (sender as TextBox);
            if (!String.IsNullOrEmpty(textBox.Text))
            {
                if (manualFaultLocationViewModel.TimestampFromTarget.Count == 1)
                {
                    manualFaultLocationViewModel.TimestampFromTarget[0] = textBox.Text;
                }
            }
        }

        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var listBox = (sender as ListBox);
            // Looks up the border named Bd in the list box template and clears its padding. Only
            // the terminal B timestamp list uses this.
            var border = (Border)listBox.Template.FindName("Bd", listBox);
            border.Padding = new Thickness(0.0);
        }
    }
}
