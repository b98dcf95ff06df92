/*
 * Dialog that edits the single mail configuration returned by the repository. The constructor
 * fills the controls only when the record has a non-zero Id, and Save copies the controls back.
 * Save then creates the record when Id is 0 and updates it otherwise, closing only when that
 * succeeds. The mail-enable checkbox turns the editor grids on or off, and the authentication
 * checkbox drives the view model's AuthenticationEnabled flag.
 */
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.Useful.Helpers;
using LanreTor.ViewModel;
using WelreNix.Util.Properties;
using Services;
using System;
using System.Windows;

namespace LanreTor.View
{
    /// <summary>
    /// Interaction logic for EmailView.xaml
    /// </summary>
    public partial class EmailView : Window
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly IMailConfigRepository mailConfigRepository;
        private readonly MailConfig mailConfig;
        private readonly EmailViewModel emailViewModel;

        public EmailView(IMailConfigRepository mailConfigRepository)
        {
            this.InitializeComponent();
            this.emailViewModel = new EmailViewModel();
            DataContext = this.emailViewModel;

            this.mailConfigRepository = mailConfigRepository;
            this.mailConfig = mailConfigRepository.Get();

            this.textBoxFrom.Focus();

            // Load e-mail settings
            if (this.mailConfig.Id != 0)
            {
                this.textBoxFrom.Text = this.mailConfig.Sender;
                this.checkBoxAuth.IsChecked = this.mailConfig.Auth;
                this.textBoxSmtpUser.Text = this.mailConfig.AuthUser;
                this.textBoxSmtpPass.Password = this.mailConfig.AuthPass;
                this.checkBoxSsl.IsChecked = this.mailConfig.Ssl;
                this.checkBoxMailEnable.IsChecked = this.mailConfig.Enabled;
                this.textBoxSmtpServer.Text = this.mailConfig.SmtpServer;
                // The invariant culture writes the port as plain digits, which int.Parse in Save
                // reads back.
                this.textBoxSmtpPort.Text = this.mailConfig.SmtpPort.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            // Called by hand with null arguments so the grids match the loaded checkbox state.
            this.EnableOrDisableEditorGrids(null, null);
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender address is checked only while mail is enabled, so a disabled
                // configuration may be saved with any sender.
                if (this.checkBoxMailEnable.IsChecked.Value && !EmailAndIpValidator.IsEmailAllowed(this.textBoxFrom.Text.Trim()))
                {
                    this.emailViewModel.GetService<IMessageBoxService>().ShowInfoMessage(WelreNix.Util.Properties.Resources.Invalid_parameter_for_the_e_mail_field);
                    logger.Debug("Invalid parameter for the e-mail field.");
                    return;
                }

                this.mailConfig.Sender = this.textBoxFrom.Text.Trim();
                this.mailConfig.Auth = this.checkBoxAuth.IsChecked.Value;
                this.mailConfig.AuthUser = this.textBoxSmtpUser.Text;
                this.mailConfig.AuthPass = this.textBoxSmtpPass.Password;
                this.mailConfig.Ssl = this.checkBoxSsl.IsChecked.Value;
                this.mailConfig.Enabled = this.checkBoxMailEnable.IsChecked.Value;
                this.mailConfig.SmtpServer = this.textBoxSmtpServer.Text;
                // A blank port is stored as 0; non-numeric text makes int.Parse throw, which the
                // catch below logs and reports while the dialog stays open.
                this.mailConfig.SmtpPort = string.IsNullOrWhiteSpace(this.textBoxSmtpPort.Text) ? 0 : int.Parse(this.textBoxSmtpPort.Text);

                if (this.mailConfig.Id == 0)
                {
                    this.mailConfigRepository.Create(this.mailConfig);
                }
                else
                {
                    this.mailConfigRepository.Update(this.mailConfig);
                }

                // Reached only after a successful create or update.
                this.Close();
            }
            catch (Exception exception)
            {
                logger.Error(string.Format("Error saving e-mail configuration. Reason: {0}", exception.Message));
                this.emailViewModel.GetService<IMessageBoxService>().ShowErrorMessage(WelreNix.Util.Properties.Resources.Error_Please_check_log);
            }
        }
        private void Cancel(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void EnableOrDisableEditorGrids(object sender, RoutedEventArgs e)
        {
            // Checkbox events can fire while the XAML is still loading, before these named fields
            // are assigned.
            if (this.generalGrid != null)
                this.generalGrid.IsEnabled = this.checkBoxMailEnable.IsChecked.GetValueOrDefault();

            if (this.authenticationGrid != null)
            {
                this.authenticationGrid.IsEnabled = this.checkBoxMailEnable.IsChecked.GetValueOrDefault();
                this.EnableOrDisableAuthentiationFields();
            }
        }

        private void checkBox_AuthenticationCheckedChanged(object sender, RoutedEventArgs e)
        {
            // The view model is null while InitializeComponent runs, because it is created
            // afterwards.
            if (this.emailViewModel != null)
                this.EnableOrDisableAuthentiationFields();
        }
        private void EnableOrDisableAuthentiationFields()
        {
            // An indeterminate (null) checkbox counts as authentication off.
            this.emailViewModel.AuthenticationEnabled = this.checkBoxAuth.IsChecked.HasValue && this.checkBoxAuth.IsChecked.Value;
        }
    }
}
