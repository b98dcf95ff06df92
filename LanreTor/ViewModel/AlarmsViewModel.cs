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

        private bool refreshRunning;

        internal AlarmsViewModel(PoolManager poolManager, IAlarmRepository alarmRepository)
        {
            this.poolManager = poolManager;
            this.alarmRepository = alarmRepository;
        }

        public string Title => Resources.Alarms;

        public string ActiveAlarms => Resources.Active_Alarms;

        public string Alarm => Resources.Alarm;

        public string Equipment => Resources.Equipment;

        public string Location => Resources.Location;

        public string StartDate => Resources.Start_Date;

        public string History => Resources.History;

        public string EndDate => Resources.End_Date;

        public string Duration => Resources.Duration;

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
                if (args.Error == null && args.Result != null)
                {
                    var loc = (List<List<Alarm>>)args.Result;
                    var olalarms = loc[0];
                    var rohistory = loc[1];

                    if (olalarms != null)
                    {
                        var view = CollectionViewSource.GetDefaultView((from q in (((List<Alarm>)dataGridAlarms.ItemsSource) ?? new List<Alarm>()) select q).ToList());
                        SortDescriptionCollection temp = null;
                        if (view != null)
                        {
                            temp = new SortDescriptionCollection();
                            foreach (SortDescription sortDescription in view.SortDescriptions)
                            {
                                temp.Add(sortDescription);
                            }
                        }
                        dataGridAlarms.ItemsSource = olalarms;
                        view = CollectionViewSource.GetDefaultView((from ab in (List<Alarm>)dataGridAlarms.ItemsSource select ab).ToList());

                        if (temp != null)
                        {
                            foreach (SortDescription sortDescription in temp)
                            {
                                view.SortDescriptions.Add(sortDescription);
                            }

                            view.Refresh();
                        }
                    }


                    if (rohistory != null)
                    {
                        var viewoh = CollectionViewSource.GetDefaultView((from q in (((List<Alarm>)dataGridHistory.ItemsSource) ?? new List<Alarm>()) select q).ToList());
                        SortDescriptionCollection tempoh = null;
                        if (viewoh != null)
                        {
                            tempoh = new SortDescriptionCollection();
                            foreach (SortDescription sortDescription in viewoh.SortDescriptions)
                            {
                                tempoh.Add(sortDescription);
                            }
                        }
                        dataGridHistory.ItemsSource = rohistory;
                        viewoh = CollectionViewSource.GetDefaultView((from ab in (List<Alarm>)dataGridHistory.ItemsSource select ab).ToList());

                        if (tempoh != null)
                        {
                            foreach (SortDescription sortDescription in tempoh)
                            {
                                viewoh.SortDescriptions.Add(sortDescription);
                            }

                            viewoh.Refresh();
                        }
                    }
                    statusText.Text = Resources.Last_refresh + DateTime.Now.ToLongTimeString();
                }
                else
                {
                    statusText.Text = Resources.Error_Please_check_log;
                }

                progressBar.Visibility = Visibility.Hidden;
                this.refreshRunning = false;
            };
            backgroundWorker.RunWorkerAsync();
        }
    }
}
