/*
 * Loads active alarms and alarm history in the background and puts them into two data grids.
 * LoadAlarms ignores a call while an earlier refresh is still running. It shows the progress bar,
 * and in DoWork it reads the pool manager's RPV list and asks the Alarm domain service for both
 * lists. RunWorkerCompleted runs on the thread that started the worker, so it can touch the grids:
 * it swaps each grid's ItemsSource, carries over sort descriptions, and writes either a
 * last-refresh time or an error message into the status text. The refreshRunning flag is shared
 * between the two handlers and is cleared only at the end of the completed handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    internal class AlarmsViewModel : ControlViewModelBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly PoolManager poolManager;
        private readonly IAlarmRepository alarmRepository;

        /// <summary>
        /// True from the start of a refresh until its completed handler finishes, so overlapping
        /// timer or button calls are dropped rather than queued.
        /// </summary>
        private bool refreshRunning;

        internal AlarmsViewModel(PoolManager poolManager, IAlarmRepository alarmRepository)
        {
            this.poolManager = poolManager;
            this.alarmRepository = alarmRepository;
        }

        /// <summary>
        /// These properties expose localized labels for the bound column headers and captions.
        /// </summary>
        public string Title => Resources.Alarms;

        public string ActiveAlarms => Resources.Active_Alarms;

        public string Alarm => Resources.Alarm;

        public string Equipment => Resources.Equipment;

        public string Location => Resources.Location;

        public string StartDate => Resources.Start_Date;

        public string History => Resources.History;

        public string EndDate => Resources.End_Date;

        public string Duration => Resources.Duration;

        /// <summary>
        /// The controls are passed in and changed directly, so this must be called from the UI
        /// thread that owns them.
        /// </summary>
        internal void LoadAlarms(ProgressBar progressBar, TextBlock statusText, DataGrid dataGridAlarms,
            DataGrid dataGridHistory)

        {
            if (this.refreshRunning)
            {
                Logger.Debug("Still running refreshing Alarms, waiting.");
                return;
            }

            Logger.Debug("Refreshing Alarms.");
            this.refreshRunning = true;
            progressBar.Visibility = Visibility.Visible;

            var backgroundWorker = new BackgroundWorker();
            // Runs on a worker thread and touches no controls. It only builds the result: index 0
            // holds the active alarms and index 1 the history.
            backgroundWorker.DoWork += (s, args) =>
            {
                var rpvList = this.poolManager.RPVList;
                args.Result = new List<List<Alarm>>
                {
                    Domain.Service.Alarm.GetAlarmOn(this.alarmRepository, rpvList),
                    Domain.Service.Alarm.GetAlarmHistory(this.alarmRepository, rpvList)
                };
            };

            backgroundWorker.RunWorkerCompleted += (s, args) =>
            {
                // A throw in DoWork arrives here as args.Error, so both grids keep their old
                // contents and only the status text changes.
                if (args.Error == null && args.Result != null)
                {
                    var alarmLists = (List<List<Alarm>>)args.Result;
                    var activeAlarms = alarmLists[0];
                    var alarmHistory = alarmLists[1];

                    // A null list leaves that grid as it was, while the other grid is still
                    // updated.
                    if (activeAlarms != null)
                    {
                        // Takes a copy of the current items, or an empty list when the grid has no
                        // source yet, to collect the sort descriptions before ItemsSource is
                        // replaced.
                        var view = CollectionViewSource.GetDefaultView((from alarm in (((List<Alarm>)dataGridAlarms.ItemsSource) ?? new List<Alarm>()) select alarm).ToList());
                        SortDescriptionCollection sortDescriptions = null;
                        if (view != null)
                        {
                            sortDescriptions = new SortDescriptionCollection();
                            foreach (SortDescription sortDescription in view.SortDescriptions)
                            {
                                sortDescriptions.Add(sortDescription);
                            }
                        }
                        // Replacing ItemsSource drops the grid's previous view, which is why the
                        // sorts were saved first.
                        dataGridAlarms.ItemsSource = activeAlarms;
                        view = CollectionViewSource.GetDefaultView((from alarm in (List<Alarm>)dataGridAlarms.ItemsSource select alarm).ToList());

                        // The saved sorts are added back and Refresh reapplies the order.
                        if (sortDescriptions != null)
                        {
                            foreach (SortDescription sortDescription in sortDescriptions)
                            {
                                view.SortDescriptions.Add(sortDescription);
                            }

                            view.Refresh();
                        }
                    }


                    if (alarmHistory != null)
                    {
                        // Handles the history grid in the same way as the active grid above.
                        var historyView = CollectionViewSource.GetDefaultView((from alarm in (((List<Alarm>)dataGridHistory.ItemsSource) ?? new List<Alarm>()) select alarm).ToList());
                        SortDescriptionCollection historySortDescriptions = null;
                        if (historyView != null)
                        {
                            historySortDescriptions = new SortDescriptionCollection();
                            foreach (SortDescription sortDescription in historyView.SortDescriptions)
                            {
                                historySortDescriptions.Add(sortDescription);
                            }
                        }
                        dataGridHistory.ItemsSource = alarmHistory;
                        historyView = CollectionViewSource.GetDefaultView((from alarm in (List<Alarm>)dataGridHistory.ItemsSource select alarm).ToList());

                        if (historySortDescriptions != null)
                        {
                            foreach (SortDescription sortDescription in historySortDescriptions)
                            {
                                historyView.SortDescriptions.Add(sortDescription);
                            }

                            historyView.Refresh();
                        }
                    }
                    // The time is shown only when the worker succeeded. Otherwise the user is sent
                    // to the log.
                    statusText.Text = Resources.Last_refresh + DateTime.Now.ToLongTimeString();
                }
                else
                {
                    statusText.Text = Resources.Error_Please_check_log;
                }

                // Runs on both the success and error paths, so the next LoadAlarms call is
                // accepted.
                progressBar.Visibility = Visibility.Hidden;
                this.refreshRunning = false;
            };
            backgroundWorker.RunWorkerAsync();
        }
    }
}
