using System;
using System.Collections.Generic;
using System.IO;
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
        // status line; no record, or one without fault lines, gives no export.
        [Fact]
        public void ExportWritesTheFaultLinesOfTheRecordToThePdfOfTheExportFolder()
        {
            string before = Settings.Default.directoryExport, folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string pdf = folder + @"\report.pdf";
            Settings.Default.directoryExport = folder;
            try
            {
                var record = new Record { Name = "200101,120000000000,+0,STA,A,CO,10ms,fault", Trigger = new DateTime(2020, 1, 1, 12, 0, 0),
                    TriggerUtc = "2020-01-01T12:00:00.000000000" };
                Assert.False(viewModel.ExportFault(null));
                Assert.False(viewModel.ExportFault(record));
                Assert.False(File.Exists(pdf));

                record.LocationFaultLineList = new List<LocationFaultLine> { new LocationFaultLine { Circuit = "LT1", Type = 1, Length = "12.345 Km" } };
                Assert.True(viewModel.ExportFault(record));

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
