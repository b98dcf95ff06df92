/*
 * Tests the domain services that talk to a fault recorder's web RPC, that convert and read record
 * archives, and that publish located faults over Modbus TCP. DeviceWeb serves one fixed XML answer
 * on one path from a loopback HttpListener. A test points a Device at it, calls the service and
 * checks what was parsed into the equipment or the record list. The file tests build
 * COMTRADE-style cfg, dat and hdr files inside .zic archives with RecordFiles and Archiver, then
 * check the converted or parsed contents. The Modbus test starts the server on port 502 and reads
 * its registers back with ReadInputRegisters, a hand-built Modbus TCP client.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.Domain.Service;
using LanreTor.Useful.Enum;
using WelreNix.Util;
using Xunit;
using Device = LanreTor.Domain.Model.Equipment.Equipment;
using Record = LanreTor.Domain.Model.Comtrade.Comtrade;

namespace LanreTor.Tests
{
    /// <summary>
    /// Sharing the "Database" collection makes these tests run one after another with the other
    /// tests in that collection.
    /// </summary>
    [Collection("Database")]
    public class DomainTests
    {
        /// <summary>
        /// The web RPC of a fault recorder on a free loopback port: a POST to the given path gets the
        /// given XML, any other path 404.
        /// </summary>
        private sealed class DeviceWeb : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;

            public DeviceWeb(string path, string answer)
            {
                // Binding port 0 makes the system pick a free port. The port is read and released
                // so that HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // HttpListener prefixes must end with a slash.
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                // The background thread can't keep the test process alive. It answers requests one
                // at a time, each on its own context.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // GetContext blocks until a request comes, and it throws once Dispose
                            // closes the listener. The catch below turns that into the end of the
                            // loop.
                            var context = listener.GetContext();
                            // Only the request path is compared with the given one.
                            var found = context.Request.Url.AbsolutePath == path;
                            var bytes = Encoding.UTF8.GetBytes(found ? answer : "");
                            // Any other path gets an empty 404 body.
                            context.Response.StatusCode = found ? 200 : 404;
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { } // closed
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// The device's Url points at this server, and the Id defaults to 0 for tests that
            /// don't care about it.
            /// </summary>
            public Device Device(int id = 0) =>
                new Device { Id = id, HostOrIp = "127.0.0.1", Url = Url, Timeout = 10000, WebUser = "u", WebPassword = "p" };

            public void Dispose() => listener.Close();
        }

        [Fact]
        public void DeviceStatusFillsTheEquipmentWithItsAlarmsAndCoolers()
        {
            const string status = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><root><data>" +
                "<date>2024-03-05 10:20:30</date><last_power_up>2024-03-01 08:00:00</last_power_up><timequality>locked</timequality>" +
                "<warnings><0>0</0><3>1</3><13>1</13></warnings>" +
                "<hardware><temperature>41</temperature><battery>OK</battery><cooler0>ok</cooler0><cooler2>warm</cooler2></hardware>" +
                "<memory><disturbance>10%</disturbance><fault>20%</fault><log>1%</log><soe>2%</soe><steadystate>3%</steadystate></memory>" +
                "<firmware_version>RPV311-15A01</firmware_version></data></root>";
            using (var web = new DeviceWeb("/user/rpc/status/", status))
            {
                var equipment = web.Device(9);
                // Makes the status request to the device and fills the equipment from the answer.
                ReadXml.LoadEquipmentStatus(equipment);

                Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), equipment.Date);
                Assert.Equal(new DateTime(2024, 3, 1, 8, 0, 0), equipment.LastPowerUp);
                Assert.Equal(new[] { "locked", "41", "OK", "20%", "3%", "RPV311-15A01" },
                    new[] { equipment.TimeQuality, equipment.Temperature, equipment.Battery, equipment.Fault, equipment.SteadyState, equipment.FirmwareVersion });
                // The answer has no traveling-wave memory element, so that field stays null.
                Assert.Null(equipment.TravelingWave);
                // FlagStatus is set once the status was read.
                Assert.True(equipment.FlagStatus);
                // First the communication alarm (off while the device answers), then one alarm per
                // warning: code from the element's number, on when its text is 1; the device's
                // warning 13 is the lost TW link (16).
                Assert.Equal(new[] { "13 False", "0 False", "3 True", "16 True" }, equipment.AlarmList.Select(a => a.Type + " " + a.State));
                // ArrayNames holds the descriptions indexed by alarm code, so index 16 of the
                // TW-link alarm names that alarm.
                Assert.Equal(Constants.DescriptionAlarms["Lost TW link"], equipment.AlarmList[3].ArrayNames[16]);
                Assert.Equal(Constants.DescriptionAlarms["High temperature"], equipment.AlarmList[2].ArrayNames[3]);
                // An unknown cooler state is dropped.
                Assert.Equal(new[] { "0 ok", "2 " }, equipment.CoolerList.Select(c => c.Id + " " + c.Status));
            }
        }

        [Fact]
        public void DeviceConfigurationNamesTheEquipmentAndIsComparedWithItsSavedCopy()
        {
            const string checkout = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><root><data><revision>$Revision: 1.5 $</revision>" +
                "<identifier>Bay 7</identifier><owner>Grid Co</owner><location>North</location></data></root>";
            // A unique folder under temp receives the saved configuration and is deleted in the
            // finally.
            var records = Path.Combine(Path.GetTempPath(), "domain-tests-" + Guid.NewGuid());
            using (var web = new DeviceWeb("/user/rpc/checkout/", checkout))
            {
                var equipment = web.Device();
                // All seven constructor dependencies are null, and the methods called here run
                // without them.
                var service = new Domain.Service.Equipment(null, null, null, null, null, null, null);

                // The configuration returned is the inner XML of the data element, which is why it
                // starts with the revision element.
                var configuration = service.GetEquipmentInfo(equipment);
                Assert.StartsWith("<revision>", configuration);
                // From "$Revision: 1.5 $" the version read is "5", with spaces around it trimmed.
                Assert.Equal("5", equipment.RemoteConfigurationVersion.Trim());
                // The first update changes name, location and owner and returns true. The same XML
                // a second time changes nothing and returns false.
                Assert.True(service.UpdateEquipmentInfo(equipment, configuration));
                Assert.Equal(new[] { "Bay 7", "North", "Grid Co" }, new[] { equipment.Name, equipment.Location, equipment.Owner });
                Assert.False(service.UpdateEquipmentInfo(equipment, configuration));

                try
                {
                    // The configuration is saved under the records folder, where
                    // CompareRemoteConfiguration then reads it back.
                    Assert.True(service.SaveConfiguration(equipment, new EquipmentPoolManagerConfig { ComtradeDirectory = records }));
                    service.CompareRemoteConfiguration(equipment, records);
                    // The saved copy matches the remote one, so nothing has changed and the local
                    // version equals the remote one.
                    Assert.False(equipment.ConfigurationHasChanged);
                    Assert.Equal(equipment.RemoteConfigurationVersion, equipment.LocalConfigurationVersion);

                    // Changing one value in the XML is enough to mark the configuration as
                    // changed.
                    equipment.XMLConfiguration = configuration.Replace("Grid Co", "Other Co");
                    service.CompareRemoteConfiguration(equipment, records);
                    Assert.True(equipment.ConfigurationHasChanged);
                }
                finally
                {
                    Directory.Delete(records, true);
                }
            }
        }

        [Fact]
        public void RecordListTakesItsTypesFromTheStringValuesOfAvailableTypes()
        {
            const string list = "<root>" +
                "<reg><name>240305,102030123456,-3t,N,RPV,Trigger</name><type_comname>tw</type_comname>" +
                "<trigger>2024-03-05 10:20:30.123456</trigger><terminal>T1</terminal></reg>" +
                "<reg><name>240305,102031000000,-3t,N,RPV,Continuous</name><type_comname>continuous</type_comname>" +
                "<trigger>2024-03-05 10:20:31.000000</trigger></reg></root>";
            using (var web = new DeviceWeb("/user/rpc/registerfilter/", list))
            {
                var equipment = web.Device(4);

                // The trigger is read to the microsecond: 0.123456 s is 1,234,560 ticks of 100 ns.
                var faults = ReadXml.GetRecordsList(equipment, "fault", 3600, 10);
                // type_comname "tw" maps to TravelingWave2, and in a fault list "continuous" maps
                // to Fault.
                Assert.Equal(new[] { AvailableTypes.TravelingWave2, AvailableTypes.Fault }, faults.Select(r => r.Type).ToArray());
                Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30).AddTicks(1234560), faults[0].Trigger);
                // TriggerUtc keeps the trigger text as the device sent it, and EquipmentId comes
                // from the device (4).
                Assert.Equal(new[] { "2024-03-05 10:20:30.123456", "T1", "4" }, new[] { faults[0].TriggerUtc, faults[0].Terminal, faults[0].EquipmentId.ToString() });
                // TravelingWave2 records go to the local "tw" directory.
                Assert.Equal("tw", equipment.GetLocalTypeDirectory(faults[0].Type));
                // Only fault and wave form lists read a continuous record as a fault.
                Assert.Equal(AvailableTypes.DisturbanceContinuous, ReadXml.GetRecordsList(equipment, "disturbance", 3600, 10)[1].Type);
            }

            // TravelingWave1's string value differs from the "tw" that maps to TravelingWave2.
            Assert.Equal("traveling_wave", AvailableTypes.TravelingWave1.GetStringValue());
            // Every type's string value has a description for the record lists.
            Assert.All(Enum.GetValues(typeof(AvailableTypes)).Cast<AvailableTypes>(),
                type => Assert.False(string.IsNullOrEmpty(new Record { Type = type }.DescriptionType)));
        }

        [Fact]
        public void RecordDataConvertedToBinaryAndBackKeepsItsAnalogAndDigitalValues()
        {
            // Each dat row holds sample number, time stamp, the two analog values and the three
            // digitals.
            const string dat = "1,0,100,-200,1,0,1\n2,1000,101,-201,0,1,1\n";
            // The cfg declares 5 channels (2 analog, 3 digital), 60 Hz, one rate of 1000 Hz ending
            // at sample 2, and ASCII data.
            string cfg = string.Join("\n", "STA,DEV,1999", "5,2A,3D", "1,IA,A,LT,A,1,0,0,-32767,32767,1,1,S", "2,IB,B,LT,A,1,0,0,-32767,32767,1,1,S",
                "1,D1,,,0", "2,D2,,,0", "3,D3,,,0", "60", "1", "1000,2", "01/01/2020,12:00:00.000000", "01/01/2020,12:00:00.000000", "ASCII", "1");
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), name = Guid.NewGuid().ToString("N");
            // Write packs the cfg and dat under the given name into the .zic and returns the
            // archive's path.
            string zic = RecordFiles.Write(folder, name + ".zic", name, cfg, Encoding.ASCII.GetBytes(dat));
            // Each call extracts the archive again into a temporary directory, reads the dat and
            // deletes that directory.
            byte[] Dat()
            {
                DirectoryInfo files = Archiver.Extractor.ExtractToTempDirectory(new FileInfo(zic), true);
                try { return File.ReadAllBytes(Path.Combine(files.FullName, name + ".dat")); }
                finally { files.Delete(true); }
            }
            try
            {
                // The conversion rewrites the dat inside the same .zic.
                Assert.True(DataConverter.ConvertComtradeAsciiDataToBinaryData(folder, name + ".zic"));
                // Per sample: number and time stamp of 4 bytes, the two analog words, one word of the
                // three digitals (1, 0, 1 in its low bits).
                byte[] binary = Dat();
                // A sample is 4 + 4 bytes of number and time, 2 × 2 bytes of analogs and 2 bytes
                // of digitals, so 14 bytes each and 28 for two samples.
                Assert.Equal(2 * 14, binary.Length);
                // Bytes 12 and 13 are the first sample's digital word: bits 1, 0, 1 give 5,
                // written low byte first.
                Assert.Equal(new byte[] { 5, 0 }, binary.Skip(12).Take(2));

                Assert.True(DataConverter.ConvertComtradeBinaryDataToAscii(folder, name + ".zic"));
                // Converting back gives the original text byte for byte, line endings included.
                Assert.Equal(dat, Encoding.ASCII.GetString(Dat()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FaultLocationLinesAreReadFromTheHeaderOfARecordPastItsBlankLines()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(folder, "record.hdr"), string.Join(Environment.NewLine,
                "Fault location", "LT1\tAG, 12.345 Km", "", "LT2\tBG, 3.000 Km", "\t", ""));
            // The archive sits beside the folder, as folder name + ".zic", so it isn't packed into
            // itself.
            var zic = new FileInfo(folder + ".zic");
            try
            {
                Archiver.Compressor.CompressDirectoryTo(zic, new DirectoryInfo(folder));
                // Each entry gives the circuit before the tab and the text after the comma as its
                // length. The blank line doesn't end the list, and the tab-only line adds no
                // entry.
                Assert.Equal(new[] { "LT1 12.345 Km", "LT2 3.000 Km" },
                    LocationFaultLine.GetZicLocationFaultLine(null, null, zic.FullName).Select(l => l.Circuit + " " + l.Length));
            }
            finally
            {
                Directory.Delete(folder, true);
                zic.Delete();
            }
        }

        [Fact]
        public void ModbusServerPublishesTheLineAndDistanceOfALocatedFault()
        {
            var service = new ServerModbusService(10);
            try
            {
                service.AddModbusUpdate(7, 100.5); // 100500 m = 0x0001_8894
                // The server listens on the fixed Modbus port 502 of the loopback address.
                using (var client = new TcpClient("127.0.0.1", 502) { ReceiveTimeout = 5000 })
                {
                    var stream = client.GetStream();
                    // Three input registers are read from address 2: the line, then the distance
                    // in metres as a low word and a high word.
                    var registers = ReadInputRegisters(stream, 2, 3);
                    // The registers are updated after AddModbusUpdate returns, so reads are
                    // repeated every 20 ms, at most 100 more times, until the line number shows.
                    for (var attempt = 0; attempt < 100 && registers[0] != 7; attempt++)
                    {
                        Thread.Sleep(20);
                        registers = ReadInputRegisters(stream, 2, 3);
                    }
                    // 0x8894 doesn't fit in a short as a positive value, so the expected value is
                    // the same bits cast unchecked. The high word is 1.
                    Assert.Equal(new[] { 7, unchecked((short)0x8894), 1 }, registers.Select(r => (int)r));
                }
            }
            finally
            {
                // Both the server and its register-update thread are stopped so the port and the
                // thread are released for other tests.
                service.Stop();
                service.StopUpdateRegisterThread();
            }
        }

        /// <summary>
        /// Modbus TCP function 4 (read input registers) from unit 1, as a plain client sends it.
        /// </summary>
        internal static short[] ReadInputRegisters(NetworkStream stream, int start, int count)
        {
            // The MBAP header has transaction 1, protocol 0 and length 6 (unit, function and four
            // data bytes). Then come unit 1, function 4, and the start and count high byte first.
            var request = new byte[] { 0, 1, 0, 0, 0, 6, 1, 4, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count };
            stream.Write(request, 0, request.Length);
            // A reply has a 7-byte header, a function byte, a byte count and 2 bytes per register:
            // 9 + 2 × count.
            var answer = new byte[9 + 2 * count];
            // A TCP read may return part of the reply, so reads repeat until every byte has come.
            for (var read = 0; read < answer.Length;)
            {
                var n = stream.Read(answer, read, answer.Length - read);
                if (n == 0) throw new IOException("connection closed");
                read += n;
            }
            // An exception reply would carry another function code here and fail the assert.
            Assert.Equal(new byte[] { 4, (byte)(2 * count) }, answer.Skip(7).Take(2));
            // Registers are big-endian: high byte first.
            return Enumerable.Range(0, count).Select(i => (short)((answer[9 + 2 * i] << 8) | answer[10 + 2 * i])).ToArray();
        }
    }
}
