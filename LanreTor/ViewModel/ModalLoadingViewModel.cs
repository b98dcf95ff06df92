/*
 * Exposes the localized title and device-request message that the loading dialog binds to, each
 * read from the resource strings on every get.
 */
using NLog;
using WelreNix.Util.Properties;

namespace LanreTor.ViewModel
{
    /// <summary>
    ///    Modal View Model!
    /// </summary>
    internal class ModalLoadingViewModel : ControlViewModelBase
    {
		#region ATRIBUTOS
		/// <summary>
		/// The Title!
		/// </summary>
		public string Title
		{
			get { return Resources.Modal_Loading; }
		}

		/// <summary>
		/// The Requesting All Devices message.
		/// </summary>
		public string RequestingAllDevices
		{
			get { return Resources.Requesting_all_devices; }
		}

		#endregion
    }
}
