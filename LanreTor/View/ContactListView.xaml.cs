/*
 * Shows the stored contacts and lets the operator add, edit or remove them. Adding and editing
 * open ContactView as a modal child window. After each dialog or removal the view model is rebuilt
 * from the repositories and bound again, which reloads the grid with the current data.
 */
using NLog;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using LanreTor.ViewModel;
using WelreNix.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Services;

namespace LanreTor.View
{
	/// <summary>
	/// Interaction logic for ContactListView.xaml
	/// </summary>
	public partial class ContactListView : Window
	{
		private readonly IContactInstallationRepository contactInstallationRepository;

		private readonly IContactRepository contactRepository;

		private ContactListViewModel contactListViewModel;

		public ContactListView(IContactInstallationRepository contactInstallationRepository, IContactRepository contactRepository)
		{
			InitializeComponent();
			contactListViewModel = new ContactListViewModel(contactInstallationRepository, contactRepository);
			DataContext = contactListViewModel;
			this.contactInstallationRepository = contactInstallationRepository;
			this.contactRepository = contactRepository;
		}

		private void NewClick(object sender, RoutedEventArgs e)
		{
			// A new Contact gets the installation repository, and insertMode true makes
			// ContactView create it rather than update it.
			Contact contact = new Contact(contactInstallationRepository);
			new ContactView(contactRepository, insertMode: true, contact)
			{
				Owner = this
			}.ShowDialog();
			// Rebuilding here reloads the list whether the dialog saved or was cancelled.
			contactListViewModel = new ContactListViewModel(contactInstallationRepository, contactRepository);
			DataContext = contactListViewModel;
		}

		private void RemoveClick(object sender, RoutedEventArgs e)
		{
			// SelectedIndex is -1 when no row is selected, and then nothing happens. The Remove
			// button inside each row also calls this handler, and it acts on the selected row.
			if (dataGridContact.SelectedIndex > -1)
			{
				Contact contact = (Contact)dataGridContact.SelectedItem;
				// A contact still linked to installations gets an extra warning in the
				// confirmation; in both cases it is deleted only on Yes.
				try
				{
					if (contactInstallationRepository.GetInstallationListByContact(contact.Id).Count > 0)
					{
						if (contactListViewModel.GetService<IMessageBoxService>().ShowQuestionMessage(WelreNix.Util.Properties.Resources.There_is_some_warning_associated_with_this_contact + "\n" + WelreNix.Util.Properties.Resources.Are_you_sure_you_want_to_delete_this_item, cancelbutton: false) == Services.MessageBoxResult.Yes)
						{
							contactRepository.Delete(contact);
						}
					}
					else if (contactListViewModel.GetService<IMessageBoxService>().ShowQuestionMessage(WelreNix.Util.Properties.Resources.Are_you_sure_you_want_to_delete_this_item, cancelbutton: false) == Services.MessageBoxResult.Yes)
					{
						contactRepository.Delete(contact);
					}
				}
				catch (Exception ex)
				{
					contactListViewModel.GetService<IMessageBoxService>().ShowErrorMessage(ex.Message);
				}
				contactListViewModel = new ContactListViewModel(contactInstallationRepository, contactRepository);
				DataContext = contactListViewModel;
			}
		}

		private void Edit()
		{
			if (dataGridContact.SelectedIndex > -1)
			{
				Contact contact = (Contact)dataGridContact.SelectedItem;
				// insertMode false fills the dialog with the existing values and makes OK update
				// this contact.
				new ContactView(contactRepository, insertMode: false, contact)
				{
					Owner = this
				}.ShowDialog();
				contactListViewModel = new ContactListViewModel(contactInstallationRepository, contactRepository);
				DataContext = contactListViewModel;
			}
		}

		private void CloseClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void dataGridContactMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Edit();
		}

		private void EditClick(object sender, RoutedEventArgs e)
		{
			Edit();
		}
	}
}
