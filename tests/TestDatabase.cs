using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WelreNix.Domain.Properties;
using WelreNix.Util;
using Xunit;

namespace LanreTor.Tests
{
    // A fresh database made by psql from the schema script shipped in WelreNix.Util, on the server
    // of PGHOST, PGPORT and PGPASSWORD (127.0.0.1, 5432 and postgres unless set), dropped at the end.
    public sealed class TestDatabase : IDisposable
    {
        public static readonly string Host = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1";
        public static readonly string Port = Environment.GetEnvironmentVariable("PGPORT") ?? "5432";
        public static readonly string Password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres";
        public readonly string Name = "lanretor_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public string ConnectionString => $"Server={Host};Port={Port};User Id=postgres;Password={Password};Database={Name};Pooling=False";

        public TestDatabase()
        {
            var util = typeof(Utility).Assembly;
            using (var script = util.GetManifestResourceStream(util.GetManifestResourceNames().Single(n => n.Contains(Constants.WELRENIX_BACKUP_FILE))))
                Psql($"-v DATABASE_NAME={Name} -f -", script);
        }

        // Points the program's database settings at this database and builds what the program runs on.
        public CompositionRoot Root()
        {
            Settings settings = Settings.Default;
            settings.dataBaseIp = Host;
            settings.dataBasePort = Port;
            settings.dataBaseUser = "postgres";
            settings.dataBasePassword = Password;
            settings.dataBaseName = Name;
            return new CompositionRoot();
        }

        public void Dispose()
        {
            Settings.Default.Reload();
            Psql($"-c \"DROP DATABASE {Name}\"");
        }

        private static void Psql(string arguments, Stream input = null)
        {
            var start = new ProcessStartInfo("psql", $"-X -q -v ON_ERROR_STOP=1 -h {Host} -p {Port} -U postgres -d postgres {arguments}")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true };
            start.EnvironmentVariables["PGPASSWORD"] = Password;
            using (var process = Process.Start(start))
            {
                input?.CopyTo(process.StandardInput.BaseStream);
                process.StandardInput.Close();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(error);
            }
        }
    }

    // The database test classes share one database, as the program does (the device repository
    // caches devices by id), and run apart from the tests that use the settings or the Modbus port.
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection : ICollectionFixture<TestDatabase> { }
}
