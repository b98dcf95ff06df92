/*
 * Tests the COMTRADE reading classes against records built on disk under a temporary folder. The
 * records come in three forms: zipped .zic records in the repository's layout, loose .cfg/.dat
 * folders read by DirectoryReader, and single .cfg files read by ConfigurationFileReader. Each
 * test gets its own folder, which the constructor creates and Dispose deletes with everything in
 * it. The same three samples appear in ASCII and in binary form, so both data readers must yield
 * equal values. Failure tests check the exception type and, where given, the exact Portuguese
 * message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Archiver;
using ComtradeService;
using ComtradeService.Exceptions;
using ComtradeService.Interfaces;
using ComtradeService.Models;
using ComtradeService.Readers;
using ComtradeService.Repository;
using Xunit;

namespace LanreTor.Tests
{
    public class ComtradeServiceTests : IDisposable
    {
        /// <summary>
        /// The fields are date 220115 and time 103015123, then zone -3, station STA and device DEV
        /// (matching the cfg), 500ms and the type fault. Its second field is what StartTime is
        /// expected to return.
        /// </summary>
        private const string Comname = "220115,103015123,-3,STA,DEV,CO,500ms,fault";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder under
        /// the temp path.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ComtradeServiceTests() { Directory.CreateDirectory(_root); }

        public void Dispose() { Directory.Delete(_root, true); }

        /// <summary>
        /// The lines are station, device and revision; 3 channels, 2 analog and 1 digital; IA
        /// (multiplier 0.5, scaling P) and VA (multiplier 0.1, scaling S); the digital TRIP; 60 Hz;
        /// one rate, 1000 Hz up to sample 3; start and trigger times, day first; the data type
        /// given; time multiplier 1.
        /// </summary>
        private static string Cfg1999(string dataType) => string.Join("\n",
            "STA,DEV,1999", "3,2A,1D",
            "1,IA,A,LT1,A,0.5,0,0,-32767,32767,1,1,P",
            "2,VA,A,LT1,kV,0.1,0,0,-32767,32767,1,1,S",
            "1,TRIP,,LT1,0", "60", "1", "1000,3",
            "15/01/2022,10:30:15.123000", "15/01/2022,10:30:15.133000", dataType, "1");

        // Three samples: analog values, the "missing" marker on channel 1 of sample 2, digital 0/1/1.
        private static byte[] BinaryData()
        {
            // Each sample is laid out as in a binary .dat: a 4-byte index and timestamp, a 2-byte
            // value per analog channel, and one 2-byte word for the digital bits. short.MinValue
            // is the binary missing value that the ASCII data writes as 99999.
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
                foreach (short[] s in new[] { new short[] { 1, 0, 100, -200, 0 }, new short[] { 2, 1000, short.MinValue, 50, 1 }, new short[] { 3, 2000, -5, 7, 1 } })
                {
                    writer.Write((uint)s[0]); writer.Write((uint)s[1]);
                    writer.Write(s[2]); writer.Write(s[3]); writer.Write(s[4]);
                }
            return stream.ToArray();
        }

        // Zips <innerName>.cfg/.dat/.inf into <root>/STA,DEV/fault/<zicName>, the repository's layout.
        private string WriteRecord(string zicName, string innerName, string cfg, byte[] dat, string inf = null) =>
            RecordFiles.Write(Path.Combine(_root, "STA,DEV", "fault"), zicName, innerName, cfg, dat, inf);

        [Fact]
        public void ServiceLoadsAsciiAndBinaryRecordsFromTheRepository()
        {
            // This is the ASCII twin of BinaryData. The .inf text gives the single line group
            // whose length, 120.5, and CURR channels, 1 and 2, are checked further down.
            WriteRecord(Comname + ".zic", Comname, Cfg1999("ASCII"),
                Encoding.ASCII.GetBytes("1,0,100,-200,0\n2,1000,99999,50,1\n3,2000,-5,7,1\n"),
                "1\nLT1,1\n500,1000,120.5,1,2,3,4\nCURR,1,2\n");
            // The binary record's files lack the duration, which the reader falls back to.
            WriteRecord("220116,0800,-3,STA,DEV,CO,1s,fault.zic", "220116,0800,-3,STA,DEV,CO,,fault", Cfg1999("BINARY"), BinaryData());
            var service = new ComtradeReaderService(new FileSystemComtradeRepository(_root));

            ITerminal terminal = service.GetTerminals().Single();
            Assert.Equal("DEV", terminal.RecordingDeviceIdentifier);
            // Ordering by Id must put the 220115 ASCII record, the only one with an .inf, at index
            // 0, since the checks on records[0] and records[1] below rely on that.
            var records = service.ListRecords(terminal, ComtradeRecordType.WaveForm).OrderBy(r => r.Id).ToList();
            Assert.Equal(2, records.Count);
            foreach (IComtradeRecord record in records)
            {
                service.LoadRecord(record);
                Assert.Equal(ComtradeRecordType.WaveForm, record.Type);
                Configuration cfg = record.Configuration;
                Assert.Equal("STA", cfg.StationName);
                // Index 1 is VA, whose scaling letter is S.
                Assert.Equal(ScalingFactorIdentifierType.Secondary, cfg.AnalogInputChannelHeaders[1].ScalingFactorIdentifier);
                Assert.Equal("TRIP", cfg.DigitalInputChannelHeaders[0].Name);
                Assert.Equal(new DateTime(2022, 1, 15, 10, 30, 15), cfg.StartDate.Datetime);
                // The start time 10:30:15.123000 splits into the whole second and a fraction of
                // 0.123 s, which is 123,000,000 ns.
                Assert.Equal(123000000d, cfg.StartDate.Nanoseconds);

                var samples = record.Data.DataSampleRecords;
                Assert.Equal(3, samples.Count);
                Assert.Equal(new[] { 100, -200 }, samples[0].AnalogInputChannelsValues);
                // Sample 2 has 99999 (ASCII) or short.MinValue (binary) on its first analog
                // channel. Both readers must mark that channel invalid and keep the second channel
                // valid.
                Assert.Equal(new[] { false, true }, samples[1].AnalogInputChannelsValidity);
                Assert.Equal(new[] { false, true, true }, samples.Select(s => s.DigitalInputChannelsStatus[0]));
                Assert.Equal(new uint[] { 1, 2, 3 }, samples.Select(s => s.Index));
                // Timestamps are the second column of each sample: 0, 1000, 2000.
                Assert.Equal(2000u, samples[2].Timestamp);
            }

            PowerTransmissionLineGroup line = records[0].Information.PowerTransmissionLineGroups.Single();
            Assert.Equal(120.5, line.Length);
            Assert.Equal(new[] { 1, 2 }, line.MeasureGroups["CURR"]);
            // The binary record was zipped without an .inf, so it has no Information. Its
            // StartTime, 0800, is the second field of its name.
            Assert.Null(records[1].Information);
            Assert.Equal("0800", records[1].StartTime);

            // GetStartTimestamp must give the cfg's start date, with the same second and 0.123 s.
            var start = records[0].GetStartTimestamp();
            Assert.Equal(new DateTime(2022, 1, 15, 10, 30, 15), start.Datetime);
            Assert.Equal(123000000d, start.Nanoseconds);
        }

        [Fact]
        public void ConfigurationReaderParsesA1991Cfg()
        {
            string path = Path.Combine(_root, "old.cfg");
            File.WriteAllText(path, string.Join("\n", "STA,DEV", "2,1A,1D", "1,IA,A,LT1,A,0.5,0,0,-32767,32767",
                "1,TRIP,1", "50", "1", "2000,40", "01/15/22,10:30:15.000000", "01/15/22,10:30:15.010000", "BINARY"));
            var cfg = new Configuration();

            new ConfigurationFileReader(cfg).Read(path);

            // With no revision field on the first line, the cfg is read as 1991.
            Assert.Equal(ComtradeRevisionYear.IEEE_1991, cfg.RevisionYear);
            Assert.Equal("DEV", cfg.DeviceName);
            Assert.Equal(0.5, cfg.AnalogInputChannelHeaders.Single().Multiplier);
            // In the 1991 digital line (index, name, state), the state 1 is read as High.
            Assert.Equal(NormalStateType.High, cfg.DigitalInputChannelHeaders.Single().NormalState);
            Assert.Equal(50d, cfg.Frequency);
            Assert.Equal(2000d, cfg.SampleRate);
            Assert.Equal(40, cfg.EndRate);
            // 1991 dates are month first, so 01/15/22 is 15 January 2022. The trigger fraction of
            // 0.010000 s gives 10,000,000 ns.
            Assert.Equal(new DateTime(2022, 1, 15, 10, 30, 15), cfg.TriggerDate.Datetime);
            Assert.Equal(10000000d, cfg.TriggerDate.Nanoseconds);
            Assert.Equal(DataType.BINARY, cfg.DataType);
            // The 1991 layout has no time multiplier line, and 1 is expected.
            Assert.Equal(1d, cfg.TimeMultiplier);
        }

        [Fact]
        public void LoadingReportsMissingDataAndMalformedComname()
        {
            var service = new ComtradeReaderService(new FileSystemComtradeRepository(_root));
            // With null passed for the data, loading is expected to fail with
            // DataSamplesNotFoundException.
            var noData = new FileSystemComtradeRecord { Id = WriteRecord(Comname + ".zic", Comname, Cfg1999("ASCII"), null) };
            // This zic name has only three fields, and the message must quote that name with its
            // extension.
            var badName = new FileSystemComtradeRecord { Id = WriteRecord("220115,1030,-3.zic", "x", Cfg1999("ASCII"), null) };

            var missing = Assert.Throws<DataSamplesNotFoundException>(() => service.LoadRecord(noData));
            Assert.Equal("Arquivo de dados COMTRADE não encontrado.", missing.Message);
            var malformed = Assert.Throws<MalformedComnameException>(() => service.LoadRecord(badName));
            Assert.Equal("O comname fornecido possui tamanho inválido ou está ausente: 220115,1030,-3.zic.", malformed.Message);
        }

        [Fact]
        public void ConfigurationReaderReportsTruncatedFileUnknownRevisionAndUnknownDataType()
        {
            string truncated = Path.Combine(_root, "truncated.cfg");
            File.WriteAllText(truncated, "STA,DEV,1999\n3,2A,1D\n1,IA,A,LT1,A,0.5,0,0,-32767,32767,1,1,P\n");
            string float32 = Path.Combine(_root, "float.cfg");
            File.WriteAllText(float32, Cfg1999("FLOAT32"));
            string rev2013 = Path.Combine(_root, "2013.cfg");
            // Only the revision field changes, so the file is rejected on its revision alone.
            File.WriteAllText(rev2013, Cfg1999("ASCII").Replace("STA,DEV,1999", "STA,DEV,2013"));

            var rows = Assert.Throws<MalformedComtradeConfigurationException>(() => new ConfigurationFileReader(new Configuration()).Read(truncated));
            Assert.Equal("Arquivo de configuração COMTRADE mal formado na linha 4", rows.Message);
            var type = Assert.Throws<DataTypeNotSupportedException>(() => new ConfigurationFileReader(new Configuration()).Read(float32));
            Assert.Equal("Codificação de dados não suportada: FLOAT32", type.Message);
            var revision = Assert.Throws<ComtradeRevisionNotSupportedException>(() => new ConfigurationFileReader(new Configuration()).Read(rev2013));
            Assert.Equal("Revisão COMTRADE não suportada: 2013", revision.Message);
        }

        [Fact]
        public void ConfigurationReaderParsesA1999CfgWithTwoRatesAndDayFirstDates()
        {
            string path = Path.Combine(_root, "rates.cfg");
            // Two rates are given, 1000 Hz up to sample 3 and 2000 Hz up to sample 7, with a time
            // multiplier of 1000.
            File.WriteAllText(path, string.Join("\n", "STA,DEV,1999", "1,1A,0D", "1,IA,A,LT1,A,0.5,0,0,-32767,32767,1,1,P",
                "60", "2", "1000,3", "2000,7", "05/01/2022,10:30:15.000000", "05/01/2022,10:30:15.010000", "BINARY", "1000"));
            var cfg = new Configuration();

            new ConfigurationFileReader(cfg).Read(path);

            // SampleRate is the first rate and EndRate the last rate's end sample: 1000 and 7.
            Assert.Equal(1000d, cfg.SampleRate);
            Assert.Equal(7, cfg.EndRate);
            // 1999 dates are day first, so 05/01/2022 is 5 January, unlike the month-first 1991
            // case.
            Assert.Equal(new DateTime(2022, 1, 5, 10, 30, 15), cfg.StartDate.Datetime);
            Assert.Equal(new DateTime(2022, 1, 5, 10, 30, 15), cfg.TriggerDate.Datetime);
            Assert.Equal(DataType.BINARY, cfg.DataType);
            Assert.Equal(1000d, cfg.TimeMultiplier);
        }

        // <root>/<name>/ holding the record's .cfg and .dat under the six base comname fields, as DirectoryReader reads them.
        private string WriteFolder(string name, string cfg, string dat)
        {
            string folder = Directory.CreateDirectory(Path.Combine(_root, name)).FullName;
            // The folder keeps the full comname, while the files take only its first six fields.
            // For Comname, that gives 220115,103015123,-3,STA,DEV,CO.cfg and .dat.
            string files = Path.Combine(folder, string.Join(",", name.Split(',').Take(6)));
            File.WriteAllText(files + ".cfg", cfg);
            File.WriteAllText(files + ".dat", dat);
            return folder;
        }

        [Fact]
        public void DirectoryReaderReadsAFolderWithoutARecordType()
        {
            var record = new FileSystemComtradeRecord();

            // Read gets no record type here, and WaveForm is expected.
            new DirectoryReader(record).Read(WriteFolder(Comname, Cfg1999("ASCII"), "1,0,100,-200,0\n2,1000,99999,50,1\n3,2000,-5,7,1\n"));

            Assert.Equal(ComtradeRecordType.WaveForm, record.Type);
            Assert.Equal("103015123", record.StartTime);
            Assert.Equal(new[] { 1000u, 2000u }, record.Data.DataSampleRecords.Skip(1).Select(s => s.Timestamp));

            var data = new Data();
            // The only .dat under the root is the one WriteFolder made, and 2 and 1 match the
            // 2A,1D of the cfg. Indexes are the first column, 1 to 3.
            new AsciiDataFileReader(data, 2, 1).Read(Directory.GetFiles(_root, "*.dat", SearchOption.AllDirectories).Single());
            Assert.Equal(new[] { 1u, 2u, 3u }, data.DataSampleRecords.Select(s => s.Index));
        }

        [Fact]
        public void ReadersReportAMalformedConfigurationOrDataFile()
        {
            // The x in sample 2's first analog field is not a number.
            const string badData = "1,0,100,-200,0\n2,1000,x,50,1\n3,2000,-5,7,1\n";
            var service = new ComtradeReaderService(new FileSystemComtradeRepository(_root));
            var badCfgRecord = new FileSystemComtradeRecord { Id = WriteRecord(Comname + ".zic", Comname, Cfg1999("FLOAT32"), Encoding.ASCII.GetBytes(badData)) };
            var badDataRecord = new FileSystemComtradeRecord { Id = WriteRecord("220116,0800,-3,STA,DEV,CO,1s,fault.zic", "220116,0800,-3,STA,DEV,CO,1s,fault", Cfg1999("ASCII"), Encoding.ASCII.GetBytes(badData)) };
            string badCfgFolder = WriteFolder(Comname, Cfg1999("FLOAT32"), badData);
            string badDataFolder = WriteFolder("220116,0800,-3,STA,DEV,CO,1s,fault", Cfg1999("ASCII"), badData);

            // The FLOAT32 record also carries the bad data, yet the data type error is expected,
            // so the cfg must be rejected before any data is parsed.
            Assert.Throws<DataTypeNotSupportedException>(() => service.LoadRecord(badCfgRecord));
            Assert.Throws<FormatException>(() => service.LoadRecord(badDataRecord));
            // These are the same two failures read through DirectoryReader, with the record type
            // given as fault.
            Assert.Throws<DataTypeNotSupportedException>(() => new DirectoryReader(new FileSystemComtradeRecord()).Read(badCfgFolder, "fault"));
            Assert.Throws<FormatException>(() => new DirectoryReader(new FileSystemComtradeRecord()).Read(badDataFolder, "fault"));
        }
    }
}
