using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;

namespace LanreTor.Useful.Network
{
    public class NetworkScan
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Regex MacRegex = new Regex("^([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}$");

        /// <summary>
        /// Returns the MAC address that the ARP table (`arp -a ip`) holds for ip, as arp prints it,
        /// or an empty string when there is none. Reads both the Windows layout
        /// ("192.168.0.5   00-11-22-33-44-55   dynamic") and the Linux one
        /// ("? (192.168.0.5) at 00:11:22:33:44:55 [ether] on eth0").
        /// </summary>
        public string GetMACAddressFromARP(string ip)
        {
            try
            {
                var startInfo = new ProcessStartInfo("arp", "-a " + ip)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                string output;
                using (var process = Process.Start(startInfo))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                foreach (string line in output.Split('\n'))
                {
                    string[] tokens = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tokens.Any(token => token.Trim('(', ')') == ip))
                    {
                        string mac = tokens.FirstOrDefault(token => MacRegex.IsMatch(token));
                        if (mac != null)
                            return mac;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Unable to read the ARP table for {ip}. Reason: {e.Message}");
            }
            return string.Empty;
        }
    }
}
