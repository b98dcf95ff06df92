/*
 * Lists powerlines from the powerline repository and opens a modal PowerlineView to add or edit
 * one, or deletes the selected one after a Yes to a confirmation question. After each add, edit or
 * delete, a new PowerlineListViewModel is built and set as DataContext, so the grid reloads from
 * the repository. The installation, equipment and advanced-parameter repositories are only held to
 * pass to PowerlineView or to a new Powerline. Edit is shared by the Edit button and a
 * double-click on the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NLog;
using WelreNix.Util.Properties;
using Services;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;

namespace LanreTor.View
{
    /// <summary>
    /// Interação lógica para PowerlineListView.xam
    /// </summary>
    public partial class PowerlineListView : Window
    {
        #region Private
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IInstallationRepository installationRepository;
        private readonly IEquipmentRepository equipmentRepository;		
        private readonly IPowerlineRepository powerlineRepository;
        private readonly IAdvancedPowerLineParametersRepository AdvancedPowerLineParametersRepository;

        private PowerlineListViewModel powerlineListViewModel;
        #endregion        

        #region Constructors

        public PowerlineListView(IInstallationRepository installationRepository, IEquipmentRepository equipmentRepository, IPowerlineRepository powerlineRepository,
                                  IAdvancedPowerLineParametersRepository AdvancedPowerLineParametersRepository)
        {
            InitializeComponent();

            // The list view model gets only the powerline repository; the others are kept for the
            // child windows.
            powerlineListViewModel = new PowerlineListViewModel(powerlineRepository);
            DataContext = powerlineListViewModel;
            this.installationRepository = installationRepository;
            this.equipmentRepository = equipmentRepository;            
            this.powerlineRepository = powerlineRepository;
            this.AdvancedPowerLineParametersRepository = AdvancedPowerLineParametersRepository;
        }
        #endregion

        #region Events
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Edit()
        {
            // SelectedIndex is -1 when no row is selected, so Edit then does nothing.
            if (dataGridPowerline.SelectedIndex > -1)
            {
                Powerline powerline = (Powerline)dataGridPowerline.SelectedItem;

                // Edit passes false here where NewClick passes true; that flag is the only
                // difference in how the two paths open PowerlineView.
                PowerlineView editPowerlineView = new PowerlineView(installationRepository, equipmentRepository, powerlineRepository, powerline, false);

                editPowerlineView.Owner = this;
                // ShowDialog blocks until the dialog closes, so the reload below runs only
                // afterwards.
                editPowerlineView.ShowDialog();

                // The view model is replaced whether or not the dialog saved anything, so the grid
                // is always rebuilt.
                powerlineListViewModel = new PowerlineListViewModel(powerlineRepository);
                DataContext = powerlineListViewModel;
            }
        }

        private void NewClick(object sender, RoutedEventArgs e)
        {
            // The new Powerline gets the equipment, installation and advanced-parameter
            // repositories through its constructor.
            Powerline powerline = new Powerline(equipmentRepository, installationRepository, AdvancedPowerLineParametersRepository);
			
            PowerlineView addPowerlineView = new PowerlineView(installationRepository, equipmentRepository, powerlineRepository, powerline, true);
			
            addPowerlineView.Owner = this;
            addPowerlineView.ShowDialog();

            powerlineListViewModel = new PowerlineListViewModel(powerlineRepository);
            DataContext = powerlineListViewModel;
        }
        private void EditClick(object sender, RoutedEventArgs e)
        {
            Edit();
        }
        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            // The && short-circuits, so the question is asked only when a row is selected, and
            // deletion needs a Yes.
            if (dataGridPowerline.SelectedIndex > -1
                && powerlineListViewModel.GetService<IMessageBoxService>().ShowQuestionMessage(WelreNix.Util.Properties.Resources.Are_you_sure_you_want_to_delete_this_item, false) == Services.MessageBoxResult.Yes)
            {
                Powerline powerline = (Powerline)dataGridPowerline.SelectedItem;

                // Actualizar a base de dados
                powerlineRepository.Delete(powerline);

                // Rebuilding the view model after the delete drops the removed row from the grid.
                powerlineListViewModel = new PowerlineListViewModel(powerlineRepository);
                DataContext = powerlineListViewModel;
            }
        }

        /// <summary>
        /// Double click on datagrid item occurred.
        /// </summary>
        private void dataGridPowerlineMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click uses the same Edit path as the button, so it also needs a selected
            // row.
            Edit();
        }
        #endregion
    }
}
