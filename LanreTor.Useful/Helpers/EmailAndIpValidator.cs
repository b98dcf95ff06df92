using System.Text.RegularExpressions;

namespace LanreTor.Useful.Helpers
{
    /// <summary>
    /// Checks the text typed into the device (host) and contact/mail (e-mail) dialogs.
    /// </summary>
    public static class EmailAndIpValidator
    {
        private const string Octet = @"(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])";
        private static readonly Regex IpRegex = new Regex(@"^" + Octet + @"(\." + Octet + @"){3}$");
        private static readonly Regex EmailRegex = new Regex(@"^[A-Za-z0-9_%+-]+(\.[A-Za-z0-9_%+-]+)*@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)*\.[A-Za-z]{2,}$");

        /// <summary>
        /// True for a dotted IPv4 address, four numbers 0-255 without leading zeros.
        /// </summary>
        public static bool IsIpAllowed(string ip)
        {
            return ip != null && IpRegex.IsMatch(ip);
        }

        /// <summary>
        /// True for a single address of the form name@domain.tld.
        /// </summary>
        public static bool IsEmailAllowed(string email)
        {
            return email != null && EmailRegex.IsMatch(email);
        }
    }
}
