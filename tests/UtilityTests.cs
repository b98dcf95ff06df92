/*
 * Checks WelreNix.Util: every resource string loads, trigger text and names are built from record
 * file names and remote listings, tar extraction works, a batch run returns all of its error
 * output, and the service batch quotes the configuration files it copies.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Tar;
using WelreNix.Util;
using WelreNix.Util.Properties;
using Xunit;

namespace LanreTor.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void EveryResourceStringLoadsAndConstantsInitialise()
        {
            // Every public static string property of Resources is read by reflection. A null value
            // means the resource is missing.
            var missing = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null)
                .Select(p => p.Name).ToList();

            Assert.Empty(missing);
            Assert.Equal("About", Resources.About);
            Assert.Equal("Wait (avg. < 2 min)", Resources.Wait);
            // The description table maps the fault type to the same Fault text.
            Assert.Equal(Resources.Fault, Constants.DescriptionTypes[Constants.FAULT_TYPE]);
        }

        [Fact]
        public void TriggerOfZicNameKeepsFractionAndUtcOffset()
        {
            // 123456789 is 12:34:56.789 and -3h30 becomes -0330. A twelve-digit time keeps
            // microseconds, and offset 2 becomes +0200.
            Assert.Equal("2023-04-15T12:34:56.789-0330", Utility.GetComtradeTrigger("230415,123456789,-3h30,SUB,RPV311,GE"));
            Assert.Equal("2023-04-15T12:34:56.789012+0200", Utility.GetComtradeTrigger("230415,123456789012,2,SUB,RPV311,GE"));
        }

        [Fact]
        public void SoeListingLineGivesNameTriggerAndRemoteFile()
        {
            string[] lines =
            {
                "-rw-r--r-- 1 root root 512 Sat Apr 15 12:34:56 2023 /soe/b.ced.gz",
                "-rw-r--r-- 1 root root 512 Sat Jun 01 08:00:05 2024 /soe/a.ced.gz",
            };
            // An empty separator array splits on whitespace, leaving the path last and the date
            // fields before it.
            string[] parts = lines[1].Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            DateTime date = Utility.GetComtradeDateTime(parts, parts.Length - 1);

            Assert.Equal(new DateTime(2024, 6, 1, 8, 0, 5), date);
            // Listing times have no fraction or offset, so both are 0 and the remaining fields
            // stay empty.
            Assert.Equal("240601,080005,0,,,", Utility.GetComtradeName(date));
            Assert.Equal("2024-06-01T08:00:05.0+0000", Utility.GetComtradeTrigger(date));
            // The name is matched against each listing line, and the matching path is returned.
            // One second later matches nothing and gives an empty string.
            Assert.Equal("/soe/a.ced.gz", Utility.GetComfedeFile("240601,080005,0,,,", lines));
            Assert.Equal(string.Empty, Utility.GetComfedeFile("240601,080006,0,,,", lines));
        }

        [Fact]
        public void ExtractTarWritesEntriesAndFailsOnMissingFile()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            string tar = Path.Combine(root, "cfg.tar");
            byte[] data = Encoding.ASCII.GetBytes("<SCL/>");
            using (var output = new TarOutputStream(File.Create(tar), Encoding.ASCII))
            {
                TarEntry entry = TarEntry.CreateTarEntry("cfg/cfg.cid");
                // The tar header records the size, so it is set before PutNextEntry.
                entry.Size = data.Length;
                output.PutNextEntry(entry);
                output.Write(data, 0, data.Length);
                output.CloseEntry();
            }
            string dest = Path.Combine(root, "temp");

            Assert.True(Utility.ExtractTar(tar, dest));
            Assert.Equal("<SCL/>", File.ReadAllText(Path.Combine(dest, "cfg", "cfg.cid")));
            // A missing archive returns false instead of throwing.
            Assert.False(Utility.ExtractTar(Path.Combine(root, "none.tar"), dest));
            Directory.Delete(root, true);
        }

        [Fact]
        public async Task BatchWithLongErrorLogEndsAndReturnsTheWholeLog()
        {
            string batch = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sh");
            // Writes 200000 bytes to standard error, more than a pipe buffer usually holds.
            // Reading only after the process exits would block both sides, which the 30-second
            // limit turns into a failure.
            File.WriteAllText(batch, "#!/bin/sh\nhead -c 200000 /dev/zero | tr '\\0' e >&2\n");
            Process.Start("chmod", "+x \"" + batch + "\"").WaitForExit();

            var run = Task.Run(() => Utility.ExecuteCommandInDos(batch));

            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(200000, (await run).Length);
            File.Delete(batch);
        }

        [Fact]
        public void ServiceBatchQuotesTheConfigurationFilesItCopies()
        {
            // The relative content folder is resolved against the current directory, as the batch
            // builds it.
            string content = Path.GetFullPath(@".\content\");
            string[] lines = new Utility().PostgresService().ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            // The source path is quoted, so a path containing spaces stays one argument to copy.
            Assert.Contains("copy /Y \"" + Path.Combine(content, "pg_hba.conf") + "\" C:\\pgsql_data", lines);
            Assert.Contains("copy /Y \"" + Path.Combine(content, "postgresql.conf") + "\" C:\\pgsql_data", lines);
        }
    }
}
