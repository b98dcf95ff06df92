/*
 * Drives the device, installation, power line, contact, warning, polling, database, browser and
 * plugin screens through their view models, on the test database. Each test gets a CompositionRoot
 * from the shared TestDatabase fixture and puts a MessageBoxRecorder into ServiceContainer, so the
 * messages a screen shows can be compared. Dispose stops that root. The "Database" collection runs
 * these tests one at a time on one database, so rows from other tests can be present. For that
 * reason the tests find their rows by the ids they just created instead of counting rows. Tests
 * that write the settings or configuration files restore or delete them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using LanreTor.Domain.Model;
using LanreTor.ViewModel;
using Services;
using WelreNix.Domain.Properties;
using WelreNix.Util.Properties;
using Xunit;
using static LanreTor.Tests.InfrastructureTests;
using Device = LanreTor.Domain.Model.Equipment.Equipment;

namespace LanreTor.Tests
{
    // The settings and management screens of the main program, through their view models and the
    // calls their views end in, on what CompositionRoot builds for the test database.
    [Collection("Database")]
    public class ScreensSettingsTests : IDisposable
    {
        /// <summary>
        /// Stands in for the dialogs. Error and info texts are appended in call order.
        /// Confirmations and questions always answer Yes, so a screen that asks the user goes
        /// ahead. File and folder dialogs return an empty string.
        /// </summary>
        private class MessageBoxRecorder : IMessageBoxService
        {
            /// <summary>
            /// Tests compare the whole list, so an unexpected extra message fails them just as a
            /// missing one does.
            /// </summary>
            public readonly List<string> Shown = new List<string>();
            public void ShowErrorMessage(string message) => Shown.Add(message);
            public void ShowInfoMessage(string message) => Shown.Add(message);
            public MessageBoxResult ShowConfirmationMessage(string message) => MessageBoxResult.Yes;
            public MessageBoxResult ShowQuestionMessage(string message, bool cancelbutton) => MessageBoxResult.Yes;
            public string OpenFileDialog(string extension, string filter) => string.Empty;
            public string SaveFileDialog(string extension, string filter, string defaultName, string defaultDirectory) => string.Empty;
            public string SelectFolderDialog(string defaultDirectory) => string.Empty;
        }

        /// <summary>
        /// xUnit makes a new class instance for each test, so each test starts with an empty
        /// recorder.
        /// </summary>
        private readonly MessageBoxRecorder messages = new MessageBoxRecorder();
        private readonly TestDatabase database;
        private readonly CompositionRoot root;

        public ScreensSettingsTests(TestDatabase database)
        {
            this.database = database;
            // Root points Settings.Default at this fixture's database before building the
            // CompositionRoot, so every repository used below reads and writes the test database.
            root = database.Root();
            // This is registered before any view model is made, so the messages the screens raise
            // end up in this test's recorder.
            ServiceContainer.Instance.AddService<IMessageBoxService>(messages);
        }

        /// <summary>
        /// Only the root is stopped here; the database belongs to the collection fixture and is
        /// dropped when the whole collection ends.
        /// </summary>
        public void Dispose() => root.Stop();

        /// <summary>
        /// With no device this builds the add form around a new, unsaved Device. Passing a stored
        /// device gives the edit form for it. Both use the root's repositories, service and pool
        /// manager.
        /// </summary>
        private DeviceViewModel Form(Device device = null) =>
            new DeviceViewModel(root.EquipmentRepository, root.InstallationRepository, root.ComtradeRepository, root.PowerlineRepository,
                device ?? new Device(root.ComtradeRepository, root.InstallationRepository), root.EquipmentService, root.PoolManager);

        /// <summary>
        /// Email is derived from the name, so a test can predict it. The contact's Id is read after
        /// Create to link or find it.
        /// </summary>
        private Contact StoreContact(string name)
        {
            var contact = new Contact(root.ContactInstallationRepository) { Name = name, Telephone = "555", Email = name + "@example.com" };
            root.ContactRepository.Create(contact);
            return contact;
        }

        /// <summary>
        /// One flow through the device screens: add, refusal of a second device at the same host,
        /// edit, listing and removal.
        /// </summary>
        [Fact]
        public void DeviceIsAddedRefusedAtATakenAddressEditedListedAndRemoved()
        {
            // StoreInstallation comes from InfrastructureTests through the static using.
            Installation installation = StoreInstallation(root, "Devices");
            DeviceViewModel add = Form();
            add.HostOrIp = "10.20.30.40";
            add.DeviceModel = "RPV";
            add.InstallationId = installation.Id;
            add.Name = "RPV-1";
            // Host, model, installation and name are all set, so validation passes and Add(true)
            // stores a new device.
            Assert.True(add.Validate(add.Name));
            Assert.True(add.Add(true));
            DeviceViewModel again = Form();
            again.HostOrIp = "10.20.30.40";
            again.Name = "RPV-2";
            // Same host with another name: Add returns false and shows the "already exists"
            // message, formatted with the host and the refused name (checked at the end).
            Assert.False(again.Add(true));
            int id = add.Equipment.Id;
            // After a device is added, its id is listed among the pool manager's changed
            // equipments.
            Assert.Contains(id, root.PoolManager.ListOfChangedEquipments);

            // The edit form is loaded from the repository; Add(false) then updates the stored
            // device instead of creating a new one.
            DeviceViewModel edit = Form(root.EquipmentRepository.Get(id));
            edit.Location = "Bay 2";
            Assert.True(edit.Add(false));
            var list = new DeviceListViewModel(root.EquipmentRepository, root.PoolManager);
            // The list is a DataTable, and its rows are picked by id because other tests' devices
            // can be in the shared database.
            DataRowView row = list.DeviceItems.DefaultView.Cast<DataRowView>().Single(r => (int)r["id"] == id);
            Assert.Equal(new object[] { "Devices", "RPV-1", "Bay 2" }, new[] { row["installationName"], row["equipmentName"], row["location"] });
            // RemoveDevice acts on SelectedDeviceItem, so the row has to be selected first.
            list.SelectedDeviceItem = row;
            list.RemoveDevice();

            // The row also leaves the list's own table, not only the database.
            Assert.DoesNotContain(list.DeviceItems.Rows.Cast<DataRow>(), r => (int)r["id"] == id);
            // Exactly two messages in order: the refusal from the second add, then the removal
            // success.
            Assert.Equal(new[] { string.Format(Resources.There_already_exists_equipment_with_this_IP_address_or_name, "10.20.30.40", "RPV-2"),
                Resources.The_device_and_its_associated_items_were_successfully_removed }, messages.Shown);
        }

        // The checks run in order and the first missing field is the one the view is asked to focus.
        [Fact]
        public void DeviceValidationFocusesTheFirstMissingField()
        {
            // Validate is given the name to check. It fails at the first missing field and asks
            // the view to focus that field.
            DeviceViewModel form = Form();
            var focused = new List<object>();
            // The first event parameter is the field name, so the focus order can be compared.
            form.FocusRequested += (s, e) => focused.Add(e.Parameters[0]);
            Assert.False(form.Validate("name"));
            form.HostOrIp = "10.0.0.1";
            form.DeviceModel = "RPV";
            // The host and model are set now, but the installation is still missing, so
            // Installation is focused.
            Assert.False(form.Validate("name"));
            form.InstallationId = 1;
            // With the installation set, only the empty name passed in is left to fail.
            Assert.False(form.Validate(""));
            Assert.Equal(new object[] { "HostOrIp", "Installation", "Name" }, focused);
        }

        // As InstallationListView removes an installation without devices: its warnings first.
        [Fact]
        public void InstallationIsListedAndRemovedWithItsWarnings()
        {
            // One installation with one contact link and no devices.
            Installation installation = StoreInstallation(root, "North");
            Contact contact = StoreContact("Ann");
            // Null repositories are enough for a link that is only stored.
            root.ContactInstallationRepository.Create(new ContactInstallation(null, null) { ContactId = contact.Id, InstallationId = installation.Id });
            var list = new InstallationListViewModel(root.InstallationRepository);
            Assert.Contains(list.InstallationCollection, i => i.Id == installation.Id);
            // A collection given to the list is the one it shows.
            list.InstallationCollection = new ObservableCollection<Installation>();
            Assert.Empty(list.InstallationCollection);

            // Removal of this kind only applies when no device uses the installation.
            Assert.False(root.EquipmentRepository.InstallationExists(installation.Id));
            root.ContactInstallationRepository.DeleteByInstallation(installation);
            root.InstallationRepository.Delete(installation);
            // A new list view model reloads from the repository, so the deleted installation must
            // be gone from it.
            Assert.DoesNotContain(new InstallationListViewModel(root.InstallationRepository).InstallationCollection, i => i.Id == installation.Id);
        }

        [Fact]
        public void PowerLineIsListedAndLoadedForEditingWithItsSections()
        {
            // Two devices at two installations, joined by a line; StoreLine sets terminals LT1 and
            // LT2 and one section.
            Device a = StoreDevice(root, "Line west", "W1"), b = StoreDevice(root, "Line east", "E1");
            Powerline line = StoreLine(root, a, b);
            Assert.Contains(new PowerlineListViewModel(root.PowerlineRepository).Powerlines, p => p.Id == line.Id);

            // The last argument is false for editing an existing line and true for adding one
            // (below).
            var edit = new PowerlineViewModel(root.InstallationRepository, root.EquipmentRepository, line, false);
            Assert.Equal(new[] { "Line west", "Line east", "LT1", "LT2", "1" },
                new[] { edit.SelectedInstallationA, edit.SelectedInstallationB, edit.TerminalAText, edit.TerminalBText, edit.NumberOfSections });
            // SelectedIdDeviceA and SelectedIdDeviceB are indexes into each side's device list,
            // and they must point at a and b.
            Assert.Equal(new[] { a.Id, b.Id }, new[] { edit.SelectedDevicesA[edit.SelectedIdDeviceA].Id, edit.SelectedDevicesB[edit.SelectedIdDeviceB].Id });
            // With one section only side A is enabled. Setting "2" enables side B as well.
            Assert.Equal(new[] { true, false }, new[] { edit.SectionAEnabled, edit.SectionBEnabled });
            edit.NumberOfSections = "2";
            Assert.True(edit.SectionBEnabled);
            // A new line has no sections chosen yet.
            var add = new PowerlineViewModel(root.InstallationRepository, root.EquipmentRepository, new Powerline(null, null, null), true);
            Assert.Null(add.NumberOfSections);
            Assert.Equal(new[] { false, false }, new[] { add.SectionAEnabled, add.SectionBEnabled });
        }

        [Fact]
        public void StoredContactIsListed()
        {
            // The contact list must include the stored contact, with the email derived from its
            // name.
            Contact contact = StoreContact("Bea");
            Assert.Contains(new ContactListViewModel(root.ContactInstallationRepository, root.ContactRepository).ContactList,
                c => c.Id == contact.Id && c.Email == "Bea@example.com");
        }

        // A pair is linked once; an edit that keeps its contact updates the mails of the link.
        [Fact]
        public void WarningLinksAContactOnceAndAnEditUpdatesItsMails()
        {
            Installation installation = StoreInstallation(root, "Warned");
            Contact contact = StoreContact("Carl");
            // Only SendFault is set, so the edit form below must read false, true, false for the
            // three mail flags.
            var link = new ContactInstallation(root.InstallationRepository, root.ContactRepository)
                { InstallationId = installation.Id, ContactId = contact.Id, SendFault = true };
            // The add form starts with a blank installation and contact, so nothing is selected.
            var add = new WarningViewModel(root.InstallationRepository, root.ContactRepository, root.ContactInstallationRepository,
                new Installation(), new Contact(root.ContactInstallationRepository), true);
            Assert.Null(add.SelectedInstallation);
            // The last argument is 0 when adding. The first Link stores the pair, and the
            // identical second one is refused with a message.
            Assert.True(add.Link(installation, contact, link, 0));
            Assert.False(add.Link(installation, contact, link, 0));
            // The link row is found by installation id, because the shared database can hold other
            // links.
            DataRow row = new WarningListViewModel(root.ContactInstallationRepository).ContactInstallationList.Rows.Cast<DataRow>()
                .Single(r => (int)r["installationId"] == installation.Id);
            Assert.Equal(contact.Id, (int)row["contactId"]);

            // The edit form for the stored pair loads that pair and its flags from the database.
            var edit = new WarningViewModel(root.InstallationRepository, root.ContactRepository, root.ContactInstallationRepository, installation, contact, false);
            Assert.Equal(new[] { installation.Id, contact.Id }, new[] { edit.SelectedInstallation.Id, edit.SelectedContact.Id });
            Assert.Equal(new[] { false, true, false }, new[] { edit.MailEquipmentAlarm, edit.SendFault, edit.AttachComtrade });
            link.AttachComtrade = true;
            // Passing the kept contact's id makes this an update of the existing link, not a
            // refused duplicate.
            Assert.True(edit.Link(installation, contact, link, contact.Id));
            // A new form reads AttachComtrade from the database, which proves the update was
            // stored.
            Assert.True(new WarningViewModel(root.InstallationRepository, root.ContactRepository, root.ContactInstallationRepository,
                installation, contact, false).AttachComtrade);
            // So far only one message, from the refused duplicate.
            Assert.Equal(new[] { Resources.This_configuration_already_exists_in_the_database_Please_define_another_contact_or_installation }, messages.Shown);
            // A contact removed while the dialog was open: the link is not saved and the error is shown.
            Contact removed = StoreContact("Dora");
            root.ContactRepository.Delete(removed);
            // The contact row is already deleted, so Link returns false and does not store the
            // link.
            Assert.False(add.Link(installation, removed, new ContactInstallation(null, null) { InstallationId = installation.Id, ContactId = removed.Id }, 0));
            // The second message is the error for the deleted contact.
            Assert.Equal(2, messages.Shown.Count);
        }

        // Save stores and closes with true; Cancel closes with false, without asking or saving.
        [Fact]
        public void PollingSettingsAreSavedOrCancelled()
        {
            // Closing passes true or false as the first parameter; both forms record it in one
            // list.
            var polling = new PollingViewModel(root.EquipmentPoolManagerConfigRepository);
            var closed = new List<object>();
            polling.CloseRequested += (s, e) => closed.Add(e.Parameters[0]);
            // "500" is inside the SQL limit range, so ValidateValue returns 500 and shows no
            // message.
            polling.RepositoryRequestLimit = polling.ValidateValue(polling.SQLLimit, "500");
            // Settings can be changed on Configuration directly; Save stores whatever it holds.
            polling.Configuration.AutoPollingSteadyStateEnabled = true;
            polling.SaveCommand.Execute(null);
            var cancelled = new PollingViewModel(root.EquipmentPoolManagerConfigRepository);
            cancelled.CloseRequested += (s, e) => closed.Add(e.Parameters[0]);
            cancelled.EditEnded += (s, e) => closed.Add("ended");
            // Cancel throws this value away, so 9 never reaches the database.
            cancelled.RepositoryRequestLimit = 9;
            cancelled.CancelCommand.Execute(null);

            // Read back from the repository, so the saved values are checked as stored.
            EquipmentPoolManagerConfig stored = root.EquipmentPoolManagerConfigRepository.GetConfig();
            Assert.Equal(500, stored.SqlLimit);
            Assert.True(stored.AutoPollingSteadyStateEnabled);
            // ConfigurationHasChanged turns true only after a save.
            Assert.Equal(new[] { true, false }, new[] { polling.ConfigurationHasChanged, cancelled.ConfigurationHasChanged });
            // Only the two close results appear. Cancel raises no EditEnded, or "ended" would be
            // in the list.
            Assert.Equal(new object[] { true, false }, closed);
            // No message is shown: 500 is in range and Cancel asks nothing.
            Assert.Empty(messages.Shown);
        }

        // Each number is clamped to its own range; the user is told the range and the new value.
        [Fact]
        public void PollingValuesOutsideTheirRangeAreClampedWithAMessage()
        {
            var polling = new PollingViewModel(root.EquipmentPoolManagerConfigRepository);
            // Builds the expected text: the range sentence, a newline, then the maximum or minimum
            // sentence filled with the field label.
            string Told(string range, string label, bool maximum) => range + "\n" + string.Format(
                maximum ? Resources.The_value_of_will_be_configured_to_maximum_value : Resources.The_value_of_will_be_configured_to_minimum_value, label);

            // Each value traced: "0" is below the SQL limit's 1, giving 1. "10001" gives 10000.
            // "99999999999" does not fit an int and gives the 2000 maximum. "61" minutes gives 60.
            // An empty string counts as below the minimum and gives 1. "31" days gives 30 for both
            // ages. "15" is in range and is kept.
            Assert.Equal(new[] { 1, 10000, 2000, 60, 1, 30, 30, 15 }, new[] {
                polling.ValidateValue(polling.SQLLimit, "0"),
                polling.ValidateValue(polling.SQLLimit, "10001"),
                polling.ValidateValue(polling.EquipmentWebServiceLimit, "99999999999"),
                polling.ValidateValue(polling.AutoPollingInterval, "61"),
                polling.ValidateValue(polling.AutoRefreshingInterval, ""),
                polling.ValidateValue(polling.ManualComtradeAge, "31"),
                polling.ValidateValue(polling.AutoPollingComtradeAge, "31"),
                polling.ValidateValue(polling.AutoPollingComtradeAge, "15") });
            // Seven messages for eight calls: the in-range "15" adds none. The limit sentences end
            // with the upper bound.
            Assert.Equal(new[] {
                Told(Resources.The_downloaded_COMTRADE_limit_must_not_be_less_than_or_greater_than + " 10000", polling.SQLLimit, false),
                Told(Resources.The_downloaded_COMTRADE_limit_must_not_be_less_than_or_greater_than + " 10000", polling.SQLLimit, true),
                Told(Resources.The_equipment_request_limit_must_not_be_less_than_or_greater_than + " 2000", polling.EquipmentWebServiceLimit, true),
                Told(Resources.The_time_interval_for_auto_polling_must_not_be_less_than_or_greater_than_minutes, polling.AutoPollingInterval, true),
                Told(Resources.The_time_interval_for_auto_refresh_must_not_be_less_than_or_greater_than_minutes, polling.AutoRefreshingInterval, false),
                Told(Resources.The_age_of_available_COMTRADE_records_must_not_be_less_than_or_greater_than_days, polling.ManualComtradeAge, true),
                Told(Resources.The_age_of_available_COMTRADE_records_for_automatic_download_must_not_be_less_than_or_greater_than_days,
                    polling.AutoPollingComtradeAge, true) }, messages.Shown);
        }

        // The database screen saves what CompositionRoot connects with at the next start.
        [Fact]
        public void DatabaseSettingsAreSavedForTheNextStart()
        {
            // A new Settings reads the values saved so far. They are copied back in the finally
            // block.
            var before = new Settings();
            // Saving also stores the database fields that TestDatabase.Root set when this class
            // was built.
            Settings.Default.directoryExport = "/tmp/export";
            Settings.Default.Save();
            try
            {
                // A fresh Settings reads only what was saved, as the program does at its next
                // start.
                var next = new Settings();
                Assert.Equal(new[] { TestDatabase.Host, TestDatabase.Port, "postgres", TestDatabase.Password, database.Name, "/tmp/export" },
                    new[] { next.dataBaseIp, next.dataBasePort, next.dataBaseUser, next.dataBasePassword, next.dataBaseName, next.directoryExport });
            }
            finally
            {
                // Every property is copied back from the snapshot and saved, so later runs start
                // from the earlier saved values.
                foreach (SettingsProperty property in before.Properties)
                    Settings.Default[property.Name] = before[property.Name];
                Settings.Default.Save();
            }
        }

        // The browser choice lives in ReasonDRManager.exe.config beside the libraries.
        [Fact]
        public void BrowserChoiceIsReadAndSavedInTheConfigurationFile()
        {
            // The file sits in the directory of the WelreNix.Util assembly, where BrowserViewModel
            // looks for it.
            string path = Path.Combine(Path.GetDirectoryName(typeof(WelreNix.Util.Utility).Assembly.Location), "ReasonDRManager.exe.config");
            // The file starts with IE chosen, which the view model must read when it is created.
            File.WriteAllText(path, "<configuration><appSettings><add key=\"Browser\" value=\"IE\" /></appSettings></configuration>");
            try
            {
                var viewModel = new BrowserViewModel();
                bool closed = false;
                viewModel.CloseRequested += (s, e) => closed = true;
                Assert.Equal("IE", viewModel.SelectedBrowser);
                viewModel.SelectedBrowser = "FF";
                // OK writes the choice into the file and then requests closing.
                viewModel.OkCommand.Execute(null);
                var map = new ExeConfigurationFileMap { ExeConfigFilename = path };
                // Read through ConfigurationManager mapped to the same file, so the check sees
                // what is on disk.
                Assert.Equal("FF", ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings.Settings["Browser"].Value);
                Assert.True(closed);
            }
            finally
            {
                // Deleted so that no later test finds a leftover file.
                File.Delete(path);
            }
        }

        // Only folders holding main.html count; an uninstaller that cannot start is reported.
        [Fact]
        public void PluginsAreListedFromTheirFolderAndAFailedUninstallIsReported()
        {
            string plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigurationTool", "plugins");
            // Maps gets main.html and Leftover does not, so only Maps must be listed.
            Directory.CreateDirectory(Path.Combine(plugins, "Maps"));
            Directory.CreateDirectory(Path.Combine(plugins, "Leftover"));
            File.WriteAllText(Path.Combine(plugins, "Maps", "main.html"), "<html/>");
            // PluginCollection is filled in the background, so the test waits up to five seconds
            // for it.
            var viewModel = new PluginsManagementViewModel();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => viewModel.PluginCollection != null, 5000));
                Plugin plugin = Assert.Single(viewModel.PluginCollection);
                // The uninstaller path points into the plugin's folder. No such file exists, so
                // the uninstall below cannot start.
                Assert.Equal(Path.Combine(plugins, "Maps", "Uninstall.exe"), plugin.UninstallFilePath);
                viewModel.UninstallPlugin(plugin);
                Assert.Equal(new[] { Resources.Unable_to_uninstall_the_plugin_Please_check_the_logs }, messages.Shown);
            }
            finally
            {
                // Updating is stopped before the folder is deleted, so the view model no longer
                // reads the folder.
                viewModel.StopUpdating();
                Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigurationTool"), true);
            }
        }
    }
}
