/*
 * Edits one contact in a modal dialog. With insertMode true the contact is new: the fields start
 * empty and OK creates it. With false the fields are filled in and OK updates it. OK checks the
 * name, the e-mail and uniqueness in that order and stops at the first failure with a message;
 * only after all checks pass does it copy the fields into the contact and save it.
 */
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using WelreNix.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using LanreTor.Useful.Helpers;
using Services;

namespace LanreTor.View
{
	/// <summary>
	/// Interaction logic for ContactView.xaml
	/// </summary>
	public partial class ContactView : Window
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IContactRepository contactRepository;

		/// <summary>
		/// Defaults to true, but the constructor always overwrites it.
		/// </summary>
		private readonly bool insertMode = true;

		public bool HasChanged;

		public Contact contact;

		private readonly ContactViewModel contactViewModel;

		public ContactView(IContactRepository contactRepository, bool insertMode, Contact contact)
		{
			InitializeComponent();
			contactViewModel = new ContactViewModel();
			DataContext = contactViewModel;
			this.contactRepository = contactRepository;
			this.insertMode = insertMode;
			this.contact = contact;
			InitializeComponent();
			textBoxName.Focus();
			if (!insertMode)
			{
				textBoxName.Text = contact.Name;
				textBoxTelephoneNumber.Text = contact.Telephone;
				textBoxEmail.Text = contact.Email;
			}
		}

		private void Add(object sender, RoutedEventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(textBoxName.Text))
				{
					contactViewModel.GetService<IMessageBoxService>().ShowInfoMessage(WelreNix.Util.Properties.Resources.Please_define_a_name);
					Logger.Debug("Invalid parameter for the name field.");
					return;
				}
				if (string.IsNullOrEmpty(textBoxEmail.Text))
				{
					contactViewModel.GetService<IMessageBoxService>().ShowInfoMessage(WelreNix.Util.Properties.Resources.Please_define_an_e_mail);
					Logger.Debug("Invalid parameter for the e-mail field.");
					return;
				}
				// The e-mail is checked, compared and stored trimmed.
				if (!EmailAndIpValidator.IsEmailAllowed(textBoxEmail.Text.Trim()))
				{
					contactViewModel.GetService<IMessageBoxService>().ShowInfoMessage(WelreNix.Util.Properties.Resources.Invalid_parameter_for_the_e_mail_field);
					Logger.Debug("Invalid parameter for the e-mail field.");
					return;
				}
				if (ContainsContact(textBoxName.Text, textBoxEmail.Text.Trim()))
				{
					contactViewModel.GetService<IMessageBoxService>().ShowInfoMessage(WelreNix.Util.Properties.Resources.Please_change_name_or_e_mail_There_is_already_a_similar_association_between_the_name_and_the_e_mail);
					Logger.Debug("There is already a similar association between the name and the e-mail.");
					return;
				}
				contact.Name = textBoxName.Text;
				contact.Telephone = textBoxTelephoneNumber.Text;
				contact.Email = textBoxEmail.Text.Trim();
				if (insertMode)
				{
					contactRepository.Create(contact);
				}
				else
				{
					contactRepository.Update(contact);
				}
				// Setting DialogResult to true tells the caller of ShowDialog that the contact was
				// saved.
				DialogResult = true;
				Close();
			}
			catch (Exception ex)
			{
				Logger.Error($"Error adding new contact. Reason: {ex.Message}");
				contactViewModel.GetService<IMessageBoxService>().ShowErrorMessage(ex.Message);
			}
		}

		private void Cancel(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private bool ContainsContact(string name, string email)
		{
			// Name and e-mail are compared case-insensitively through ToUpper, and a stored
			// contact matches only when both agree; the same name with another e-mail is allowed.
			Contact contactForUniquenessCheck = contactRepository.GetList().Find(o => o.Name.ToUpper() == name.ToUpper() && o.Email.ToUpper() == email.ToUpper());
			// A new contact is rejected on any match. When editing, a match with the contact's own
			// Id is ignored, so saving it with unchanged or only re-cased details is accepted.
			if (insertMode)
			{
				return contactForUniquenessCheck != null;
			}
			return contactForUniquenessCheck != null && contactForUniquenessCheck.Id != contact.Id;
		}
	}
}
