/*
 * Lets the operator filter stored recordings, then open or delete them. The search handler turns
 * the cause text, type choice, date range and selected equipment into one SQL WHERE clause. It
 * passes the clause to the repository on a BackgroundWorker and fills the grid when the worker
 * finishes, while a modal loading window blocks the UI. Delete also runs on a worker and then
 * re-runs the search with the same filters, so the grid shows what is left.
 */
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Repository;
using LanreTor.Domain.Service;
using LanreTor.ViewModel;
using WelreNix.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Services;

namespace LanreTor.View
{
	/// <summary>
	/// Interaction logic for ComtradeSearchView.xaml
	/// </summary>
	public partial class ComtradeSearchView : Window, INotifyPropertyChanged
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		private readonly IComtradeRepository comtradeRepository;

		private readonly IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository;

		private readonly PoolManager poolManager;

		private ComtradeSearchViewModel comtradeSearchViewModel;

		private bool updateViewGrid;

		/// <summary>
		/// Raises PropertyChanged only when set to true, so listeners see each refresh after a
		/// delete; setting it to false is silent.
		/// </summary>
		public bool UpdateViewGrid
		{
			get
			{
				return updateViewGrid;
			}
			set
			{
				updateViewGrid = value;
				if (value)
				{
					OnPropertyChanged("UpdateViewGrid");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ComtradeSearchView(PoolManager poolManager, IComtradeRepository comtradeRepository, IEquipmentPoolManagerConfigRepository equipmentPoolManagerConfigRepository)
		{
			InitializeComponent();
			comtradeSearchViewModel = new ComtradeSearchViewModel(poolManager);
			DataContext = comtradeSearchViewModel;
			this.poolManager = poolManager;
			this.comtradeRepository = comtradeRepository;
			this.equipmentPoolManagerConfigRepository = equipmentPoolManagerConfigRepository;
		}

		/// <summary>
		/// Each filter appends a clause and sets hasCondition, and later clauses put AND in front only
		/// when hasCondition is already set, so the clause never starts with AND.
		/// </summary>
		private void buttonSearchClick(object sender, RoutedEventArgs e)
		{
			ModalLoading modalLoading = new ModalLoading(WelreNix.Util.Properties.Resources.Searching_comtrades);
			buttonSearch.IsEnabled = false;
			comtradeSearchDataGrid.IsEnabled = false;
			string queryWhere = string.Empty;
			bool hasCondition = false;
			List<Domain.Model.Equipment.Equipment> selectedEquipment = new List<Domain.Model.Equipment.Equipment>(listBoxEquipmentList.SelectedItems.Cast<Domain.Model.Equipment.Equipment>());
			if (textBox_Cause.Text != string.Empty)
			{
				// The column and the typed text are both lowered for a case-insensitive match, and
				// single quotes are doubled so a quote in the cause stays inside the LIKE literal.
				queryWhere = queryWhere + " LOWER(reason) LIKE '%" + textBox_Cause.Text.ToLower().Replace("'", "''") + "%' ";
				hasCondition = true;
			}
			if (comboBox_Type.SelectedItem != null && comboBox_Type.Text != WelreNix.Util.Properties.Resources.All)
			{
				if (hasCondition)
				{
					queryWhere += " AND ";
				}
				queryWhere = queryWhere + "(" + comtradeSearchViewModel.GetSQLQuery("type", comboBox_Type.SelectedIndex) + ")";
				hasCondition = true;
			}
			if (datePicker1.SelectedDate.HasValue)
			{
				if (hasCondition)
				{
					queryWhere += " AND ";
				}
				// The start date counts from midnight and the end date runs to 23:59:59, so both
				// chosen days are included in full.
				queryWhere = queryWhere + " trigger >= '" + ((DateTime)datePicker1.SelectedDate).ToString("yyyy-MM-dd 00:00:00", CultureInfo.InvariantCulture) + "' ";
				hasCondition = true;
			}
			if (datePicker2.SelectedDate.HasValue)
			{
				if (hasCondition)
				{
					queryWhere += " AND ";
				}
				queryWhere = queryWhere + " trigger <= '" + ((DateTime)datePicker2.SelectedDate).ToString("yyyy-MM-dd 23:59:59", CultureInfo.InvariantCulture) + "' ";
				hasCondition = true;
			}
			int count = selectedEquipment.Count();
			int listed = 0;
			if (count > 0)
			{
				// Selected equipment ids are ORed inside one parenthesised group that joins the
				// other filters by AND. Example: cause "Arc" with ids 3 and 7 gives LOWER(reason)
				// LIKE '%arc%' AND ( "equipmentId" = 3 OR "equipmentId" = 7 ).
				queryWhere = ((!hasCondition) ? (queryWhere + " (") : (queryWhere + " AND ("));
				foreach (Domain.Model.Equipment.Equipment equipment in selectedEquipment)
				{
					listed++;
					queryWhere = queryWhere + " \"equipmentId\" = " + equipment.Id.ToString(CultureInfo.InvariantCulture);
					if (listed < count)
					{
						queryWhere += " OR ";
						continue;
					}
					queryWhere += " ) ";
				}
			}
			// Any() on a string is true when it has at least one character, so WHERE is added only
			// if some filter was set; with no filters the query is unfiltered.
			if (queryWhere.Any())
			{
				queryWhere = " WHERE " + queryWhere;
			}
			// The worker is started before ShowDialog because ShowDialog blocks until the
			// completed handler closes the loading window, and that handler runs back on the UI
			// thread.
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += delegate(object s, DoWorkEventArgs args)
			{
				args.Result = comtradeRepository.GetRecordsWithLimit(queryWhere, 1000);
			};
			backgroundWorker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
			{
				// When the query failed (the repository logs why) or the result is null only the
				// loading window closes, and the grid and buttons keep the disabled state set above.
				if (args.Error == null && args.Result != null)
				{
					List<Domain.Model.Comtrade.Comtrade> records = (List<Domain.Model.Comtrade.Comtrade>)args.Result;
					comtradeSearchViewModel.LoadEquipmentNames(records);
					comtradeSearchDataGrid.IsEnabled = true;
					comtradeSearchDataGrid.ItemsSource = records.ToList();
					buttonSearch.IsEnabled = true;
					labelTotal.Content = WelreNix.Util.Properties.Resources.Total + comtradeSearchDataGrid.Items.Count.ToString(CultureInfo.InvariantCulture);
					buttonSelectAll.IsEnabled = true;
					buttonDeselectAll.IsEnabled = true;
					buttonDelete.IsEnabled = true;
				}
				modalLoading.Close();
			};
			backgroundWorker.RunWorkerAsync();
			modalLoading.ShowDialog();
		}

		private void DataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				FrameworkElement frameworkElement = e.MouseDevice.DirectlyOver as FrameworkElement;
				// Acts only when the element under the mouse sits directly in a grid cell, so
				// double-clicks on headers or empty space do nothing.
				if (frameworkElement == null || !(frameworkElement.Parent is DataGridCell))
				{
					return;
				}
				DataGrid dataGrid = sender as DataGrid;
				// Needs exactly one selected row, matches its record to equipment by EquipmentId,
				// and does nothing if either is missing or the file is absent. Process.Start opens
				// the file with the program the shell associates with its extension.
				if (dataGrid != null && dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count == 1)
				{
					Domain.Model.Comtrade.Comtrade comtradeRecord = dataGrid.SelectedItem as Domain.Model.Comtrade.Comtrade;
					if (comtradeRecord != null)
					{
						Domain.Model.Equipment.Equipment equipment = this.poolManager.EquipmentList.FirstOrDefault(o => o.Id == comtradeRecord.EquipmentId);
						if (equipment != null)
						{
							string localComtradeRecordPath = Domain.Service.Comtrade.GetLocalComtradeRecordPath(equipment, comtradeRecord, poolManager.EquipmentPoolManagerConfig.ComtradeDirectory);
							if (File.Exists(localComtradeRecordPath))
							{
								Process.Start(localComtradeRecordPath);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error($"Error in mouse double click on Records Search datagrid. Reason: {ex.Message}");
				throw;
			}
		}

		private void buttonSelectAllClick(object sender, RoutedEventArgs e)
		{
			comtradeSearchDataGrid.SelectAll();
			comtradeSearchDataGrid.Focus();
		}

		private void buttonDeSelectAllClick(object sender, RoutedEventArgs e)
		{
			comtradeSearchDataGrid.UnselectAll();
		}

		private void buttonDeleteClick(object sender, RoutedEventArgs e)
		{
			if (comtradeSearchViewModel.GetService<IMessageBoxService>().ShowQuestionMessage(WelreNix.Util.Properties.Resources.Are_you_sure_you_want_to_delete_this_item, cancelbutton: false) == Services.MessageBoxResult.Yes)
			{
				ModalLoading modalLoading = new ModalLoading(WelreNix.Util.Properties.Resources.Searching_comtrades);
				buttonSearch.IsEnabled = false;
				buttonDelete.IsEnabled = false;
				buttonSelectAll.IsEnabled = false;
				buttonDeselectAll.IsEnabled = false;
				BackgroundWorker backgroundWorker = new BackgroundWorker();
				// The selection is read here on the UI thread and handed to the worker, which
				// deletes through the domain service using the pool's equipment list and the
				// repository's current config.
				IList comtradeList = comtradeSearchDataGrid.SelectedItems;
				backgroundWorker.DoWork += delegate
				{
					Domain.Service.Comtrade.DeleteRecords(comtradeRepository, comtradeList, poolManager.EquipmentList, equipmentPoolManagerConfigRepository.GetConfig());
				};
				backgroundWorker.RunWorkerCompleted += delegate
				{
					// The repeated search opens its own modal loading window, so the lines after
					// it run only once that search has finished; then the buttons come back and
					// this loading window closes.
					buttonSearchClick(null, null);
					buttonSearch.IsEnabled = true;
					buttonDelete.IsEnabled = true;
					buttonSelectAll.IsEnabled = true;
					buttonDeselectAll.IsEnabled = true;
					modalLoading.Close();
					UpdateViewGrid = true;
				};
				if (comtradeList != null)
				{
					backgroundWorker.RunWorkerAsync();
				}
				modalLoading.ShowDialog();
			}
		}

		private void comboBox_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// All three option groups are hidden first. Then index 1 shows the fault options, 2
			// the disturbance options and 4 the steady-state options; any other index leaves all
			// three hidden.
			comtradeSearchViewModel.FaultOptionsVisible = false;
			comtradeSearchViewModel.DisturbanceOptionsVisible = false;
			comtradeSearchViewModel.SteadyStateOptionsVisible = false;
			switch (comboBox_Type.SelectedIndex)
			{
			case 1:
				comtradeSearchViewModel.FaultOptionsVisible = true;
				break;
			case 2:
				comtradeSearchViewModel.DisturbanceOptionsVisible = true;
				break;
			case 4:
				comtradeSearchViewModel.SteadyStateOptionsVisible = true;
				break;
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
