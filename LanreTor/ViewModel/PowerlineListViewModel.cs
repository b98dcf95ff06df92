/*
 * Lists the stored transmission lines for the power-line screen; the list is read from the
 * repository on every access, and the view builds a new view model after each change.
 */
using System.Collections.Generic;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    public class PowerlineListViewModel : ControlViewModelBase
    {
        private readonly IPowerlineRepository powerlineRepository;

        public PowerlineListViewModel(IPowerlineRepository powerlineRepository)
        {
            this.powerlineRepository = powerlineRepository;
        }

        public string Title => Resources.Transmission_Lines;

        public List<Powerline> Powerlines => powerlineRepository.GetList();
    }
}
