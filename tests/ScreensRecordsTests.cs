/*
 * Exercises the record screens against a real database. Each test gets a CompositionRoot aimed at
 * the database of the shared "Database" collection and stores devices, records and results through
 * its repositories. It then drives a view model or service call and checks the repositories, the
 * files under a random temp folder, and the dialog messages recorded. A MessageBoxRecorder
 * registered in ServiceContainer answers every dialog, so tests pick files and read shown messages
 * through it. Dispose stops the root, reloads the settings and removes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.ViewModel;
using Services;
using WelreNix.Domain.Properties;
using WelreNix.Util;
using WelreNix.Util.Properties;
using Xunit;
using static LanreTor.Tests.InfrastructureTests;
using Alarms = LanreTor.Domain.Service.Alarm;
using Device = LanreTor.Domain.Model.Equipment.Equipment;
using Records = LanreTor.Domain.Service.Comtrade;
using Record = LanreTor.Domain.Model.Comtrade.Comtrade;

namespace LanreTor.Tests
{
    // The record screens of the main program (alarms, search, history, manual fault location,
    // import, report) through their view models, or the calls they end in, on the test database.
    [Collection("Database")]
    public class ScreensRecordsTests : IDisposable
    {
        /// <summary>
        /// Answers dialogs without a user. Errors, infos and questions are appended to Shown,
        /// questions and confirmations always answer Yes, and the open-file dialog returns
        /// FileToOpen.
        /// </summary>
        private class MessageBoxRecorder : IMessageBoxService
        {
            /// <summary>
            /// Tests assert on this list's exact contents, so a test clears it before the step it
            /// checks.
            /// </summary>
            public readonly List<string> Shown = new List<string>();
            /// <summary>
            /// Set before each call that opens a file dialog. The import helper does this once per
            /// file.
            /// </summary>
            public string FileToOpen = string.Empty;
            public void ShowErrorMessage(string message) => Shown.Add(message);
            public void ShowInfoMessage(string message) => Shown.Add(message);
            /// <summary>
            /// Confirmations are not recorded, so they never appear in Shown.
            /// </summary>
            public MessageBoxResult ShowConfirmationMessage(string message) => MessageBoxResult.Yes;
            public MessageBoxResult ShowQuestionMessage(string message, bool cancelbutton) { Shown.Add(message); return MessageBoxResult.Yes; }
            public string OpenFileDialog(string extension, string filter) => FileToOpen;
            public string SaveFileDialog(string extension, string filter, string defaultName, string defaultDirectory) => string.Empty;
            public string SelectFolderDialog(string defaultDirectory) => string.Empty;
        }

        private readonly MessageBoxRecorder messages = new MessageBoxRecorder();
        private readonly CompositionRoot root;
        /// <summary>
        /// A per-instance random folder for record files. xUnit creates a new instance for each
        /// test, so tests never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// The connection settings are written before the CompositionRoot is built, so anything it
        /// reads from Settings.Default while constructing points at the test database.
        /// </summary>
        public ScreensRecordsTests(TestDatabase database)
        {
            Settings settings = Settings.Default;
            settings.dataBaseIp = TestDatabase.Host;
            settings.dataBasePort = TestDatabase.Port;
            settings.dataBaseUser = "postgres";
            settings.dataBasePassword = TestDatabase.Password;
            settings.dataBaseName = database.Name;
            root = new CompositionRoot();
            // Registering the recorder routes the screens' dialogs to it instead of real message
            // boxes.
            ServiceContainer.Instance.AddService<IMessageBoxService>(messages);
        }

        public void Dispose()
        {
            // The root is stopped first, and Reload then restores Settings.Default from its stored
            // values, so the database overrides do not leak into other test classes.
            root.Stop();
            Settings.Default.Reload();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Each device gets its own installation named after it and station "STA", so the local
        /// record folder becomes "STA,&lt;name&gt;".
        /// </summary>
        private Device StoreDevice(string name) => InfrastructureTests.StoreDevice(root.EquipmentRepository, StoreInstallation(root.InstallationRepository, name), "STA", name);

        // The search screen's query: its type condition and the selected device.
        private string[] Search(ComtradeSearchViewModel viewModel, int type, Device device) =>
            root.ComtradeRepository.GetRecordsWithLimit($" WHERE ({viewModel.GetSQLQuery("type", type)}) AND ( \"equipmentId\" = {device.Id} ) ", 1000)
                .Select(r => r.Name).OrderBy(n => n).ToArray();

        [Fact]
        public void AlarmsShowTheActiveAndEndedAlarmsOfThePolledDevices()
        {
            // Both devices start with the same kind of setup; only the model change below sets
            // them apart.
            Device rpv = StoreDevice("RPVALARM"), dr60 = StoreDevice("DR60ALARM");
            // The test expects the DR60 model to keep this device out of RPVList, which is why its
            // type 3 alarm must not appear as active.
            dr60.DeviceModel = "DR60";
            root.EquipmentRepository.Update(dr60);
            foreach (var (device, type) in new[] { (rpv, 3), (rpv, 13), (dr60, 3) })
                Alarms.AlarmLogic(root.AlarmRepository, new Alarm { Type = type, State = true, EquipmentId = device.Id }, device);
            // Sending the same type with State false ends alarm 13. It then leaves the active list
            // and appears in history with an EndDate.
            Alarms.AlarmLogic(root.AlarmRepository, new Alarm { Type = 13, State = false, EquipmentId = rpv.Id }, rpv);

            var devices = new[] { rpv.Id, dr60.Id };
            // The results are filtered to these two devices because the shared database may hold
            // alarms from other tests.
            var on = Alarms.GetAlarmOn(root.AlarmRepository, root.PoolManager.RPVList).Where(a => devices.Contains(a.EquipmentId)).ToList();
            var history = Alarms.GetAlarmHistory(root.AlarmRepository, root.PoolManager.RPVList).Where(a => devices.Contains(a.EquipmentId)).ToList();

            // Only the RPV devices the pool polls are shown.
            Assert.Equal(new[] { (rpv.Id, 3) }, on.Select(a => (a.EquipmentId, a.Type)));
            Assert.Equal("RPVALARM", on[0].Equipment.Name);
            Assert.Equal(new[] { (rpv.Id, 13) }, history.Select(a => (a.EquipmentId, a.Type)));
            Assert.NotNull(history[0].EndDate);
        }

        [Fact]
        public void SearchFindsOpensAndDeletesRecordsOfAType()
        {
            Device device = StoreDevice("SEARCH");
            // Three records of different types share one device, so the type condition alone
            // decides which ones the search returns.
            Record fault = StoreRecord(root.ComtradeRepository, device, "fault", AvailableTypes.Fault, DateTime.Now);
            StoreRecord(root.ComtradeRepository, device, "faultcontinuous", AvailableTypes.FaultContinuous, DateTime.Now);
            StoreRecord(root.ComtradeRepository, device, "disturbance", AvailableTypes.Disturbance, DateTime.Now);
            string file = Records.GetLocalComtradeRecordPath(device, fault, folder);
            // A placeholder file at the record's local path lets the test check that deletion
            // removes it.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "zic");
            var viewModel = new ComtradeSearchViewModel(root.PoolManager);

            // With the default check boxes, the fault type matches both the triggered and the
            // continuous fault records but not the disturbance record.
            Assert.Equal(new[] { "fault", "faultcontinuous" }, Search(viewModel, Constants.TYPE_FAULT, device));
            var found = root.ComtradeRepository.GetRecordsWithLimit($" WHERE name = 'fault' AND \"equipmentId\" = {device.Id}", 1000);
            // LoadEquipmentNames fills EquipmentName on the loaded records, and here it is
            // expected to equal the device's ToString.
            viewModel.LoadEquipmentNames(found);
            Assert.Equal(device.ToString(), found.Single().EquipmentName);
            // The path layout is <folder>/<station,device>/<record name>/<record name>.zic.
            Assert.Equal(Path.Combine(folder, "STA,SEARCH", "fault", "fault.zic"), file);

            // The config passed in carries the temp folder, so DeleteRecords looks for the
            // record's file where it was written.
            Assert.True(Records.DeleteRecords(root.ComtradeRepository, found, root.PoolManager.EquipmentList, new EquipmentPoolManagerConfig { ComtradeDirectory = folder }));
            Assert.False(File.Exists(file));
            // After deletion only the continuous record is left for the fault type.
            Assert.Equal(new[] { "faultcontinuous" }, Search(viewModel, Constants.TYPE_FAULT, device));
        }

        // The type list's index picks the type; the check boxes pick its kinds.
        [Fact]
        public void SearchConditionFollowsTheTypeAndItsCheckedKinds()
        {
            Device device = StoreDevice("KINDS");
            // One record of each type is stored, named after its type, so the returned names show
            // which types each condition matches. Pst is stored but matched by none of the queries
            // asserted below.
            foreach (AvailableTypes type in new[] { AvailableTypes.Fault, AvailableTypes.FaultContinuous, AvailableTypes.Disturbance, AvailableTypes.DisturbanceContinuous,
                AvailableTypes.TravelingWave1, AvailableTypes.TravelingWave2, AvailableTypes.SteadyState, AvailableTypes.Avgs, AvailableTypes.Oharmp01,
                AvailableTypes.Pst, AvailableTypes.SequenceOfEvents })
                StoreRecord(root.ComtradeRepository, device, type.ToString(), type, DateTime.Now);
            // Unchecking the continuous fault and the disturbance trigger narrows those types to
            // one kind each, while checking steady-state harmonics adds Avgs and Oharmp01 to
            // SteadyState.
            var viewModel = new ComtradeSearchViewModel(root.PoolManager) { FaultContinuousIsChecked = false, DisturbanceTriggerIsChecked = false, SteadyStateHarmonicsIsChecked = true };

            Assert.Equal(new[] { "Fault" }, Search(viewModel, Constants.TYPE_FAULT, device));
            Assert.Equal(new[] { "DisturbanceContinuous" }, Search(viewModel, Constants.TYPE_DISTURBANCE, device));
            Assert.Equal(new[] { "TravelingWave1", "TravelingWave2" }, Search(viewModel, Constants.TYPE_TRAVELING_WAVE, device));
            Assert.Equal(new[] { "Avgs", "Oharmp01", "SteadyState" }, Search(viewModel, Constants.TYPE_STEADY_STATE, device));
            Assert.Equal(new[] { "SequenceOfEvents" }, Search(viewModel, Constants.TYPE_SOE, device));
            // With the continuous kind already off, also unchecking the trigger leaves the fault
            // type matching nothing.
            viewModel.FaultTriggerIsChecked = false;
            Assert.Empty(Search(viewModel, Constants.TYPE_FAULT, device));
        }

        [Fact]
        public void HistoryListsTheRecordsButContinuousOnesWithTheirFaultLocations()
        {
            Installation installation = StoreInstallation(root.InstallationRepository, "History");
            Device a = InfrastructureTests.StoreDevice(root.EquipmentRepository, installation, "STA", "HA"), b = InfrastructureTests.StoreDevice(root.EquipmentRepository, installation, "STB", "HB");
            Powerline line = StoreLine(root.PowerlineRepository, a, b);
            Record source = StoreRecord(root.ComtradeRepository, a, "source", AvailableTypes.TravelingWave2, DateTime.Now);
            Record target = StoreRecord(root.ComtradeRepository, b, "target", AvailableTypes.TravelingWave2, DateTime.Now);
            Record continuous = StoreRecord(root.ComtradeRepository, a, "continuous", AvailableTypes.DisturbanceContinuous, DateTime.Now);
            // One result links the two travelling-wave records: 30 is expected back on the source
            // record and 70 on the target, as the last two assertions check.
            root.FaultLocationRepository.Create(new FaultLocation(30, 70, default, default, line.Id, source.Id, target.Id, root.BasicAlgorithm.Id, 0));

            // The history is expected to leave out the continuous record.
            List<Record> history = Records.GetRecordsHistory(root.ComtradeRepository, root.EquipmentPoolManagerConfigRepository);
            // Attaches each stored fault location result to the records it names.
            new Domain.Service.FaultLocationResultService(root.FaultLocationRepository, root.FaultLocationAlgorithmRepository, root.PowerlineRepository).LoadFaultLocationResultList(history);

            Assert.DoesNotContain(history, r => r.Id == continuous.Id);
            // Distance is a collection, and here it holds a single value.
            Assert.Equal(new[] { 30.0 }, history.Single(r => r.Id == source.Id).FaultLocationResultItems.Single().Distance);
            Assert.Equal(new[] { 70.0 }, history.Single(r => r.Id == target.Id).FaultLocationResultItems.Single().Distance);
        }

        // The travelling-wave records of both ends, a line between them, and the view model with the
        // line and both records chosen. The pool gives each device its record limit.
        private (ManualFaultLocationViewModel, Record, Record) ChooseLineAndRecords()
        {
            Installation installation = StoreInstallation(root.InstallationRepository, "Manual");
            Device a = InfrastructureTests.StoreDevice(root.EquipmentRepository, installation, "STA", "MA"), b = InfrastructureTests.StoreDevice(root.EquipmentRepository, installation, "STB", "MB");
            Powerline line = StoreLine(root.PowerlineRepository, a, b);
            // Both ends share one trigger time. The timestamp fields later start from that time.
            Record source = StoreRecord(root.ComtradeRepository, a, "source", AvailableTypes.TravelingWave2, new DateTime(2020, 1, 1, 12, 0, 0), "LT1");
            Record target = StoreRecord(root.ComtradeRepository, b, "target", AvailableTypes.TravelingWave2, new DateTime(2020, 1, 1, 12, 0, 0), "LT2");
            Domain.Service.Populate.PopulateDownloadList(root.PoolManager.EquipmentList, root.PoolManager.EquipmentPoolManagerConfig, null, 0);
            var viewModel = new ManualFaultLocationViewModel(root.PowerlineRepository, root.FaultLocationRepository, root.FaultLocationAlgorithmRepository, root.ComtradeRepository, folder);
            // Single() throws unless exactly one line with that Id, and one record for each end,
            // is offered.
            viewModel.PowerTransmissionLine = viewModel.PowerTransmissionLineCollection.Single(l => l.Id == line.Id);
            viewModel.TravelingWaveRecordFromSource = viewModel.TravelingWaveRecordItemsFromSource.Single();
            viewModel.TravelingWaveRecordFromTarget = viewModel.TravelingWaveRecordItemsFromTarget.Single();
            return (viewModel, source, target);
        }

        // The fronts of FaultLocatorTests' fault, typed as the arrival times at both ends.
        private static void TypeTimestamps(ManualFaultLocationViewModel viewModel, string source, string target)
        {
            // Only the first entry of each timestamp array is replaced. The two fronts are
            // 0.105238 − 0.105102 = 136 µs apart.
            viewModel.TimestampFromSource[0] = source;
            viewModel.TimestampFromTarget[0] = target;
        }

        [Fact]
        public void ManualLocationByTypedTimestampsIsSavedOverAResultOfAnotherMethod()
        {
            var (viewModel, source, target) = ChooseLineAndRecords();
            // A stored result from the basic algorithm for the same record pair is what the manual
            // result is saved over.
            root.FaultLocationRepository.Create(new FaultLocation(50, 50, default, default, viewModel.PowerTransmissionLine.Id, source.Id, target.Id, root.BasicAlgorithm.Id, 0));
            viewModel.TimestampInputEnabled = true;
            // The timestamps start from the records' triggers, up to the fraction.
            Assert.Equal(new[] { "2020-01-01T12:00:00." }, viewModel.TimestampFromSource);
            TypeTimestamps(viewModel, "2020-01-01T12:00:00.105102000", "2020-01-01T12:00:00.105238000");

            // The typed text is kept as typed after locating, and the method is reported as
            // "Timestamp".
            Assert.True(viewModel.LocateFault());
            Assert.Equal(FaultLocatorTests.Expected, viewModel.DistanceFromSource.Single(), 3);
            Assert.Equal(new[] { "2020-01-01T12:00:00.105102000" }, viewModel.TimestampFromSource);
            Assert.Equal("Timestamp", viewModel.AlgorithmName);
            viewModel.SaveFaultLocationResults();

            // Exactly one result remains for the pair, so saving replaced the earlier result
            // instead of adding a second. The algorithm id shows it came from the manual method.
            FaultLocation saved = root.FaultLocationRepository.GetList(source.Id, target.Id).Single();
            Assert.Equal(FaultLocatorTests.Expected, saved.DistanceFromSource, 3);
            Assert.NotEqual(root.BasicAlgorithm.Id, saved.FaultLocationAlgorithmId);
            // Saving recorded a single message. The recorder answers Yes to any question, so an
            // overwrite prompt proceeds.
            Assert.Single(messages.Shown);
            Assert.False(viewModel.SaveResults);
        }

        [Fact]
        public void ManualLocationWithAnInvalidTimestampKeepsNoPreviousResult()
        {
            var (viewModel, source, target) = ChooseLineAndRecords();
            viewModel.TimestampInputEnabled = true;
            TypeTimestamps(viewModel, "2020-01-01T12:00:00.105102000", "2020-01-01T12:00:00.105238000");
            // A first successful location sets up a result, which the failed attempt below must
            // discard.
            Assert.True(viewModel.LocateFault());

            TypeTimestamps(viewModel, "2020-01-01T12:00:00.105102000", "not a time");

            // Failing leaves SaveResults false, so the earlier successful distance cannot be
            // saved.
            Assert.False(viewModel.LocateFault());
            Assert.Equal(Resources.Unable_to_locate_fault_Check_the_log_messages_file, viewModel.InfoMessage);
            Assert.False(viewModel.SaveResults);
        }

        private const string Comname = "200101,120000100000,+0,STA,IMPORT,CO,10ms,tw";

        /// <summary>
        /// Each file is offered through its own SelectFiles call, with FileToOpen set just before,
        /// so several files build up one selection.
        /// </summary>
        private ImportComtradeRecordsViewModel ImportViewModel(Device device, params string[] files)
        {
            var viewModel = new ImportComtradeRecordsViewModel(root.EquipmentRepository, root.ComtradeRepository, new EquipmentPoolManagerConfig { ComtradeDirectory = folder }, device);
            foreach (string file in files)
            {
                messages.FileToOpen = file;
                viewModel.SelectFiles();
            }
            return viewModel;
        }

        [Fact]
        public void ImportCopiesTheFileIntoTheDeviceFolderAndStoresTheRecord()
        {
            Device device = StoreDevice("IMPORT");
            // The archive holds only the text "cfg" as configuration. The assertions then expect
            // the type, trigger time and target folder to come from the file name.
            string file = RecordFiles.Write(Path.Combine(folder, "in"), Comname + ".zic", Comname, "cfg", null);
            var viewModel = ImportViewModel(device, file);

            viewModel.ImportRecords();

            Record stored = root.ComtradeRepository.GetRecords(Comname, device.Id).Single();
            Assert.Equal(AvailableTypes.TravelingWave2, stored.Type);
            Assert.Equal("2020-01-01T12:00:00.100000+0000", stored.TriggerUtc);
            // The imported copy is byte for byte the selected archive and lands in the device
            // folder under "tw".
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(folder, "STA,IMPORT", "tw", Comname + ".zic")));
            Assert.True(viewModel.HasImportedFile);
            Assert.Equal(new[] { Resources.The_selected_files_were_successfully_imported }, messages.Shown);
        }

        [Fact]
        public void ImportSkipsRecordsAlreadyHeldAndReportsFilesItCannotRead()
        {
            Device device = StoreDevice("IMPORT");
            string file = RecordFiles.Write(Path.Combine(folder, "in"), Comname + ".zic", Comname, "cfg", null);
            // The first import stores the record, so the second import meets a record already
            // held.
            ImportViewModel(device, file).ImportRecords();
            string copy = Path.Combine(folder, "STA,IMPORT", "tw", Comname + ".zic");
            // Deleting the copy shows whether the second import copies the file again.
            File.Delete(copy);
            messages.Shown.Clear();
            // This archive's name lacks the comma-separated fields of Comname, and the test
            // expects it to be unreadable.
            string unnamed = RecordFiles.Write(Path.Combine(folder, "in"), "record.zic", "record", "cfg", null);
            var viewModel = ImportViewModel(device, file, unnamed);

            viewModel.ImportRecords();

            // Still one stored row, no new copy and no imported flag: the held record was skipped,
            // and the unnamed file failed.
            Assert.Single(root.ComtradeRepository.GetRecords(Comname, device.Id));
            Assert.False(File.Exists(copy));
            Assert.False(viewModel.HasImportedFile);
            // Any failed file replaces the success message with a single message pointing to the
            // logs.
            Assert.Equal(new[] { Resources.Unable_to_import_all_selected_files_Please_check_the_logs }, messages.Shown);
        }

        [Fact]
        public void ReportCountsTheRecordsOfEachTypeOfADeviceInThePeriod()
        {
            Device device = StoreDevice("REPORT"), other = StoreDevice("OTHER");
            // Inside the default period the device has two fault records and one travelling-wave
            // record. The two-month-old record and the other device's record are expected to be
            // left out.
            StoreRecord(root.ComtradeRepository, device, "f1", AvailableTypes.Fault, DateTime.Now.AddDays(-1));
            StoreRecord(root.ComtradeRepository, device, "f2", AvailableTypes.Fault, DateTime.Now.AddDays(-2));
            StoreRecord(root.ComtradeRepository, device, "tw", AvailableTypes.TravelingWave2, DateTime.Now.AddDays(-3));
            StoreRecord(root.ComtradeRepository, device, "old", AvailableTypes.Fault, DateTime.Now.AddMonths(-2));
            StoreRecord(root.ComtradeRepository, other, "f", AvailableTypes.Fault, DateTime.Now.AddDays(-1));
            var viewModel = new ReportViewModel(root.RecordReportCollection, root.PoolManager.EquipmentList);
            viewModel.SelectedEquipment = viewModel.Equipments.Single(e => e.Id == device.Id);

            viewModel.GenerateReportCommand.Execute(null);

            // Each entry pairs a type description with its count as a double, in the order shown
            // here.
            Assert.Equal(new[] { (Constants.DescriptionTypes["fault"], 2.0), (Constants.DescriptionTypes["tw"], 1.0) },
                viewModel.RecordsReport.Select(r => (r.Title, r.Value)));
            // A period that ends before it starts gives an empty report.
            viewModel.SelectedEndDateTime = viewModel.SelectedStartDateTime.Value.AddDays(-1);
            // The report is regenerated with the reversed period and is expected to be empty.
            viewModel.GenerateReportCommand.Execute(null);
            Assert.Empty(viewModel.RecordsReport);
        }
    }
}
