/*
 * Window that lists COMTRADE record history and opens a record's local file on double-click.
 * LoadHistory fetches records on a BackgroundWorker when the window opens and on each timer tick.
 * When the fetch completes, it attaches fault location results, swaps the grid's item source while
 * keeping the user's column sort, and updates the status line. The refreshRunning flag stops a
 * tick from starting a second load while one is still running, and the timer stops when the window
 * closes.
 */
using NLog;
using LanreTor.Domain;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.Domain.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using LanreTor.ViewModel;
using Comtrade = LanreTor.Domain.Model.Comtrade.Comtrade;
using System.Diagnostics;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for RecordsHistoryView.xaml
    /// </summary>
    public partial class RecordsHistoryView : Window
    {
        private readonly PoolManager poolManager;
        private readonly IComtradeRepository comtradeRepository;
        private readonly IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository;
        private readonly DispatcherTimer timer;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly RecordsHistoryViewModel recordsHistoryViewModel;
        /// <summary>
        /// Set and cleared on the UI thread, when a load starts and in the completion handler.
        /// </summary>
        private bool refreshRunning;
        FaultLocationResultService faultLocationResultService;

        public RecordsHistoryView(
            PoolManager poolManager,
            IComtradeRepository comtradeRepository,
            IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository,
            IFaultLocationRepository faultLocationRepository,
            IFaultLocationAlgorithmRepository faultLocationAlgorithmRepository,
            IPowerlineRepository powerlineRepository
            )
        {
            this.poolManager = poolManager;
            this.comtradeRepository = comtradeRepository;
            this.equipmentPoolManagerConfigRepository = equipmentPoolManagerConfigRepository;
            this.faultLocationResultService = new FaultLocationResultService(faultLocationRepository, faultLocationAlgorithmRepository, powerlineRepository);
            recordsHistoryViewModel = new RecordsHistoryViewModel();
            this.DataContext = recordsHistoryViewModel;
            // DataContext is assigned before InitializeComponent, so bindings resolve against the
            // view model as the XAML loads.
            InitializeComponent();

            LoadHistory();

            // Start the auto reload timer, to reload data automatically
            timer = new DispatcherTimer();
            timer.Tick += timerOnTick;
            // AutoPollingInterval is taken as minutes. For example, 5 gives 1000 * 60 * 5 = 300000
            // ms.
            timer.Interval = TimeSpan.FromMilliseconds(1000.0 * 60 * poolManager.EquipmentPoolManagerConfig.AutoPollingInterval);
            timer.Start();
        }

        private void timerOnTick(object sender, EventArgs args)
        {
            LoadHistory();
        }

        private void LoadHistory()
        {
            // A tick that arrives during a load is skipped rather than queued; the next tick tries
            // again.
            if (refreshRunning)
            {
                Logger.Debug(@"Still running refreshing of the Records History, waiting.");
                return;
            }

            Logger.Debug(@"Refreshing the Records History.");

            refreshRunning = true;

            mybar1.Visibility = Visibility.Visible;
            var worker = new BackgroundWorker();

            // DoWork runs on a thread-pool thread, so it only queries the repositories and never
            // touches controls.
            worker.DoWork += (object s, DoWorkEventArgs args) =>
            {
                args.Result = Domain.Service.Comtrade.GetRecordsHistory(comtradeRepository, equipmentPoolManagerConfigRepository);
            };

            // This handler runs back on the UI thread because the worker was started from it,
            // which lets it update the grid and status. A null result shows the error status and
            // leaves the grid unchanged.
            worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                if (args.Result != null)
                {
                    var records = (List<Comtrade>)args.Result;
                    // Fills in fault location results for the fetched records before they are
                    // shown.
                    faultLocationResultService.LoadFaultLocationResultList(records);

                    # region Preserve History Sorting
                    // Preserve the current sorting (in order to re-apply it afterwards).
                    var currentView = CollectionViewSource.GetDefaultView(comtradeHistoryDataGrid.ItemsSource);
                    // The sort descriptions are copied because assigning a new ItemsSource
                    // produces a new default view without the old sorting.
                    SortDescriptionCollection currentSortDescriptions = null;
                    if (currentView != null)
                    {
                        currentSortDescriptions = new SortDescriptionCollection();
                        foreach (var description in currentView.SortDescriptions)
                        {
                            currentSortDescriptions.Add(description);
                        }
                    }
                    # endregion

                    comtradeHistoryDataGrid.ItemsSource = records;

                    # region Set Column Sorting
                    currentView = CollectionViewSource.GetDefaultView(comtradeHistoryDataGrid.ItemsSource);
                    if (currentSortDescriptions != null)
                    {
                        foreach (var description in currentSortDescriptions)
                        {
                            currentView.SortDescriptions.Add(description);
                        }
                        // Refresh re-sorts the new records with the restored descriptions.
                        currentView.Refresh();
                    }
                    # endregion Set Column Sorting

                    statusText.Text = WelreNix.Util.Properties.Resources.Last_refresh + DateTime.Now.ToLongTimeString();
                }
                else
                {
                    statusText.Text = WelreNix.Util.Properties.Resources.Error_Please_check_log;
                }

                mybar1.Visibility = Visibility.Hidden;
                // Cleared only here, so the next load can start only after this one has finished.
                refreshRunning = false;
            };

            worker.RunWorkerAsync();
        }

        private void ComtradeHistoryDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A file opens only when the double-click lands on an element inside a grid cell and
            // exactly one row is selected.
            var data = e.MouseDevice.DirectlyOver;
            if (data != null && data is FrameworkElement)
            {
                if (((FrameworkElement)data).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        var comtradeRecord = grid.SelectedItem as Comtrade;
                        if (comtradeRecord != null)
                        {
                            var equipment = poolManager.EquipmentList.Find(o => o.Id == comtradeRecord.EquipmentId);

                            var localPath = Domain.Service.Comtrade.GetLocalComtradeRecordPath(
                                equipment,
                                comtradeRecord,
                                poolManager.EquipmentPoolManagerConfig.ComtradeDirectory
                                );

                            if (comtradeRecord.LocalData)
                            {
                                if (File.Exists(localPath))
                                {
                                    // Opens the file with the program associated with its type.
                                    Process.Start(localPath);
                                }
                                else
                                {
                                    statusText.Text = WelreNix.Util.Properties.Resources.File_not_found;
                                }
                            }
                            else
                            {
                                // The record has no local copy yet, so there is nothing to open.
                                statusText.Text = "Download first!";
                            }
                        }
                    }
                }
            }
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            // Stops the timer so ticks no longer trigger reloads after the window is gone.
            timer.Stop();
        }
    }
}
