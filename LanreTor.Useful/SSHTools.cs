using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Threading;
using NLog;

namespace LanreTor.Useful
{
    /// <summary>
    /// Copies files from a device with PuTTY's pscp and a key file, and follows pscp's progress
    /// lines ("name | 12 kB | 12.0 kB/s | ETA: 00:00:00 | 100%") so the last rate, size and percent
    /// can be read while the copy runs. The callback set by SetCallback is called (with no
    /// arguments, through the dispatcher when one is given) each time the progress changes.
    /// </summary>
    public class SSHTools
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private string host;
        private string user;
        private string keyPath;
        private MulticastDelegate callback;
        private Dispatcher dispatcher;
        private Process process;
        private string lastRate = string.Empty;
        private string fileSize = string.Empty;
        private int filePercent;

        public void SetInfo(string host, string user, string keyPath)
        {
            this.host = host;
            this.user = user;
            this.keyPath = keyPath;
        }

        public void SetCallback(MulticastDelegate multicastDelegate, Dispatcher dispatcher)
        {
            callback = multicastDelegate;
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Ends the pscp copy in progress, if any; its GetPscpFile then returns false.
        /// </summary>
        public void KillDownload()
        {
            var running = process;
            try
            {
                if (running != null && !running.HasExited)
                    running.Kill();
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to kill the download from {host}. Reason: {e.Message}");
            }
        }

        public string GetLastRate()
        {
            return lastRate;
        }

        public string GetFileSize()
        {
            return fileSize;
        }

        public int GetFilePercent()
        {
            return filePercent;
        }

        /// <summary>
        /// Copies source from the device to the local file destine with pscp, logging in as the
        /// user given to SetInfo with its key file. An unknown host key is accepted. True when
        /// pscp ends with success and the file is there.
        /// </summary>
        public bool GetPscpFile(string source, string destine)
        {
            lastRate = string.Empty;
            fileSize = string.Empty;
            filePercent = 0;

            string pscp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pscp.exe");
            if (!File.Exists(pscp))
                pscp = "pscp";

            var startInfo = new ProcessStartInfo
            {
                FileName = pscp,
                Arguments = $"-i \"{keyPath}\" \"{user}@{host}:{source}\" \"{destine}\"",
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            try
            {
                var running = Process.Start(startInfo);
                process = running;
                using (running)
                {
                    // Answers pscp's question whether to trust a host key it has not seen.
                    running.StandardInput.WriteLine("y");
                    running.StandardInput.Close();
                    var error = running.StandardError.ReadToEndAsync();

                    var line = new StringBuilder();
                    int c;
                    while ((c = running.StandardOutput.Read()) != -1)
                    {
                        if (c == '\r' || c == '\n')
                        {
                            ReadProgress(line.ToString());
                            line.Clear();
                        }
                        else
                            line.Append((char)c);
                    }
                    ReadProgress(line.ToString());

                    running.WaitForExit();
                    if (running.ExitCode != 0)
                        Logger.Error($"pscp could not copy '{source}' from {host}: {error.Result.Trim()}");
                    return running.ExitCode == 0 && File.Exists(destine);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to run pscp for '{source}' from {host}. Reason: {e.Message}");
                return false;
            }
            finally
            {
                process = null;
            }
        }

        private void ReadProgress(string line)
        {
            string[] fields = line.Split('|');
            if (fields.Length < 5 || !fields[fields.Length - 1].Trim().EndsWith("%"))
                return;

            if (!int.TryParse(fields[fields.Length - 1].Trim().TrimEnd('%').Trim(), out int percent))
                return;

            fileSize = fields[1].Trim();
            lastRate = fields[2].Trim();
            filePercent = percent;

            var current = callback;
            if (current == null)
                return;
            try
            {
                if (dispatcher != null)
                    dispatcher.BeginInvoke(current);
                else
                    current.DynamicInvoke();
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Download progress callback failed. Reason: {e.Message}");
            }
        }
    }
}
