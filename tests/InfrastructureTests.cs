/*
 * Integration tests for the LanreTor.Infrastructure repositories against a PostgreSQL test
 * database. Each test gets a fresh CompositionRoot from the shared "Database" fixture, stores its
 * own rows through the static Store helpers, then checks them by reading them back. The helpers
 * are reused by the other test classes through a static import. A few tests reach past the
 * repositories: they cast to the concrete DAO, build DAOs directly on a connection string, or run
 * raw SQL on the fixture's connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.Domain.Repository;
using Npgsql;
using Timestamp;
using Xunit;
using Device = LanreTor.Domain.Model.Equipment.Equipment;
using Record = LanreTor.Domain.Model.Comtrade.Comtrade;

namespace LanreTor.Tests
{
    // The repositories of LanreTor.Infrastructure, wired by CompositionRoot, on a database made
    // from the shipped script.
    [Collection("Database")]
    public class InfrastructureTests : IDisposable
    {
        /// <summary>
        /// Kept for its connection string, which the alarm test uses to change a row that no
        /// repository call here can reach.
        /// </summary>
        private readonly TestDatabase database;
        /// <summary>
        /// Built per test instance, and xUnit creates one instance per test, so no test shares a
        /// root with another.
        /// </summary>
        private readonly CompositionRoot root;

        /// <summary>
        /// The fixture is assigned to the field first, and Root() is then called on that same
        /// fixture.
        /// </summary>
        public InfrastructureTests(TestDatabase database) => root = (this.database = database).Root();

        /// <summary>
        /// Runs after every test, so whatever the root started is stopped before the next test
        /// builds its own.
        /// </summary>
        public void Dispose() => root.Stop();

        // The stores take the repositories or the CompositionRoot that holds them.
        internal static Installation StoreInstallation(IInstallationRepository installations, string name)
        {
            // The caller gets back the instance it passed to Create, so the Id that Create assigns
            // is read from that instance.
            var installation = new Installation { Name = name };
            installations.Create(installation);
            return installation;
        }

        internal static Installation StoreInstallation(CompositionRoot root, string name) => StoreInstallation(root.InstallationRepository, name);

        internal static Device StoreDevice(IEquipmentRepository devices, Installation installation, string location, string name)
        {
            // A fresh GUID in "N" format gives 32 hex digits with no hyphens. Every stored device
            // therefore has its own HostOrIp, and lookups by address cannot hit another test's
            // device in the shared database.
            var device = new Device { HostOrIp = Guid.NewGuid().ToString("N"), DeviceModel = "RPV", WebUser = "adm", WebPassword = "pw",
                Name = name, Location = location, Owner = "owner", InstallationId = installation.Id };
            // As the device dialog does: the repository keeps this instance for the pool manager.
            device.SetConfiguration();
            // Create runs only after SetConfiguration, so the configuration is already set on the
            // instance the repository keeps.
            devices.Create(device);
            return device;
        }

        // Without an installation, in a new one named after the location.
        internal static Device StoreDevice(CompositionRoot root, string location, string name, Installation installation = null) =>
            StoreDevice(root.EquipmentRepository, installation ?? StoreInstallation(root, location), location, name);

        // The trigger's UTC text as devices give it: "yyyy-MM-ddTHH:mm:ss" and nine fraction digits.
        internal static Record StoreRecord(IComtradeRepository records, Device device, string name, AvailableTypes type, DateTime trigger, string terminal = "LT1")
        {
            // "fffffff" gives the seven fraction digits a DateTime holds, and the literal "00"
            // pads them to nine. For example, 12:00:00.1234567 becomes
            // "2020-01-01T12:00:00.123456700". The trigger is formatted as given, with no time
            // zone conversion.
            var record = new Record { Name = name, Type = type, Trigger = trigger, TriggerUtc = trigger.ToString("yyyy-MM-ddTHH:mm:ss.fffffff00"),
                Duration = "10", Terminal = terminal, EquipmentId = device.Id };
            // The device id goes to Create as well as into EquipmentId.
            records.Create(record, device.Id);
            return record;
        }

        /// <summary>
        /// Same as the overload above, but takes the repository from the root.
        /// </summary>
        internal static Record StoreRecord(CompositionRoot root, Device device, string name, AvailableTypes type, DateTime trigger, string terminal = "LT1") =>
            StoreRecord(root.ComtradeRepository, device, name, type, trigger, terminal);

        internal static Powerline StoreLine(IPowerlineRepository lines, Device a, Device b)
        {
            // Terminals follow "location,name,circuit": a device at STA named A gives "STA,A,LT1".
            // Section A covers the whole 100-long line.
            var line = new Powerline(null, null, null) { EquipmentAId = a.Id, EquipmentBId = b.Id, LineName = "A-B", Length = 100, LengthSectionA = 100,
                KSectionA = 0.98m, Threshold = 0.3m, TerminalA = $"{a.Location},{a.Name},LT1", TerminalB = $"{b.Location},{b.Name},LT2",
                CurrentCircuitNameA = "LT1", CurrentCircuitNameB = "LT2" };
            // Create fills in the line's Id, which the Get below uses.
            lines.Create(line);
            // The line is read back, so callers assert on stored values (such as KSectionA 0.98)
            // and not on the object they built.
            return lines.Get(line.Id);
        }

        /// <summary>
        /// Same as the overload above, but takes the repository from the root.
        /// </summary>
        internal static Powerline StoreLine(CompositionRoot root, Device a, Device b) => StoreLine(root.PowerlineRepository, a, b);

        [Fact]
        public void InstallationsAndDevicesAreStoredReadChangedAndDeletedWithTheirRecords()
        {
            // The cast to the infrastructure class lets this test call GetFromDatabase,
            // GetDataTableEquipmentAndInstallation and EquipmentExistsByIp.
            var (installations, devices) = (root.InstallationRepository, (LanreTor.Infrastructure.DAO.Equipment)root.EquipmentRepository);
            // Both installations are stored before the devices, because each device needs the Id
            // of a stored installation.
            Installation first = StoreInstallation(root, "First"), second = StoreInstallation(root, "Second");
            // Crossed, so that a device loaded with the installation of another device id shows.
            Device a = StoreDevice(root, "STA", "A", second), b = StoreDevice(root, "STA", "B", first);
            // This record belongs to a, so deleting a below must also remove it.
            Record record = StoreRecord(root, a, "a record", AvailableTypes.Fault, DateTime.Now);
            first.Name = "Renamed";
            // The rename is checked both by name and through each device's loaded installation.
            installations.Update(first);
            b.Name = "B2";
            devices.Update(b);

            Assert.True(installations.InstallationExists("Renamed"));
            // GetFromDatabase loads the Installation of each device. With the crossed assignment,
            // a mix-up between device ids and installation ids would give the wrong name here.
            Assert.Equal("Second", devices.GetFromDatabase(a.Id).Installation.Name);
            Assert.Equal("Renamed", devices.GetFromDatabase(b.Id).Installation.Name);
            // The joined table has one row per device, picked out here by b's id. Its columns
            // carry the device address, the device name after the update, and the installation
            // name after the rename.
            DataRow row = devices.GetDataTableEquipmentAndInstallation().Rows.Cast<DataRow>().Single(r => (int)r["id"] == b.Id);
            Assert.Equal(new object[] { b.HostOrIp, "B2", "Renamed" }, new[] { row["hostOrIp"], row["equipmentName"], row["installationName"] });
            Assert.True(devices.EquipmentExistsByIp(a.HostOrIp));
            // Refused by the database: an installation that still has a device, a device in no stored installation.
            Assert.ThrowsAny<PostgresException>(() => installations.Delete(second));
            // This Installation was never created, so no stored row exists for the device to point
            // to.
            Assert.ThrowsAny<PostgresException>(() => StoreDevice(devices, new Installation(), "STC", "C"));
            // An installation id of zero matches no stored installation, so the update is expected
            // to fail like the insert above.
            b.InstallationId = 0;
            Assert.ThrowsAny<PostgresException>(() => devices.Update(b));
            // Restored, so the in-memory device matches its stored row again.
            b.InstallationId = first.Id;
            devices.Delete(a);
            // Deleting the installation succeeds only now that a, its last device, is gone.
            installations.Delete(second);
            Assert.False(devices.EquipmentExistsByIp(a.HostOrIp));
            // A deleted record still reads back as an object, but with Id 0.
            Assert.Equal(0, root.ComtradeRepository.Get(record.Id).Id);
            Assert.False(installations.InstallationExists("Second"));
        }

        // The devices are kept in one cache: one thread reads it while another adds and removes devices.
        [Fact]
        public async Task DevicesAreReadWhileOthersAreAddedAndRemoved()
        {
            // This cast gives Delete(int) on the concrete class, which the change loop below calls
            // with a bare id.
            var devices = (LanreTor.Infrastructure.DAO.Equipment)root.EquipmentRepository;
            Installation installation = StoreInstallation(root, "Busy");
            // Thirty devices are stored first, so the cache already holds entries when the
            // concurrent changes start.
            Device last = Enumerable.Range(0, 30).Select(i => StoreDevice(devices, installation, "STA", "A" + i)).Last();
            // Each of the 20 passes stores a device and deletes it straight away, so the cache
            // grows and shrinks while the other task reads.
            Task changes = Task.Run(() => { for (int i = 0; i < 20; i++) devices.Delete(StoreDevice(devices, installation, "STB", "B").Id); });
            // Assert.Same requires Get to return the exact instance passed to Create, not a copy.
            // A failure inside this task surfaces through the await below.
            Task reads = Task.Run(() => { while (!changes.IsCompleted) Assert.Same(last, devices.Get(last.Id)); });

            // Waiting on both tasks brings an exception from either one into the test.
            await Task.WhenAll(changes, reads);
        }

        [Fact]
        public void ContactsAreLinkedToInstallationsAndDeletedWithTheirLinks()
        {
            var (contacts, links) = (root.ContactRepository, root.ContactInstallationRepository);
            Installation installation = StoreInstallation(root, "Linked");
            // Both contacts are built on the link repository; other has a telephone but no e-mail.
            Contact contact = new Contact(links) { Name = "Ana", Email = "ana@example.com" }, other = new Contact(links) { Name = "Bia", Telephone = "555" };
            contacts.Create(contact);
            contacts.Create(other);
            contact.Telephone = "123";
            contacts.Update(contact);
            var link = new ContactInstallation(null, null) { ContactId = contact.Id, InstallationId = installation.Id, SendFault = true, AttachComtrade = true };
            links.Create(link);

            // Storing the same contact and installation pair a second time is expected to be
            // refused by the database.
            Assert.ThrowsAny<PostgresException>(() => links.Create(link));
            Assert.Equal("123", contacts.Get(contact.Id).Telephone);
            // Verify is true only for a contact that has a link to the installation.
            Assert.True(links.Verify(contact, installation));
            Assert.False(links.Verify(other, installation));
            // The listing has one row per link. It is filtered to this test's installation because
            // the database is shared.
            DataRow row = links.GetContactInstallationList().Rows.Cast<DataRow>().Single(r => (int)r["InstallationId"] == installation.Id);
            Assert.Equal(new object[] { "Linked", "Ana", 2 }, new[] { row["installation"], row["contact"], row["alarmQuantity"] });
            Assert.Equal("Linked", links.GetInstallationListByContact(contact.Id).Single().Name);
            link.ContactId = other.Id;
            // The link now points at the other contact. The contact id it had before is passed
            // alongside.
            links.Update(link, contact.Id);
            Assert.Equal("Bia", links.GetContactListByInstallation(installation.Id).Single().Name);
            contacts.Delete(other);
            // Deleting a contact removes its links with it, so the installation is left with no
            // contacts.
            Assert.Empty(links.GetContactListByInstallation(installation.Id));
        }

        // With the server out of reach, a write fails instead of passing for done.
        [Fact]
        public void WritesFailWhenTheDatabaseCannotBeReached()
        {
            // Port 1 on loopback is used as a port where no server is expected to answer. With
            // pooling off, every attempt opens its own connection.
            const string unreachable = "Server=127.0.0.1;Port=1;User Id=postgres;Password=postgres;Database=none;Pooling=False";
            // These DAOs are built directly on the connection string, bypassing the root and its
            // working database.
            var (contacts, installations, mails) = (new LanreTor.Infrastructure.DAO.Contact(unreachable),
                new LanreTor.Infrastructure.DAO.Installation(unreachable), new LanreTor.Infrastructure.DAO.MailConfig(unreachable));
            var (contact, installation, mail) = (new Contact(null) { Name = "Ana" }, new Installation { Name = "Site" }, new MailConfig { Sender = "from@example.com" });
            // Eight writes are checked, across contacts, installations, mail settings and one
            // equipment delete by id.
            var writes = new Action[] { () => contacts.Create(contact), () => contacts.Update(contact), () => contacts.Delete(contact),
                () => installations.Create(installation), () => installations.Update(installation), () => mails.Create(mail), () => mails.Update(mail),
                () => new LanreTor.Infrastructure.DAO.Equipment(null, unreachable).Delete(1) };

            // Assert.All runs every write and reports each one that does not throw. ThrowsAny also
            // accepts subclasses of NpgsqlException.
            Assert.All(writes, write => Assert.ThrowsAny<NpgsqlException>(write));
        }

        [Fact]
        public void PowerlinesAreFoundByTheirDevicesAndTerminals()
        {
            // The lines are stored fresh in this test, so every count and lookup below sees only
            // them.
            var lines = root.PowerlineRepository;
            Device a = StoreDevice(root, "STA", "A"), b = StoreDevice(root, "STB", "B"), c = StoreDevice(root, "STC", "C");
            Powerline line = StoreLine(root, a, b);

            // The ids are given in the reverse of their stored order and still match, so the check
            // works in both directions.
            Assert.True(lines.VerifyIfPowerlineExists(b.Id, a.Id));
            Assert.False(lines.VerifyIfPowerlineExists(a.Id, c.Id));
            // Device c is on no line, yet the count is 1 because b with its terminal B matches the
            // stored line.
            Assert.Equal(1, lines.CountPowerline(c.Id, "STC,C,LT1", b.Id, line.TerminalB));
            // Here neither device and terminal pair matches, so the count is 0.
            Assert.Equal(0, lines.CountPowerline(a.Id, "STA,A,LT9", c.Id, "STC,C,LT2"));
            Assert.Equal(line.Id, lines.GetByEquipmentAAndTerminalA(a.Id, "STA,A,LT1").Single().Id);
            // B's terminal is stored as LT2, so asking with LT1 finds nothing.
            Assert.Empty(lines.GetByEquipmentBAndTerminalB(b.Id, "STB,B,LT1"));
            Assert.Equal(0.98m, line.KSectionA);
            line.EquipmentBId = c.Id;
            line.TerminalB = "STC,C,LT2";
            // The update moves end B from b to c, and the lookup below finds the line by c's id
            // and new terminal.
            lines.Update(line);
            Assert.Equal(line.Id, lines.GetByEquipmentBAndTerminalB(c.Id, "STC,C,LT2").Single().Id);
            lines.Delete(line);
            // Once the line is deleted, a is on no line.
            Assert.False(lines.EquipmentExists(a.Id));
        }

        [Fact]
        public void MailAndPollingSettingsAreSavedAndReadBack()
        {
            // The e-mail screen leaves Receiver unset.
            var mail = new MailConfig { Sender = "from@example.com", AuthUser = "u", AuthPass = "p", SmtpServer = "smtp", SmtpPort = 25 };
            root.MailConfigRepository.Create(mail);
            mail.SmtpPort = 587;
            root.MailConfigRepository.Update(mail);
            EquipmentPoolManagerConfig config = root.EquipmentPoolManagerConfigRepository.GetConfig();
            config.SqlLimit = 7;
            // The settings read from GetConfig are stored again through Create, with SqlLimit
            // changed to 7.
            root.EquipmentPoolManagerConfigRepository.Create(config);
            config.WebServiceLimit = 9;
            root.EquipmentPoolManagerConfigRepository.Update(config);
            // Settings without a record folder are not stored, and the stored ones stay.
            Assert.ThrowsAny<InvalidOperationException>(() => root.EquipmentPoolManagerConfigRepository.Create(new EquipmentPoolManagerConfig { SqlLimit = 1 }));

            MailConfig storedMail = root.MailConfigRepository.Get();
            // The mail row keeps the Id it was created with, and the port from the update, 587.
            Assert.Equal(new object[] { mail.Id, "from@example.com", "", 587 }, new object[] { storedMail.Id, storedMail.Sender, storedMail.Receiver, storedMail.SmtpPort });
            EquipmentPoolManagerConfig stored = root.EquipmentPoolManagerConfigRepository.GetConfig();
            // Id, SqlLimit and WebServiceLimit come from this test's writes. The last two values
            // the test never sets; they are expected as the stored settings give them.
            Assert.Equal(new[] { config.Id, 7, 9, 7, 30 }, new[] { stored.Id, stored.SqlLimit, stored.WebServiceLimit, stored.AutoPollingComtradeTime, stored.ManualComtradeTime });
            Assert.False(stored.StartAutoPollingOnInitEnabled);
        }

        [Fact]
        public void AlarmsGoOnAreMailedGoOffAndAreClearedAfter90Days()
        {
            var alarms = root.AlarmRepository;
            Device device = StoreDevice(root, "STA", "A");
            Alarm alarm = new Alarm { Type = 13, State = true, EquipmentId = device.Id }, old = new Alarm { Type = 14, State = true, EquipmentId = device.Id };
            // No device has id -1, so this alarm has nothing to belong to.
            var orphan = new Alarm { Type = 1, State = true, EquipmentId = -1 };
            alarms.Create(alarm);
            alarms.Create(old);
            alarms.Create(orphan);

            // The orphan keeps Id 0, meaning Create did not store it.
            Assert.Equal(0, orphan.Id);
            // HasAlarmOn returns the open alarm that matches the given one.
            Assert.Equal(alarm.Id, alarms.HasAlarmOn(alarm).Id);
            // Both alarms are open, and they are expected in this order, old first.
            Assert.Equal(new[] { old.Id, alarm.Id }, alarms.GetOn().Where(a => a.EquipmentId == device.Id).Select(a => a.Id));
            // The alarm's Equipment is the very instance the test stored, the one the repository
            // keeps.
            Assert.Same(device, alarms.GetOn().First(a => a.Id == alarm.Id).Equipment);
            alarms.MarkAsSent(new List<Alarm> { old });
            // Once old is marked as sent, only alarm is left to mail.
            Assert.Equal(new[] { alarm.Id }, alarms.GetListToSendEmail().Where(a => a.EquipmentId == device.Id).Select(a => a.Id));
            alarm.State = old.State = false;
            alarms.Disable(alarm);
            alarms.Disable(old);
            // No repository call here sets endDate, so the test ages the row with its own SQL on
            // the fixture's connection string.
            using (var connection = new NpgsqlConnection(database.ConnectionString))
            using (var command = new NpgsqlCommand($"UPDATE \"Alarm\" SET \"endDate\" = NOW() - interval '91 day' WHERE id = {old.Id}", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            // Disabled alarms are no longer found as on.
            Assert.Null(alarms.HasAlarmOn(alarm));
            // Only old ended more than 90 days ago (91), so only old is cleared.
            alarms.ClearOldAlarms(device);
            Alarm closed = alarms.GetHistory().Single(a => a.EquipmentId == device.Id);
            Assert.Equal(alarm.Id, closed.Id);
            // A five-minute margin on each side allows for clock differences between the database
            // server and the test.
            Assert.InRange(closed.EndDate.Value, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        }

        [Fact]
        public void RecordsAreStoredListedByTypeAndCountedPerDay()
        {
            var records = root.ComtradeRepository;
            Device device = StoreDevice(root, "STA", "A");
            // Midnight three days ago. Every record but the recent one is timed from here, so all
            // lie inside the test's own day range.
            DateTime day = DateTime.Today.AddDays(-3);
            Record fault = StoreRecord(root, device, "fault", AvailableTypes.Fault, day.AddHours(10));
            Record waveForm = StoreRecord(root, device, "waveform", AvailableTypes.WaveForm, day.AddHours(11));
            Record travellingWave = StoreRecord(root, device, "tw", AvailableTypes.TravelingWave2, day.AddHours(12));
            Record flicker = StoreRecord(root, device, "plt", AvailableTypes.Plt, day.AddHours(13));
            Record phasors = StoreRecord(root, device, "phasors", AvailableTypes.Syncrophasors, day.AddDays(1));
            StoreRecord(root, device, "continuous", AvailableTypes.DisturbanceContinuous, day.AddHours(14));
            // Thirty minutes old, this is the newest record, so it heads each list sorted newest
            // first.
            Record recent = StoreRecord(root, device, "recent fault", AvailableTypes.Fault, DateTime.Now.AddMinutes(-30));
            records.UpdateComtradeFaultAlarm(recent, device.Id);

            Assert.True(records.Exists(fault, device.Id));
            // Exists matches a stored record of this device, and this name was never stored.
            Assert.False(records.Exists(new Record { Name = "elsewhere" }, device.Id));
            var download = new List<Record> { new Record { Name = "tw" }, new Record { Name = "not stored" } };
            // LocalData is set on each listed record: true for "tw", which is stored, and false
            // for the name that is not.
            records.LoadRecordsDownloadStatus(download, device.Id);
            Assert.Equal(new[] { true, false }, download.Select(r => r.LocalData));
            // The type fragment is wrapped in parentheses so that the AND on the device applies to
            // the whole fragment, whatever ORs it holds.
            string where = $"WHERE ({new Record().GetQueryWhereType(1, true)}) AND \"equipmentId\" = {device.Id}";
            Assert.Equal(new[] { recent.Id, fault.Id }, records.GetRecordsWithLimit(where, 10).Select(r => r.Id));
            // With a limit of 2, only the two newest are returned: the recent fault and then the
            // waveform.
            Assert.Equal(new[] { recent.Id, waveForm.Id }, records.ListWaveFormRecords(2, device.Id).Select(r => r.Id));
            // The terminal filter matches LT1, the default terminal StoreRecord gives.
            Assert.Equal(travellingWave.Id, records.ListTravelingWaveRecords(10, device.Id, "LT1").Single().Id);
            Assert.Equal(flicker.Id, records.ListSteadyStateRecords(10, device.Id).Single().Id);
            Assert.Equal(phasors.Id, records.ListDisturbanceRecords(10, device.Id).Single().Id);
            Assert.Equal(recent.Id, records.GetHasFaultRecords().Single(r => r.EquipmentId == device.Id).Id);
            // Newest stored first, continuous records left out.
            Assert.Equal(new[] { recent.Id, phasors.Id }, records.GetRecordsHistory(2).Select(r => r.Id));
            // From 10:00 on the first day to the end of the last day: the phasors of the next day are out.
            var report = root.RecordReportCollection.ObtainRecordsTypeInTimeRange(day.AddHours(10), day, device.Id);
            // The expected array is a double[] because of the 1.0 literal, matching the type of
            // Value: five entries, each with a count of one.
            Assert.Equal(new[] { 1.0, 1, 1, 1, 1 }, report.Select(r => r.Value));
        }

        [Fact]
        public void FaultLocationsAreStoredAndFoundByRecordAndType()
        {
            var faultLocations = root.FaultLocationRepository;
            // Two devices on one line, with one travelling-wave record each, give the source and
            // target for the fault locations.
            Device a = StoreDevice(root, "STA", "A"), b = StoreDevice(root, "STB", "B");
            Record source = StoreRecord(root, a, "source", AvailableTypes.TravelingWave2, DateTime.Now);
            Record target = StoreRecord(root, b, "target", AvailableTypes.TravelingWave2, DateTime.Now);
            Powerline line = StoreLine(root, a, b);
            var at = new NanoDateTime(new DateTime(2020, 1, 1, 12, 0, 0), 100000123);
            // The two distances add up to 100, the Length StoreLine gives the line. The target
            // timestamp is the source timestamp plus 136000 via AddNanoseconds.
            var fault = new FaultLocation(30.5, 69.5, at, at.AddNanoseconds(136000), line.Id, source.Id, target.Id, 2, 1);
            faultLocations.Create(fault);
            // A second location on the same records, with fault type 3, so lookups by record
            // return two and lookups by type return one.
            faultLocations.Create(new FaultLocation(40, 60, at, at, line.Id, source.Id, target.Id, 2, 3));

            // Both locations have this source, so Single needs the fault type filter to pick one.
            FaultLocation stored = faultLocations.ListBySourceComtradeRecordId(source.Id).Single(f => f.FaultType == 1);
            Assert.Equal(new[] { fault.Id, 30.5, 69.5 }, new[] { stored.Id, stored.DistanceFromSource, stored.DistanceFromTarget });
            // Both timestamps must read back equal to those written.
            Assert.True(stored.TimestampFromSource == fault.TimestampFromSource && stored.TimestampFromTarget == fault.TimestampFromTarget);
            // Both locations share the target record, so the target lookup finds both.
            Assert.Equal(2, faultLocations.ListByTargetComtradeRecordId(target.Id).Count);
            Assert.Equal(2, faultLocations.GetList(source.Id, target.Id).Count);
            // Only the first location has type 1, so filtering the target's locations by type
            // returns only it.
            Assert.Equal(fault.Id, faultLocations.GetByFaultType(target.Id, 1).Single().Id);
            // GetList with no arguments is expected to include this test's location among all
            // those stored.
            Assert.Contains(faultLocations.GetList(), f => f.Id == fault.Id);
        }
    }
}
