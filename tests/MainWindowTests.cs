using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.ViewModel;
using WelreNix.Domain.Properties;
using WelreNix.Util.Properties;
using Xunit;
using static LanreTor.Tests.InfrastructureTests;
using Device = LanreTor.Domain.Model.Equipment.Equipment;
using Record = LanreTor.Domain.Model.Comtrade.Comtrade;

namespace LanreTor.Tests
{
    // The main window's jobs that touch no WPF type, through MainWindowViewModel over the pool
    // manager that CompositionRoot builds on the test database, as the window does.
    [Collection("Database")]
    public class MainWindowTests : IDisposable
    {
        private readonly CompositionRoot root;
        private readonly MainWindowViewModel viewModel;

        public MainWindowTests(TestDatabase database)
        {
            root = database.Root();
            viewModel = new MainWindowViewModel(root.PoolManager);
        }

        public void Dispose() => root.Stop();

        // Only the chosen devices are read (this one answers nothing), the grid redrawn after each
        // while the refresh items are off; they notify once off and once on again.
        [Fact]
        public void RefreshReadsTheChosenDevicesWithTheRefreshItemsOff()
        {
            Device chosen = StoreDevice(root, "STA", "A"), other = StoreDevice(root, "STB", "B");
            chosen.Communication = other.Communication = true;
            var enabledAtRedraw = new List<bool>();
            var notified = new List<string>();
            root.PoolManager.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "UpdateViewGrid")
                    enabledAtRedraw.Add(viewModel.IsUpdateAllDevicesItemEnabled);
            };
            viewModel.PropertyChanged += (s, e) => notified.Add(e.PropertyName);

            viewModel.RefreshDevices(device => device.Id == chosen.Id);

            Assert.False(chosen.Communication);
            Assert.True(other.Communication);
            Assert.Equal(new[] { false }, enabledAtRedraw);
            Assert.Equal(new[] { "IsUpdateAllDevicesItemEnabled", "IsUpdateAllDevicesItemEnabled" }, notified);
            Assert.True(viewModel.IsUpdateAllDevicesItemEnabled);
        }

        // The tools are looked for beside the program, here the tests' folder, which has neither.
        [Fact]
        public void ToolsNotInstalledAreReported()
        {
            Assert.Equal(Resources.The_executable_file_is_not_found, viewModel.ExecuteGooseConfigurator());
            Assert.Null(viewModel.GetGooseConfiguratorProcess());
            Assert.Equal(Resources.The_executable_file_is_not_found, viewModel.ExecuteConfTool());
        }

        // The fault lines of the selected record go to report.pdf in the export folder, named in the
        // status line. A listed record holds none in memory, so they are read from the stored record;
        // no record, or a record stored without fault lines, gives no export.
        [Fact]
        public void ExportWritesTheStoredFaultLinesOfTheListedRecordToThePdfOfTheExportFolder()
        {
            string before = Settings.Default.directoryExport, folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string pdf = folder + @"\report.pdf";
            Settings.Default.directoryExport = folder;
            try
            {
                Device device = StoreDevice(root, "STA", "A");
                var trigger = new DateTime(2020, 1, 1, 12, 0, 0);
                Record stored = StoreRecord(root, device, "200101,120000000000,+0,STA,A,CO,10ms,fault", AvailableTypes.Disturbance, trigger);
                stored.LocationFaultLineList = new List<LocationFaultLine> { new LocationFaultLine { Circuit = "LT1", Type = 1, Length = "12.345 Km" } };
                root.LocationFaultLineRepository.InsertFaultLocationInfo(stored);
                StoreRecord(root, device, "200101,130000000000,+0,STA,A,CO,10ms,nofault", AvailableTypes.Disturbance, trigger.AddHours(1));
                // As the device's list gives them: name, trigger and device, with their download status.
                var listed = new List<Record> { new Record { Name = stored.Name, Trigger = trigger, EquipmentId = device.Id },
                    new Record { Name = "200101,130000000000,+0,STA,A,CO,10ms,nofault", Trigger = trigger.AddHours(1), EquipmentId = device.Id } };
                root.ComtradeRepository.LoadRecordsDownloadStatus(listed, device.Id);

                Assert.False(viewModel.ExportFault(null, root.ComtradeRepository));
                Assert.False(viewModel.ExportFault(listed[1], root.ComtradeRepository));
                Assert.False(File.Exists(pdf));

                Assert.Null(listed[0].LocationFaultLineList);
                Assert.True(viewModel.ExportFault(listed[0], root.ComtradeRepository));

                Assert.StartsWith("%PDF", File.ReadAllText(pdf));
                Assert.Equal(pdf, viewModel.StatusText);
            }
            finally
            {
                Settings.Default.directoryExport = before;
                File.Delete(pdf);
                if (Directory.Exists(folder))
                    Directory.Delete(folder);
            }
        }
    }
}
