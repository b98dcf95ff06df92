/*
 * STAND-IN: starts and stops the SSH side of a fault recorder (RPV311 or DR60), not the device's
 * software, by running start-sshd.sh and stop-sshd.sh, which the build copies beside this
 * assembly (read start-sshd.sh for what the device folder must be and hold). Run as root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DeviceStandIn
{
    public static class SshStandIn
    {
        /// <summary>
        /// Serves folder over SSH, SFTP and SCP on address:22: user logs in with password, keyUser
        /// (when given) with the OpenSSH public key in publicKeyFile.
        /// </summary>
        public static void Start(string folder, string address, string user, string password, string keyUser = null, string publicKeyFile = null)
        {
            Run("start-sshd.sh", keyUser == null ? new[] { folder, address, user, password } : new[] { folder, address, user, password, keyUser, publicKeyFile });
        }

        public static void Stop(string address)
        {
            Run("stop-sshd.sh", address);
        }

        private static void Run(string script, params string[] arguments)
        {
            // CodeBase, not Location: a test runner may load a shadow copy, without the scripts beside it.
            string path = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SshStandIn).Assembly.CodeBase).LocalPath), script);
            var startInfo = new ProcessStartInfo("/bin/sh", string.Join(" ", new[] { path }.Concat(arguments).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{script} failed ({process.ExitCode}): {error}{output.Result}");
            }
        }
    }
}
