/*
 * Builds COMTRADE record archives for tests. The first Write stages the given .cfg and the
 * optional .dat and .inf text in a fresh temp folder, zips that folder into a .zic file with
 * Compressor, and deletes the staging copy. The second Write renders an in-memory record as
 * 1999-revision configuration text and ASCII data, then passes both to the first.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Archiver;
using ComtradeService.Models;

namespace LanreTor.Tests
{
    // COMTRADE records as the program keeps them: <innerName>.cfg/.dat/.inf zipped into a .zic file.
    internal static class RecordFiles
    {
        internal static string Write(string folder, string zicName, string innerName, string cfg, byte[] dat, string inf = null)
        {
            // The staging folder gets a random name under the temp path, so separate calls never
            // share or overwrite each other's inner files.
            string staging = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(staging, innerName + ".cfg"), cfg);
            // A null dat leaves no .dat in the archive, so an archive can hold only its
            // configuration.
            if (dat != null) File.WriteAllBytes(Path.Combine(staging, innerName + ".dat"), dat);
            if (inf != null) File.WriteAllText(Path.Combine(staging, innerName + ".inf"), inf);
            var zic = new FileInfo(Path.Combine(Directory.CreateDirectory(folder).FullName, zicName));
            Compressor.CompressDirectoryTo(zic, new DirectoryInfo(staging));
            // The staging copy is removed once the .zic exists, and only the archive's full path
            // is returned.
            Directory.Delete(staging, true);
            return zic.FullName;
        }

        // A record built in memory (analog channels of phases A, B, C, one sample rate) written as a
        // 1999 configuration with ASCII data into <folder>/<comname>.zic.
        internal static string Write(string folder, string comname, FileSystemComtradeRecord record)
        {
            Configuration cfg = record.Configuration;
            var samples = record.Data.DataSampleRecords;
            // The time is rendered to seconds, and the fraction is appended as microseconds padded
            // to six digits. For example, 123456789 ns becomes 123456 and gives "...:ss.123456".
            string start = cfg.StartDate.Datetime.ToString("dd/MM/yyyy,HH:mm:ss.", CultureInfo.InvariantCulture) + (cfg.StartDate.Nanoseconds / 1000).ToString("000000");
            // Each channel header takes its phase letter from "ABC" by its 1-based index, so index
            // 1 is A and index 3 is C. Any index above 3 throws. The multiplier uses "R" so it
            // reads back to the same double.
            var lines = new[] { "STA,DEV,1999", $"{cfg.AnalogInputChannels},{cfg.AnalogInputChannels}A,0D" }
                .Concat(cfg.AnalogInputChannelHeaders.Select(h => string.Format(CultureInfo.InvariantCulture,
                    "{0},I{0},{1},LT,A,{2:R},0,0,-32767,32767,1,1,S", h.Index, "ABC"[h.Index - 1], h.Multiplier)))
                .Concat(new[] { cfg.Frequency.ToString(CultureInfo.InvariantCulture), "1", $"{cfg.SampleRate.ToString(CultureInfo.InvariantCulture)},{samples.Count}", start, start, "ASCII", "1" });
            // Each data line holds the sample index, a time field of index minus one, and the
            // channel values. The data ends with a newline.
            string dat = string.Join("\n", samples.Select(s => $"{s.Index},{s.Index - 1},{string.Join(",", s.AnalogInputChannelsValues)}")) + "\n";
            // comname names both the .zic file and the inner .cfg/.dat files.
            return Write(folder, comname + ".zic", comname, string.Join("\n", lines), Encoding.ASCII.GetBytes(dat));
        }
    }
}
