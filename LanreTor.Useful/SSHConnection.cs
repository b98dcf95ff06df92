using System;
using System.IO;
using NLog;
using LanreTor.Useful.Enum;
using Renci.SshNet;

namespace LanreTor.Useful
{
    /// <summary>
    /// A password login to a device over SSH (SSH.NET): runs commands and copies files from it
    /// with SCP. Every operation reports Result.Failure instead of throwing, and the ones after
    /// Connect fail when the connection is not up.
    /// </summary>
    public class SSHConnection
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string host;
        private readonly ConnectionInfo connectionInfo;
        private SshClient sshClient;

        public SSHConnection(string host, string user, string password)
        {
            this.host = host;
            connectionInfo = new PasswordConnectionInfo(host, user, password);
        }

        public bool IsConnected => sshClient != null && sshClient.IsConnected;

        public Result Connect()
        {
            try
            {
                Disconnect();
                sshClient = new SshClient(connectionInfo);
                sshClient.Connect();
                return Result.Success;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to connect by SSH to {host}. Reason: {e.Message}");
                return Result.Failure;
            }
        }

        public void Disconnect()
        {
            if (sshClient == null)
                return;
            try
            {
                if (sshClient.IsConnected)
                    sshClient.Disconnect();
                sshClient.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Error disconnecting from {host}. Reason: {e.Message}");
            }
            sshClient = null;
        }

        /// <summary>
        /// True when the file or directory exists on the device.
        /// </summary>
        public bool FileExists(string path)
        {
            string output = string.Empty;
            return RunCommand("test -e '" + path.Replace("'", "'\\''") + "'", ref output) == Result.Success;
        }

        /// <summary>
        /// Runs the command on the device and puts its standard output in output. Success when the
        /// command exits with status 0.
        /// </summary>
        public Result RunCommand(string command, ref string output)
        {
            if (!IsConnected)
                return Result.Failure;
            try
            {
                using (var sshCommand = sshClient.CreateCommand(command))
                {
                    output = sshCommand.Execute();
                    return sshCommand.ExitStatus == 0 ? Result.Success : Result.Failure;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to run '{command}' on {host}. Reason: {e.Message}");
                return Result.Failure;
            }
        }

        /// <summary>
        /// Copies source (relative paths start at the user's home) from the device to the local
        /// file destiny over SCP on the same login.
        /// </summary>
        public Result ReceiveFile(string source, string destiny)
        {
            if (!IsConnected)
                return Result.Failure;
            try
            {
                using (var scpClient = new ScpClient(connectionInfo))
                {
                    scpClient.Connect();
                    using (var file = File.Create(destiny))
                        scpClient.Download(source, file);
                    scpClient.Disconnect();
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to receive '{source}' from {host}. Reason: {e.Message}");
                if (File.Exists(destiny))
                    File.Delete(destiny);
                return Result.Failure;
            }
        }
    }
}
