/*
 * Exercises the database-backed domain services through a CompositionRoot built from the shared
 * test database: the device list, alarm checks, fault location from two stored travelling-wave
 * records, the record search by type, the fault location result list, and record deletion. Each
 * test stores its own devices, lines and records with the helpers imported from
 * InfrastructureTests. It writes record files under a random temporary folder, which Dispose
 * removes after stopping the root. The travelling-wave records reuse the synthetic waves and
 * delays of FaultLocatorTests, so the distances expected here come from that file's constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using Xunit;
using static LanreTor.Tests.InfrastructureTests;
using Device = LanreTor.Domain.Model.Equipment.Equipment;
using Record = LanreTor.Domain.Model.Comtrade.Comtrade;

namespace LanreTor.Tests
{
    // The domain jobs that rest on the repositories, on what CompositionRoot builds from the
    // database settings, here pointed at the test database.
    [Collection("Database")]
    public class DomainJobsTests : IDisposable
    {
        // Codes of AlarmNames.
        private const int HighTemperature = 3, CommunicationError = 13, NoRecordsInPeriod = 14;
        /// <summary>
        /// xUnit builds a new instance of the class for each fact, so each test gets its own root
        /// from the shared TestDatabase.
        /// </summary>
        private readonly CompositionRoot root;
        /// <summary>
        /// A random folder under the temporary path keeps one test's record files apart from
        /// another's. It may not exist if a test writes no record.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// The TestDatabase is injected by xUnit for the "Database" collection, and Root() gives
        /// the composition this test works on.
        /// </summary>
        public DomainJobsTests(TestDatabase database) => root = database.Root();

        public void Dispose()
        {
            // The root is stopped first, then the folder is removed recursively, including the
            // per-device subfolders the record writer made.
            root.Stop();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        // A line between two devices, each with the travelling-wave record of one fault (those of
        // FaultLocatorTests) stored and in the record folder where the program looks for it.
        private (Powerline, Record, Record) StoreLineWithRecords()
        {
            // The two devices sit at different stations, one at each end of the line.
            Device a = StoreDevice(root, "STA1", "DEV1"), b = StoreDevice(root, "STA2", "DEV2");
            // The source record starts 0.1 s after 12:00:00 and the target 0.1005 s after it, with
            // the FaultLocatorTests delays, so the fault lies FaultLocatorTests.Expected km from
            // the source.
            return (StoreLine(root, a, b), StoreTravellingWave(a, "LT1", 0.1, FaultLocatorTests.SourceDelayUs),
                StoreTravellingWave(b, "LT2", 0.1005, FaultLocatorTests.TargetDelayUs));
        }

        /// <summary>
        /// Stores the record row and writes its file, so the service can find both. Start is in
        /// seconds past 12:00:00 on 2020-01-01.
        /// </summary>
        private Record StoreTravellingWave(Device device, string terminal, double start, int delayUs)
        {
            // The time field is 120000 followed by the start in microseconds: 0.1 gives
            // "120000100000" and 0.1005 gives "120000100500".
            string comname = $"200101,120000{start * 1e6:000000},+0,{device.Location},{device.Name},CO,10ms,tw";
            // The trigger adds Round(start * 1e7) ticks: 0.1 s is 1,000,000 ticks of 100 ns.
            Record record = StoreRecord(root, device, comname, AvailableTypes.TravelingWave2,
                new DateTime(2020, 1, 1, 12, 0, 0).AddTicks((long)Math.Round(start * 1e7)), terminal);
            // The file goes into the directory of the path the service itself computes for this
            // device and record, which is where LocateFault and DeleteRecords look. Its front is
            // 0.6 high.
            RecordFiles.Write(Path.GetDirectoryName(Domain.Service.Comtrade.GetLocalComtradeRecordPath(device, record, folder)), comname,
                FaultLocatorTests.TravellingWave(start, delayUs, 0.6));
            return record;
        }

        [Fact]
        public void CompositionRootListsTheDevicesOfTheSettingsDatabase()
        {
            Device device = StoreDevice(root, "STA", "A");

            // The stored device is looked up by Id in the pool manager's list.
            Assert.Contains(root.PoolManager.EquipmentList, d => d.Id == device.Id);
            // The two algorithms must be named Basic and Advanced, in that order.
            Assert.Equal(new[] { "Basic", "Advanced" }, new[] { root.BasicAlgorithm.Name, root.AdvancedAlgorithm.Name });
            // The stored configuration does not start polling.
            Assert.False(root.PoolManager.AutoPollingEnabled);
        }

        [Fact]
        public void CheckAlarmsRaisesAndClearsTheAlarmsOfADevice()
        {
            Device device = StoreDevice(root, "STA", "A");
            // Called first with the device as stored, before its Communication flag and alarm list
            // are set.
            Domain.Service.Alarm.CheckAlarms(root.ComtradeRepository, root.AlarmRepository, device);
            device.Communication = true;
            // Reported on, and no record in the last 7 days.
            device.AlarmList = new List<Alarm> { new Alarm { Type = HighTemperature, State = true } };
            Domain.Service.Alarm.CheckAlarms(root.ComtradeRepository, root.AlarmRepository, device);
            // The repeated call with nothing changed adds nothing: the history below holds each
            // alarm type once.
            Domain.Service.Alarm.CheckAlarms(root.ComtradeRepository, root.AlarmRepository, device);
            // A record dated now ends the "no records in the period" condition for the last call.
            StoreRecord(root, device, "recent", AvailableTypes.Fault, DateTime.Now);
            device.AlarmList[0].State = false;
            Domain.Service.Alarm.CheckAlarms(root.ComtradeRepository, root.AlarmRepository, device);

            // After the sequence, only the communication error is still on for this device.
            Assert.Equal(new[] { CommunicationError }, root.AlarmRepository.GetOn().Where(a => a.EquipmentId == device.Id).Select(a => a.Type));
            // The high temperature and no-records alarms each appear once in the history. They are
            // sorted by code because the order of the history isn't asserted.
            Assert.Equal(new[] { HighTemperature, NoRecordsInPeriod },
                root.AlarmRepository.GetHistory().Where(a => a.EquipmentId == device.Id).Select(a => a.Type).OrderBy(t => t));
        }

        [Fact]
        public void FaultIsLocatedFromTheTravellingWavesOfBothEndsAndSaved()
        {
            var (line, source, target) = StoreLineWithRecords();

            // LocateFault starts from the source record, pairs it with the other end's record on
            // the line and reads both files from the folder. It returns the locations without
            // saving them.
            List<FaultLocation> faults = Domain.Service.Comtrade.LocateFault(root.ComtradeRepository, root.PowerlineRepository, root.FaultLocationRepository,
                source, root.BasicAlgorithm, root.AdvancedAlgorithm, folder, line);
            // Saving happens here. The lookup below expects exactly one row, so LocateFault itself
            // stored none.
            faults.ForEach(root.FaultLocationRepository.Create);

            FaultLocation fault = root.FaultLocationRepository.ListBySourceComtradeRecordId(source.Id).Single();
            Assert.Equal(FaultLocatorTests.Expected, fault.DistanceFromSource, 3);
            // The saved location points at the target record, the line and the Basic algorithm's
            // Id.
            Assert.Equal(new[] { target.Id, line.Id, root.BasicAlgorithm.Id }, new[] { fault.TargetComtradeRecordId, fault.PowerTransmissionLineId, fault.FaultLocationAlgorithmId });
            // The target timestamp must come back from the repository equal to the value
            // LocateFault computed.
            Assert.True(faults[0].TimestampFromTarget == fault.TimestampFromTarget);
        }

        [Fact]
        public void FaultLocationTakesASourceTriggerOfWholeSecondsAndOneWithoutText()
        {
            var (line, source, _) = StoreLineWithRecords();
            List<FaultLocation> Locate() => Domain.Service.Comtrade.LocateFault(root.ComtradeRepository, root.PowerlineRepository, root.FaultLocationRepository,
                source, root.BasicAlgorithm, root.AdvancedAlgorithm, folder, line);

            // As a device may list it: no fraction, within 0.2 s of the target's.
            source.TriggerUtc = "2020-01-01T12:00:00";
            // A trigger of whole seconds still pairs with the target's trigger 0.1005 s later.
            Assert.NotEmpty(Locate());
            // A record stored without its UTC trigger is paired from the time now: nothing found.
            source.TriggerUtc = string.Empty;
            // An empty trigger makes the lookup run from the current time, so no target record is
            // found.
            Assert.Empty(Locate());
        }

        [Fact]
        public void RecordSearchForSteadyStateFlickerPltFindsThePltAndSteadyStateRecords()
        {
            Device device = StoreDevice(root, "STA", "A");
            DateTime day = new DateTime(2020, 1, 1);
            // The three records are an hour apart: PLT at 12:00, steady state at 11:00 and PST at
            // 10:00.
            Record plt = StoreRecord(root, device, "plt", AvailableTypes.Plt, day.AddHours(12)), steady = StoreRecord(root, device, "steady", AvailableTypes.SteadyState, day.AddHours(11));
            StoreRecord(root, device, "pst", AvailableTypes.Pst, day.AddHours(10));

            // As the search screen asks with only the PLT box of steady state checked.
            string where = $"WHERE ({new Record().GetQueryWhereType(4, optionD: true)}) AND \"equipmentId\" = {device.Id}";
            // Only the PLT and steady-state records match, in that order, and the PST record is
            // left out.
            Assert.Equal(new[] { plt.Id, steady.Id }, root.ComtradeRepository.GetRecordsWithLimit(where, 10).Select(r => r.Id));
        }

        [Fact]
        public void FaultLocationResultsShowTheDistancesFromTheRecordsEndWithoutNearRepeats()
        {
            var (line, source, target) = StoreLineWithRecords();
            // The three locations lie 30, 30.5 and 60 km from the source, so 70, 69.5 and 40 km
            // from the target end of the 100 km line.
            foreach (double distance in new[] { 30, 30.5, 60 })
                root.FaultLocationRepository.Create(new FaultLocation(distance, 100 - distance, default, default, line.Id, source.Id, target.Id, root.BasicAlgorithm.Id, 0));

            // The results are loaded for the target record. One record gives one result with one
            // item for the pair and algorithm.
            FaultLocationResult result = new Domain.Service.FaultLocationResultService(root.FaultLocationRepository, root.FaultLocationAlgorithmRepository, root.PowerlineRepository)
                .LoadFaultLocationResultList(new List<Record> { target }).Single().FaultLocationResultItems.Single();

            // The distances are read from the target's end, and the 69.5 km one is dropped as a
            // near repeat of 70.
            Assert.Equal(new[] { 70.0, 40 }, result.Distance);
            // Method holds the algorithm's translated name, not its Name.
            Assert.Equal(root.BasicAlgorithm.TranslatedName, result.Method);
            Assert.Equal(line.Id, result.TransmissionLine.Id);
        }

        [Fact]
        public void DeletedRecordsLeaveTheFolderAndTheDatabaseWithTheirFaultLocations()
        {
            var (line, source, target) = StoreLineWithRecords();
            root.FaultLocationRepository.Create(new FaultLocation(30, 70, default, default, line.Id, source.Id, target.Id, root.BasicAlgorithm.Id, 0));
            // The path is taken before deletion so the assert can check that the file is gone.
            string sourceFile = Domain.Service.Comtrade.GetLocalComtradeRecordPath(line.EquipmentA, source, folder);

            // DeleteRecords needs the device list to find each record's device, and the config's
            // ComtradeDirectory to find its file.
            Assert.True(Domain.Service.Comtrade.DeleteRecords(root.ComtradeRepository, new List<Record> { source }, root.PoolManager.EquipmentList,
                new EquipmentPoolManagerConfig { ComtradeDirectory = folder }));

            Assert.False(File.Exists(sourceFile));
            // The target record's file, on the other device, stays.
            Assert.True(File.Exists(Domain.Service.Comtrade.GetLocalComtradeRecordPath(line.EquipmentB, target, folder)));
            // Get of a deleted Id returns a record whose Id is 0.
            Assert.Equal(0, root.ComtradeRepository.Get(source.Id).Id);
            // The fault location that referenced the deleted source record is gone, looked up
            // through the target record that remains.
            Assert.Empty(root.FaultLocationRepository.ListByTargetComtradeRecordId(target.Id));
        }
    }
}
