namespace LanreTor.ViewModel
{
    using LanreTor.Domain.Model;
    using WelreNix.Util.Properties;


    /// <summary>
    /// ContactViewModel
    /// </summary>
    /// <seealso cref="LanreTor.ViewModel.ControlViewModelBase" />
    internal class ContactViewModel : ControlViewModelBase
    {
        #region Properties
        /// <summary>
        ///  Gets a title for Contact panel.
        /// </summary>
        public string Title
        {
            get { return Resources.Contact; }
        }

        /// <summary>
        ///  Gets a label for Name.
        /// </summary>
        public string Name
        {
            get { return Resources.Name; }
        }

        /// <summary>
        ///  Gets a label for Telephone Number.
        /// </summary>
        public string TelephoneNumber
        {
            get { return Resources.Telephone_Number; }
        }

        /// <summary>
        ///  Gets a label for Email.
        /// </summary>
        public string Email
        {
            get { return Resources.E_mail; }
        }
        #endregion
    }
}
