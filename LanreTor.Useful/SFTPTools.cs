using System;
using System.IO;
using NLog;
using Renci.SshNet;

namespace LanreTor.Useful
{
    /// <summary>
    /// Copies files from a device over SFTP (SSH.NET) with a password login.
    /// </summary>
    public class SFTPTools
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string host;
        private readonly string user;
        private readonly string password;

        public SFTPTools(string host, string user, string password)
        {
            this.host = host;
            this.user = user;
            this.password = password;
        }

        /// <summary>
        /// Copies remote to the local file local. A failed copy leaves no local file.
        /// </summary>
        public bool ReceiveFile(string remote, string local)
        {
            try
            {
                using (var sftpClient = new SftpClient(host, user, password))
                {
                    sftpClient.Connect();
                    using (var file = File.Create(local))
                        sftpClient.DownloadFile(remote, file);
                    sftpClient.Disconnect();
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to receive '{remote}' from {host} by SFTP. Reason: {e.Message}");
                if (File.Exists(local))
                    File.Delete(local);
                return false;
            }
        }
    }
}
