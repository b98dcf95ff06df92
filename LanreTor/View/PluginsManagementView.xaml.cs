using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace LanreTor.View
{
    /// <summary>
    /// Interação lógica para PluginsManagementView.xaml
    /// </summary>
    public partial class PluginsManagementView : Window
    {
        #region Private
        private ViewModel.PluginsManagementViewModel pluginsManagementViewModel;

        int selectedIndex;
        #endregion

        #region Constructors

        public PluginsManagementView()
        {
            InitializeComponent();

            pluginsManagementViewModel = new ViewModel.PluginsManagementViewModel();
            DataContext = pluginsManagementViewModel;

            selectedIndex = -1;
        }

        #endregion

        #region Events

        /// <summary>
        /// Opens the plugin installation window.
        /// </summary>
        private void button_NewInstall_Click(object sender, RoutedEventArgs e)
        {
            pluginsManagementViewModel.InstallPlugin();
            selectedIndex = -1;
        }

        /// <summary>
        /// Uninstall the selected plugin
        /// </summary>
        private void button_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_Plugins.SelectedIndex > -1)
            {
                Domain.Model.Plugin plugin = (Domain.Model.Plugin)dataGrid_Plugins.SelectedItem;
                pluginsManagementViewModel.UninstallPlugin(plugin);
                selectedIndex = -1;
            }
        }

        /// <summary>
        /// Closes the view.
        /// </summary>
        private void button_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Storages the new selected cell location in order to be able to restore the previous one if checkboxes are 
        /// updated -  for the sake of usability.
        /// </summary>
        private void dataGrid_Plugins_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dataGrid_Plugins.SelectedItem != null)
            {
                pluginsManagementViewModel.SelectedPlugin = (Domain.Model.Plugin)dataGrid_Plugins.SelectedItem;
                selectedIndex = dataGrid_Plugins.Items.IndexOf(dataGrid_Plugins.SelectedItem);
            }
        }

        /// <summary>
        /// Forces the Datagrid item update operations to be performed sequentially before executing the layout system cycle.
        /// This is the only way to ensure UI order on the plugins datagrid.
        /// </summary>
        private void Window_PluginsManagement_Loaded(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty,
                typeof(DataGrid));
            
            if (descriptor != null)
            {
                descriptor.AddValueChanged(dataGrid_Plugins, itemSource_Changed);
            }
        }

        private void Window_PluginsManagement_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            pluginsManagementViewModel.StopUpdating();
            // The descriptor holds the grid and this window while the handler stays added.
            DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid))?.RemoveValueChanged(dataGrid_Plugins, itemSource_Changed);
        }

        /// <summary>
        /// The purpose of this event handler is to restore the previous selection before the checkbox action is performed
        /// to avoid the Datagrid from lossing the current cell on which the check were performed.
        /// </summary>
        private void itemSource_Changed(object sender, EventArgs e)
        {
            if (selectedIndex > -1)
            {
                if (pluginsManagementViewModel.SelectedPlugin != null
                    && GetIndex(pluginsManagementViewModel.SelectedPlugin) == selectedIndex)
                {
                    dataGrid_Plugins.SelectedIndex = selectedIndex;
                    dataGrid_Plugins.BeginEdit();
                    dataGrid_Plugins.CurrentCell = new DataGridCellInfo(pluginsManagementViewModel.SelectedPlugin,
                        dataGrid_Plugins.Columns[0]);
                }
            }
        }

        /// <summary>
        /// Retrieves the list index of a given plugin
        /// </summary>
        /// <param name="selectedPlugin">The plugin object we want to retrieve it from the UI DataGrid.</param>
        /// <returns></returns>
        private int GetIndex(Domain.Model.Plugin selectedPlugin)
        {
            int index = -1;

            ItemCollection collection = dataGrid_Plugins.Items;

            for (int i = 0; i < collection.Count; i++)
            {
                if (((Domain.Model.Plugin)collection[i]).PluginName.Equals(selectedPlugin.PluginName))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }
        #endregion
    }
}
