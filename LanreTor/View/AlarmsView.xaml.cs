/*
 * Builds the alarm view model, loads both grids at once, then reloads them every minute until the
 * window closes.
 */
using LanreTor.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;

namespace LanreTor.View
{
	public partial class AlarmsView : Window
	{
		private readonly AlarmsViewModel alarmsViewModel;
		private readonly DispatcherTimer timer;

        public AlarmsView(PoolManager poolManager, IAlarmRepository alarmRepository)
        {
            InitializeComponent();

			alarmsViewModel = new AlarmsViewModel(poolManager, alarmRepository);

			this.DataContext = alarmsViewModel;

			alarmsViewModel.LoadAlarms(progressBar, statusText, dataGridActiveAlarm, dataGridHistory);

			timer = new DispatcherTimer();
			timer.Tick += timerOnTick;
			// 60000 ms is one minute, and the constructor's own load covers the first minute.
			timer.Interval = TimeSpan.FromMilliseconds(60000);
			timer.Start();
		}

		private void timerOnTick(object sender, EventArgs args)
		{
			alarmsViewModel.LoadAlarms(progressBar, statusText, dataGridActiveAlarm, dataGridHistory);
		}

		private void WindowClosed(object sender, EventArgs e)
		{
			// A running DispatcherTimer is held by the dispatcher, so without this stop it would
			// keep ticking and keep this window alive.
			timer.Stop();
		}
	}
}
