using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.Useful.Enum;
using WelreNix.Util;
using Xunit;
using static LanreTor.Tests.InfrastructureTests;
using Device = LanreTor.Domain.Model.Equipment.Equipment;
using Record = LanreTor.Domain.Model.Comtrade.Comtrade;

namespace LanreTor.Tests
{
    // Fault recorders stood in for on their own loopback addresses: RPV311s on A and B (web RPC and
    // SSH), a DR60 on C (SSH only), each served from its folder under /run (sshd's chroot rule), and
    // the key download.key beside the program for pscp's user "download".
    public sealed class StandIns : IDisposable
    {
        internal const string A = "127.0.0.2", B = "127.0.0.3", C = "127.0.0.4", User = "lanretor", Password = "rpv-pw";
        /// <summary>
        /// A new GUID per fixture, so two runs never share a folder.
        /// </summary>
        internal readonly string Root = "/run/lanretor-tests/" + Guid.NewGuid().ToString("N");
        internal readonly Dictionary<string, RpvStandIn> Web = new Dictionary<string, RpvStandIn>();
        /// <summary>
        /// Beside the program, in the application's base directory.
        /// </summary>
        private readonly string key = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "download.key");

        public StandIns()
        {
            // If any step fails, Dispose stops whatever had started, and the exception is then
            // thrown again.
            try
            {
                Directory.CreateDirectory(Root);
                Run("ssh-keygen", $"-q -t ed25519 -N \"\" -f {Root}/key");
                // The private key is converted to PuTTY's format at the path pscp reads.
                Run("puttygen", $"{Root}/key -o {key} -O private");
                foreach (string address in new[] { A, B, C })
                    SshStandIn.Start(Directory.CreateDirectory(Folder(address)).FullName, address, User, Password, "download", Root + "/key.pub");
                foreach (string address in new[] { A, B })
                    (Web[address] = new RpvStandIn(address, Folder(address), User, Password)).Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        internal string Folder(string address) => Path.Combine(Root, address);

        /// <summary>
        /// Any missing folders on the way are created first. The full path is returned.
        /// </summary>
        internal string Write(string address, string file, string text)
        {
            string path = Path.Combine(Folder(address), file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        // What a test left in the devices' data, RPC answers and configuration.
        internal void Clear()
        {
            foreach (string folder in new[] { A, B, C }.SelectMany(a => new[] { "data", "rpc", "cfg" }.Select(f => Path.Combine(Folder(a), f))))
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        private static void Run(string program, string arguments)
        {
            // UseShellExecute is false, so the program is started directly rather than through the
            // shell.
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                // A non-zero exit code fails the assert, which the constructor's catch turns into
                // cleanup.
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose()
        {
            foreach (RpvStandIn web in Web.Values) web.Stop();
            foreach (string address in new[] { A, B, C }) SshStandIn.Stop(address);
            // Removes the folders of all three devices, the key pair and everything the tests
            // wrote.
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            // File.Delete does not throw when the file is missing, so this also works after a
            // failed start.
            File.Delete(key);
        }
    }

    // The jobs that talk to the devices, through the PoolManager and equipment service that
    // CompositionRoot joins, on the test database.
    [Collection("Database")]
    public class PollingTests : IClassFixture<StandIns>, IDisposable
    {
        /// <summary>
        /// These are compared against Alarm.Type in the alarm tests.
        /// </summary>
        private const int CommunicationError = 13, HighTemperature = 3, NoRecordsInPeriod = 14;
        private const string A = StandIns.A, B = StandIns.B, C = StandIns.C;
        private readonly StandIns devices;
        /// <summary>
        /// Built directly on the connection string, so the settings can be saved before the root is
        /// built and restored after it is stopped.
        /// </summary>
        private readonly Infrastructure.DAO.EquipmentPoolManagerConfig settings;
        /// <summary>
        /// The settings found before this test, written back in Dispose.
        /// </summary>
        private readonly EquipmentPoolManagerConfig original;
        private readonly CompositionRoot root;
        /// <summary>
        /// A new random folder under the temp path for each test, used as ComtradeDirectory.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Every device this test stored. Dispose deletes them, and Poll waits until none of them
        /// is downloading.
        /// </summary>
        private readonly List<Device> stored = new List<Device>();

        // Polls faults and travelling waves of the last 30 days into folder, locating faults, as
        // saved by the polling settings screen before the program starts.
        public PollingTests(TestDatabase database, StandIns devices)
        {
            (this.devices = devices).Clear();
            settings = new Infrastructure.DAO.EquipmentPoolManagerConfig(database.ConnectionString);
            original = settings.GetConfig();
            settings.Create(new EquipmentPoolManagerConfig { AutoPollingComtradeTime = 30, ManualComtradeTime = 30, AutoPollingFaultEnabled = true,
                AutoPollingTravelingWaveEnabled = true, ComtradeDirectory = folder, AutoPollingInterval = 10, AutoRefrehInterval = 10, SqlLimit = 100,
                WebServiceLimit = 100, AutomaticallyCalculateDistanceComtrade = true });
            // The root is built only after these settings are saved.
            root = database.Root();
        }

        public void Dispose()
        {
            // The root is stopped first, before its devices are deleted and the settings replaced
            // underneath it.
            root.Stop();
            stored.ForEach(root.EquipmentRepository.Delete);
            settings.Create(original);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private Device Store(string address, string model, string location, string name)
        {
            var device = new Device { HostOrIp = address, DeviceModel = model, WebUser = StandIns.User, WebPassword = StandIns.Password, Location = location,
                Name = name, Owner = "Grid", AutoPollingEnabled = true, InstallationId = StoreInstallation(root, location).Id };
            device.SetConfiguration();
            root.EquipmentRepository.Create(device);
            stored.Add(device);
            return device;
        }

        // An RPV311 whose configuration names it location and name, stored as such unless told.
        private Device Rpv(string address, string firmware, string location, string name, string storedAs = null)
        {
            // For example, firmware "15" gives "RPV311-15A01". The test's own comment ties 15 to
            // SFTP and 14 to pscp.
            devices.Write(address, "rpc/version.xml", $"<version>RPV311-{firmware}A01</version>");
            devices.Write(address, "rpc/checkout.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><root><data><revision>$Revision: 1.5 $</revision>" +
                $"<identifier>{name}</identifier><owner>Grid</owner><location>{location}</location></data></root>");
            // When storedAs is given, it replaces both the location and the name in the stored
            // row, so the stored row differs from what the device's configuration says.
            return Store(address, "RPV", storedAs ?? location, storedAs ?? name);
        }

        // The DR60 on C, its IEC 61850 configuration naming it location and name.
        private Device Dr60(string location, string name, string storedAs = null)
        {
            // The location and name sit under the LPHD node's PhyNam in the BSE logical device.
            devices.Write(C, "cfg/cfg.cid", $"<SCL xmlns=\"{Constants.NAMESPACENAME}\"><IED><AccessPoint><Server><LDevice inst=\"BSE\"><LN lnClass=\"LPHD\">" +
                $"<DOI name=\"PhyNam\"><DAI name=\"name\"><Val>{name}</Val></DAI><DAI name=\"location\"><Val>{location}</Val></DAI></DOI></LN></LDevice></Server></AccessPoint></IED></SCL>");
            return Store(C, "DR60", storedAs ?? location, storedAs ?? name);
        }

        // A COMTRADE name of a record of the device triggered at the given UTC time.
        private static string Name(Device device, DateTime trigger, string suffix = "fault") =>
            $"{trigger:yyMMdd,HHmmssffffff},+0,{device.Location},{device.Name},{suffix}";

        private void Zic(string address, string name) =>
            RecordFiles.Write(Path.Combine(devices.Folder(address), "data", "fault"), name + ".zic", name, "cfg", new byte[] { 1 });

        /// <summary>
        /// Wave-form and travelling-wave records of the device, up to 100 of each, sorted by Id.
        /// </summary>
        private List<Record> Records(Device device) => root.ComtradeRepository.ListWaveFormRecords(100, device.Id)
            .Concat(root.ComtradeRepository.ListTravelingWaveRecords(100, device.Id)).OrderBy(r => r.Id).ToList();

        // One polling pass, until done; then polling stops and the workers end.
        private void Poll(Func<bool> done)
        {
            // The polling loop is started through the pool manager.
            root.PoolManager.StartLoop();
            // Waits up to 90 seconds for the test's condition to hold; the test fails if it does
            // not.
            Assert.True(SpinWait.SpinUntil(done, 90000));
            // Polling is stopped for every device in the pool manager's list.
            root.PoolManager.StopLoop(root.PoolManager.EquipmentList);
            // Waits up to 30 seconds until no stored device is still downloading, so the
            // assertions and Dispose do not run alongside a transfer.
            Assert.True(SpinWait.SpinUntil(() => stored.All(d => !d.Download.Downloading), 30000));
        }

        [Fact]
        public void PollingDownloadsTheNewRecordsOfEachDeviceOldestFirstAndSkipsThoseHeld()
        {
            // A by SFTP (firmware 15), B by pscp (14), the DR60 its .dat and .cfg by SFTP.
            Device a = Rpv(A, "15", "STA", "A"), b = Rpv(B, "14", "STB", "B"), c = Dr60("STC", "C");
            // The line joins a and b; only the travelling-wave test asserts on it.
            StoreLine(root, a, b);
            DateTime now = DateTime.UtcNow;
            // Name formats the trigger as "yyMMdd,HHmmssffffff". For example, 2024-03-05
            // 10:20:30.123456 at STA, A gives "240305,102030123456,+0,STA,A,fault".
            string held = Name(a, now.AddHours(-3)), older = Name(a, now.AddHours(-2)), newer = Name(a, now.AddHours(-1)), fromB = Name(b, now), fromC = Name(c, now);
            new[] { held, older, newer }.ToList().ForEach(name => Zic(A, name));
            Zic(B, fromB);
            // The DR60 gets its record as a separate .cfg and .dat pair, not a .zic.
            devices.Write(C, $"data/fault/{fromC}.cfg", "cfg");
            devices.Write(C, $"data/fault/{fromC}.dat", "dat");
            // Held is stored before polling starts, so the poll should leave it alone.
            StoreRecord(root, a, held, AvailableTypes.Fault, DateTime.Now.AddHours(-3));

            // The wait ends once a has all three records and b and c have one each.
            Poll(() => Records(a).Count == 3 && Records(b).Count == 1 && Records(c).Count == 1);

            // Held comes first because it was stored before polling; older and newer follow it.
            Assert.Equal(new[] { held, older, newer }, Records(a).Select(r => r.Name));
            Assert.Equal(new[] { fromB, fromC }, new[] { b, c }.Select(d => Records(d).Single().Name));
            string Local(Device device, Record record) => Domain.Service.Comtrade.GetLocalComtradeRecordPath(device, record, folder);
            // The held record was never downloaded, so no local file exists for it.
            Assert.False(File.Exists(Local(a, Records(a)[0])));
            Assert.All(Records(a).Skip(1).Concat(Records(b)), r => Assert.True(File.Exists(Local(r.EquipmentId == a.Id ? a : b, r))));
            Assert.Equal("dat", File.ReadAllText(Path.Combine(Local(c, Records(c)[0]), fromC + ".dat")));
        }

        [Fact]
        public void TravellingWavesOfBothEndsOfALineGiveAFaultLocationSavedAndPublishedOverModbus()
        {
            Device a = Rpv(A, "15", "STA", "A"), b = Rpv(B, "14", "STB", "B");
            Powerline line = StoreLine(root, a, b);
            foreach (var (address, device, start, delay, terminal) in new[] { (A, a, 0.1, FaultLocatorTests.SourceDelayUs, "LT1"), (B, b, 0.1005, FaultLocatorTests.TargetDelayUs, "LT2") })
            {
                // The starts are seconds after midnight of yesterday UTC. 0.1 s is 1,000,000 ticks
                // and 0.1005 s is 1,005,000, so B's record starts half a millisecond after A's.
                string name = Name(device, DateTime.UtcNow.Date.AddDays(-1).AddTicks((long)(start * 1e7)), "tw");
                // Written into each device's data/tw folder, with its delay from
                // FaultLocatorTests.
                RecordFiles.Write(Path.Combine(devices.Folder(address), "data", "tw"), name, FaultLocatorTests.TravellingWave(start, delay, 0.6));
                // As the device lists them: of type "tw", by line terminal.
                devices.Write(address, $"data/tw/{name}.reg", $"<type_comname>tw</type_comname><terminal>{terminal}</terminal>");
            }
            // Fault locations whose source is one of a's records.
            List<FaultLocation> Faults() => Records(a).SelectMany(r => root.FaultLocationRepository.ListBySourceComtradeRecordId(r.Id)).ToList();

            // Polling runs until at least one fault location has been stored.
            Poll(() => Faults().Any());

            FaultLocation fault = Faults().First();
            // Compared to three decimal places.
            Assert.Equal(FaultLocatorTests.Expected, fault.DistanceFromSource, 3);
            Assert.Equal(new[] { Records(b).Single().Id, line.Id }, new[] { fault.TargetComtradeRecordId, fault.PowerTransmissionLineId });
            // The distance in thousandths is split into two 16-bit registers. For example, 30.5
            // becomes 30500, which is converted into two int16 values.
            short[] distance = root.ServerModbusService.ConvertInt32ToTwoInt16(Convert.ToInt32(fault.DistanceFromSource * 1000));
            using (var client = new TcpClient("127.0.0.1", 502) { ReceiveTimeout = 5000 })
                Assert.Equal(new[] { (short)line.Id, distance[0], distance[1] }, DomainTests.ReadInputRegisters(client.GetStream(), 2, 3));
        }

        /// <summary>
        /// hot sets the &lt;3&gt; warning to 1, and otherwise 0. Every other field of the status
        /// stays fixed.
        /// </summary>
        private void Status(string address, bool hot) => devices.Write(address, "rpc/status.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><root><data>" +
            $"<date>2024-03-05 10:20:30</date><last_power_up>2024-03-01 08:00:00</last_power_up><timequality>locked</timequality><warnings><0>0</0><3>{(hot ? 1 : 0)}</3></warnings>" +
            "<hardware><temperature>41</temperature><battery>OK</battery></hardware><memory><disturbance>1%</disturbance><fault>2%</fault><log>1%</log>" +
            "<soe>1%</soe><steadystate>1%</steadystate></memory><firmware_version>RPV311-15A01</firmware_version></data></root>");

        [Fact]
        public async Task StatusRefreshRaisesAndClearsTheAlarmsAndMailsThemToTheContactOfTheInstallation()
        {
            // Port 0 lets the operating system pick a free port. That port is then stored as
            // SmtpPort.
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            try
            {
                // The test clears the stored mail settings before adding its own, and clears them
                // again at the end.
                root.MailConfigRepository.Delete(null);
                root.MailConfigRepository.Create(new MailConfig { Sender = "lanretor@example.com", AuthUser = "", AuthPass = "", Enabled = true, SmtpServer = "127.0.0.1",
                    SmtpPort = ((IPEndPoint)smtp.LocalEndpoint).Port });
                Device a = Rpv(A, "15", "STA", "A");
                var contact = new Contact(root.ContactInstallationRepository) { Name = "Ops", Email = "ops@example.com" };
                root.ContactRepository.Create(contact);
                root.ContactInstallationRepository.Create(new ContactInstallation(root.InstallationRepository, root.ContactRepository)
                    { ContactId = contact.Id, InstallationId = a.InstallationId, MailEquipmentAlarm = true });
                Status(A, true);
                // Serving starts before the status load that sends the mail.
                Task<string> mail = UsefulTests.ServeSmtp(smtp);

                root.PoolManager.LoadEquipmentStatus(a);

                // Ten seconds for the mail to arrive; a timeout makes WhenAny return the delay
                // task, which fails Assert.Same.
                Assert.Same(mail, await Task.WhenAny(mail, Task.Delay(10000)));
                Assert.Contains("RCPT TO:<ops@example.com>", await mail);
                Assert.Contains(Constants.DescriptionAlarms["High temperature"], await mail);
                // Sorted by type, the open alarms are the high-temperature alarm and the one for
                // no records in the period.
                Assert.Equal(new[] { HighTemperature, NoRecordsInPeriod }, root.AlarmRepository.GetOn().Where(x => x.EquipmentId == a.Id).Select(x => x.Type).OrderBy(t => t));
                // No saved copy of the configuration yet: it is saved as the one to compare with.
                Assert.True(a.ConfigurationHasChanged);

                // The next status drops the temperature warning.
                Status(A, false);
                root.PoolManager.LoadEquipmentStatus(a);

                Assert.Equal(new[] { NoRecordsInPeriod }, root.AlarmRepository.GetOn().Where(x => x.EquipmentId == a.Id).Select(x => x.Type));
                // The high-temperature alarm is now off and appears in the history.
                Assert.Contains(root.AlarmRepository.GetHistory(), x => x.EquipmentId == a.Id && x.Type == HighTemperature && !x.State);
                // This status load found the saved copy from the first load to compare with.
                Assert.False(a.ConfigurationHasChanged);
            }
            finally
            {
                smtp.Stop();
                root.MailConfigRepository.Delete(null);
            }
        }

        [Fact]
        public void ADeviceThatStopsAnsweringGetsTheCommunicationFailureAlarm()
        {
            Device a = Rpv(A, "15", "STA", "A");
            Status(A, false);
            root.PoolManager.LoadEquipmentStatus(a);
            Assert.True(a.Communication);

            // Another, whose alarm list lacks the communication alarm (as CheckAlarms may be given it).
            Device other = Store(A, "RPV", "STA", "A2");
            other.AlarmList = new List<Alarm> { new Alarm { Type = HighTemperature, State = true } };

            devices.Web[A].Stop();
            try
            {
                root.PoolManager.LoadEquipmentStatus(a);
                root.PoolManager.LoadEquipmentStatus(other);
            }
            finally
            {
                (devices.Web[A] = new RpvStandIn(A, devices.Folder(A), StandIns.User, StandIns.Password)).Start();
            }

            Assert.False(a.Communication);
            // The status run is expected to be over once both loads have failed.
            Assert.False(root.PoolManager.StatusRunning);
            // Both devices get the communication alarm, including other, whose alarm list lacked
            // it.
            Assert.All(new[] { a, other }, d => Assert.Contains(root.AlarmRepository.GetOn(), x => x.EquipmentId == d.Id && x.Type == CommunicationError));
        }

        // Established connections of this machine to the SSH port of the address.
        private static int SshSessions(string address)
        {
            string remote = BitConverter.ToUInt32(IPAddress.Parse(address).GetAddressBytes(), 0).ToString("X8") + ":0016";
            // Skip(1) drops the header line. Only the IPv4 table is read.
            return File.ReadLines("/proc/net/tcp").Skip(1).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Count(f => f[2] == remote && f[3] == "01");
        }

        [Fact]
        public void SoeListsOfAnRpvAndADr60LeaveNoSshSessionOpen()
        {
            Device rpv = Rpv(A, "15", "STA", "A"), dr60 = Dr60("STC", "C");
            devices.Write(A, "data/soe/record.ced.1", "soe");
            // The count is taken before the calls, so connections already open are allowed for.
            int before = SshSessions(A) + SshSessions(C);

            // Exactly one line of the list ends with the path of the written file.
            Assert.Single(Domain.Service.ReadRPV311.GetSOEList(rpv), line => line.EndsWith("/data/soe/record.ced.1"));
            // The DR60 has no SOE folder.
            Assert.Null(Domain.Service.ReadDR60.GetSOEList(dr60));

            // Afterwards there must be no more established sessions than before.
            Assert.InRange(SshSessions(A) + SshSessions(C), 0, before);
        }

        [Fact]
        public void EquipmentInfoOfAnRpvAndADr60RenamesAndRelocatesTheDevice()
        {
            // Both devices are stored as "unnamed" while their configurations name them STA,A and
            // STC,C.
            Device rpv = Rpv(A, "15", "STA", "A", "unnamed"), dr60 = Dr60("STC", "C", "unnamed");

            foreach (Device device in new[] { rpv, dr60 })
                Assert.True(root.EquipmentService.UpdateEquipmentInfo(device, root.EquipmentService.GetEquipmentInfo(device)));

            var repository = (Infrastructure.DAO.Equipment)root.EquipmentRepository;
            // Read back through the database, not the cached instances.
            Assert.Equal(new[] { "STA,A", "STC,C" }, new[] { rpv, dr60 }.Select(d => repository.GetFromDatabase(d.Id)).Select(d => d.Location + "," + d.Name));
            // Logging out sends the request: refused with a wrong password.
            Assert.True(rpv.LogOut(StandIns.User, StandIns.Password));
            Assert.Throws<WebException>(() => rpv.LogOut(StandIns.User, "wrong"));
        }

        [Fact]
        public async Task PscpDownloadReportsItsProgressAndCanBeKilled()
        {
            Device b = Rpv(B, "14", "STB", "B");
            string name = Name(b, DateTime.UtcNow);
            // SetLength gives the file 4L << 30 = 4,294,967,296 bytes, so the transfer is still
            // running when it is killed.
            using (var big = File.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(devices.Folder(B), "data", "fault")).FullName, name + ".zic")))
                big.SetLength(4L << 30);
            // The listing is grouped by record type; this takes the single fault record.
            Record record = root.EquipmentService.ListAvailableComtradeRecords(b, 86400)[AvailableTypes.Fault.GetStringValue()].Single();

            // Runs on another task, so the test can watch the progress and kill the download.
            Task<bool?> download = Task.Run(() => root.EquipmentService.DownloadAndEvaluateComtradeRecord(record, b, new List<Contact>(),
                new List<ContactInstallation>(), folder, false, false));
            // Waits up to 60 seconds for the progress to pass zero, so the kill hits a transfer
            // already underway.
            Assert.True(SpinWait.SpinUntil(() => b.GetFilePercent() > 0, 60000));
            b.KillDownload();

            // A killed download returns false.
            Assert.False(await download);
            Assert.EndsWith("B/s", b.GetLastDownRate());
            Assert.EndsWith("B", b.GetFileSize());
            // The killed record is not stored.
            Assert.False(root.ComtradeRepository.Exists(record, b.Id));
        }
    }
}
