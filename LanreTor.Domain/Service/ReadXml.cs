/*
 * Queries a recording device over HTTP by POSTing small XML bodies to RPC endpoints under the
 * equipment's Url, with a Basic Authorization header built from WebUser and WebPassword, and turns
 * the replies into model data. GetRecordsList maps each returned record to a Comtrade,
 * LoadEquipmentStatus passes the status reply to DeviceStatus.Status and then calls
 * GetFirmwareVersion while FirmwareVersion is empty, and GetFirmwareVersion fills the version,
 * model and firmware number. One LoadConfiguration overload reads name and location from an SCL
 * file on disk; the other checks out the device configuration and keeps its data section and
 * revision. All methods share state only through the Equipment object they mutate in place. Every
 * method except LoadEquipmentStatus catches request failures and logs them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Xml.Linq;
using NLog;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Useful;
using LanreTor.Useful.Enum;
using LanreTor.Useful.Helpers;
using WelreNix.Util;


namespace LanreTor.Domain.Service
{

    public class ReadXml
    {
        /// <summary>
        /// One class-wide logger used by every static method for debug traces and caught errors.
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null when any step fails, after logging, and an empty list when the reply parses
        /// but holds no reg elements, so callers can tell a failure from no records.
        /// </summary>
        public static List<Model.Comtrade.Comtrade> GetRecordsList(Model.Equipment.Equipment equipment, string type, int time, int limit, string typeDetails = null)
        {
            // type and typeDetails go into the body as they are, without XML escaping, and
            // typeDetails lands inside the type start tag as attribute text. With time 3600 and
            // limit 50 the body holds "<seconds> 3600</seconds>" and "<maxlines> 50 </maxlines>".
            // InvariantCulture keeps the numbers free of culture-specific digits or signs.
            var dataString =
                              "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> " +
                              "<root> " +
                              "<seconds> " + time.ToString(CultureInfo.InvariantCulture) + "</seconds> " +
                              "<type " + typeDetails + "> " + type + " </type> " +
                              "<filter/> " +
                              "<maxlines> " + limit.ToString(CultureInfo.InvariantCulture) + " </maxlines> " +
                              "</root>";

            var data = Encoding.UTF8.GetBytes(dataString);

            var http = WebRequest.Create(equipment.Url + "/user/rpc/registerfilter/");
            // Adding the header directly sends the credentials with the first request instead of
            // waiting for a server challenge.
            var basicAuthorization = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(equipment.WebUser + ":" + equipment.WebPassword));

            // WebRequest.Timeout is in milliseconds; a null Proxy makes the request go straight to
            // the device, bypassing any system proxy.
            http.Timeout = equipment.Timeout;
            http.Proxy = null;

            http.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            http.Headers.Add("Authorization", basicAuthorization);

            http.Method = "POST";
            http.ContentType = "text/xml; charset=\"UTF-8\"";

            // ContentLength must be the encoded byte count, not the string length, since multibyte
            // UTF-8 characters would make them differ.
            http.ContentLength = data.Length;

            try
            {
                using (var stream = http.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (var response = http.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                // Only ampersands followed by a space are escaped before parsing,
                                // so "A & B" becomes "A &amp; B", while an unescaped "A&B" still
                                // makes XDocument.Parse throw and ends in the catch below.
                                var res = sr.ReadToEnd().Replace("& ", "&amp; ");
                                sr.Close();
                                stream.Close();
                                response.Close();

                                var xDoc = XDocument.Parse(res);

                                var listComtrades = new List<Model.Comtrade.Comtrade>();

                                // Descendants finds reg elements at any depth under the root, in
                                // document order.
                                foreach (var post in xDoc.Descendants("reg"))
                                {
                                    var comtrade = new Model.Comtrade.Comtrade
                                    {
                                        Name = post.GetElementValue("name"),
                                        Reason = post.GetElementValue("reason"),
                                        Duration = post.GetElementValue("duration"),
                                        Terminal = post.GetElementValue("terminal")
                                    };

                                    // When the request asked for fault or waveform records, a
                                    // record reporting "continuous" is classed as Fault instead of
                                    // being matched by name.
                                    if ((type == "fault" || type == "waveform") && post.GetElementValue("type_comname") == "continuous")
                                    {
                                        comtrade.Type = AvailableTypes.Fault;
                                    }
                                    else
                                    {
                                        // Every enum member whose string value equals type_comname
                                        // is assigned in turn, so the last match wins; with no
                                        // match Type keeps its default value.
                                        foreach (var availableTypes in System.Enum.GetValues(typeof(AvailableTypes)).Cast<AvailableTypes>().Where(availableTypes => availableTypes.GetStringValue() == post.GetElementValue("type_comname")).ToList())
                                        {
                                            comtrade.Type = availableTypes;
                                        }
                                    }

                                    var trigger = post.GetElementValue("trigger");

                                    DateTime result;

                                    // Trigger and TriggerUtc are set only when the text parses
                                    // with invariant culture, and TriggerUtc keeps the raw text;
                                    // otherwise both keep their defaults.
                                    if (DateTime.TryParse(trigger, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                                    {
                                        comtrade.Trigger = result;
                                        comtrade.TriggerUtc = trigger;
                                    }

                                    // Tags each record with its source equipment so records from
                                    // several devices can be told apart.
                                    comtrade.EquipmentId = equipment.Id;
                                    listComtrades.Add(comtrade);
                                }

                                return listComtrades;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the method then falls through to return
                // null.
                Logger.Error($"Error getting records list. Equipment Name: {equipment.Name}, Address: {equipment.HostOrIp}. Reason: {e.Message}");
            }

            return null;
        }

        /// <summary>
        /// Has no try/catch, so network errors, XML parse errors and a reply without a data element
        /// all propagate to the caller.
        /// </summary>
        public static void LoadEquipmentStatus(Model.Equipment.Equipment equipment)
        {
            Logger.Debug("Requesting equipment status. Equipment Name: {0}, Address: {1}.", equipment.Name, equipment.HostOrIp);

            const string dataString =
                 "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                 "<root> </root> ";

            var data = Encoding.UTF8.GetBytes(dataString);

            // Uses the same request setup as GetRecordsList, sending an empty root to the status
            // endpoint.
            var http = WebRequest.Create(equipment.Url + "/user/rpc/status/");
            var basicAuthorization = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(equipment.WebUser + ":" + equipment.WebPassword));

            http.Timeout = equipment.Timeout;
            http.Proxy = null;

            http.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            http.Headers.Add("Authorization", basicAuthorization);

            http.Method = "POST";
            http.ContentType = "text/xml; charset=\"UTF-8\"";

            http.ContentLength = data.Length;

            using (var stream = http.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            using (var response = http.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (var sr = new StreamReader(stream))
                        {
                            var res = sr.ReadToEnd();
                            sr.Close();
                            stream.Close();
                            response.Close();

                            // XML element names cannot start with a digit, so numeric tags 0 to 20
                            // get an "a" prefix before parsing: "<3>x</3>" becomes "<a3>x</a3>".
                            // Only exact bracketed forms are replaced, so "<2>" never touches
                            // "<20>", while a tag above 20 or one with attributes stays numeric
                            // and makes Parse throw.
                            for (var i = 0; i <= 20; i++)
                            {
                                res = res.Replace("<" + i + ">", "<a" + i + ">");
                                res = res.Replace("</" + i + ">", "</a" + i + ">");
                            }

                            var xDoc = XDocument.Parse(res);
                            // First throws InvalidOperationException when the reply has no data
                            // element.
                            DeviceStatus.Status(equipment, xDoc.Descendants("data").First());

                            // The version is requested only while it is unknown, so later status
                            // calls on the same object skip the extra request.
                            if (string.IsNullOrEmpty(equipment.FirmwareVersion))
                            {
                                // GetFirmwareVersion sets FirmwareVersion itself; this assignment
                                // replaces it with null when the version request fails or has an
                                // unrecognised shape, so the next status call asks again.
                                equipment.FirmwareVersion = GetFirmwareVersion(equipment);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw version string and sets Model and FirmwareNumber, or returns null on a
        /// failed request or a version with other than two or three dash-separated parts.
        /// </summary>
        public static string GetFirmwareVersion(Model.Equipment.Equipment equipment)
        {
            Logger.Debug("Requesting firmware version. Equipment Name: {0}, Address: {1}.",
                                      equipment.Name, equipment.HostOrIp);
            const string dataString =
                "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                "<root> </root> ";

            var data = Encoding.UTF8.GetBytes(dataString);

            var http = WebRequest.Create(equipment.Url + "/user/rpc/version/");
            var basicAuthorization = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(equipment.WebUser + ":" + equipment.WebPassword));

            http.Timeout = equipment.Timeout;
            http.Proxy = null;

            http.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            http.Headers.Add("Authorization", basicAuthorization);

            http.Method = "POST";
            http.ContentType = "text/xml; charset=\"UTF-8\"";
            http.ContentLength = data.Length;

            try
            {
                using (var stream = http.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (var response = http.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                var res = sr.ReadToEnd();

                                var xDoc = XDocument.Parse(res);
                                sr.Close();
                                stream.Close();
                                response.Close();

                                // First throws when no version element exists; the catch then logs
                                // and returns null.
                                equipment.FirmwareVersion = xDoc.Descendants("version").First().Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error getting firmware version. Equipment Name: {equipment.Name}, Address: {equipment.HostOrIp}. Reason: {e.Message}");
                return null;
            }


            // Runs outside the try, so int.Parse or Substring failures propagate. "RPV1-07c" has
            // two parts, giving Model "1" and FirmwareNumber 7; "AB-CD-15x" has three, giving
            // Model "AB-CD" and FirmwareNumber 15. Only the first two characters of the last part
            // are parsed.
            var splitVersion = equipment.FirmwareVersion.Split('-').ToList();

            switch (splitVersion.Count())
            {
                case 2:
                    equipment.Model = splitVersion[0].Replace("RPV", "");
                    equipment.FirmwareNumber = int.Parse(splitVersion[1].Trim().Substring(0, 2));
                    break;
                case 3:
                    equipment.Model = (splitVersion[0] + "-" + splitVersion[1]);
                    equipment.FirmwareNumber = int.Parse(splitVersion[2].Trim().Substring(0, 2));
                    break;
                default:
                    // FirmwareVersion keeps the raw string even though null is returned here.
                    return null;
            }
            return equipment.FirmwareVersion;
        }

        /// <summary>
        /// Reads device name and location from the LPHD logical node of the BSE logical device in
        /// an SCL file. If that node is missing, xmlElement is null and the resulting exception is
        /// caught and logged.
        /// </summary>
        public static void LoadConfiguration(Model.Equipment.Equipment equipment, string path)
        {
            const string deviceName = "name";
            const string dai = "DAI";
            const string val = "Val";

            var sclManager = new SCLManager();
            try
            {
                var xmlElement = sclManager.Load(path).SelectSingleNode("//scl:LDevice[@inst='BSE']/scl:LN[@lnClass='LPHD']", sclManager.XMLManager);
                // deviceName serves as both attribute name and value, so this resolves to
                // descendant::scl:DAI[@name='name']/scl:Val.
                var nodeName = xmlElement.SelectSingleNode($"descendant::scl:{dai}[@{deviceName}='{deviceName}']/scl:{val}", sclManager.XMLManager);
                var nodeLocation = xmlElement.SelectSingleNode($"descendant::scl:{dai}[@{deviceName}='location']/scl:{val}", sclManager.XMLManager);

                // Name and Location are overwritten only when the Val element has a child node, so
                // an absent or empty value keeps the current one.
                if ((nodeName != null) && nodeName.HasChildNodes)
                {
                    equipment.Name = nodeName.FirstChild?.Value;
                }

                if ((nodeLocation != null) && nodeLocation.HasChildNodes)
                {
                    equipment.Location = nodeLocation.FirstChild?.Value;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error loading configuration from a path. Equipment Name: {equipment.Name}, Address: {equipment.HostOrIp}. Reason: {e.Message}");
            }
        }

        /// <summary>
        /// Checks out the configuration, stores it in XMLConfiguration, narrows it to the data
        /// section and extracts RemoteConfigurationVersion. Returns the data section, or null when
        /// nothing usable came back.
        /// </summary>
        public static string LoadConfiguration(Model.Equipment.Equipment equipment)
        {
            Logger.Debug($"Loading configuration from equipment. Name: {equipment.Name}, Address: {equipment.HostOrIp}.");

            const string dataString =
                "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                "<root> <revision/> </root> ";

            var data = Encoding.UTF8.GetBytes(dataString);

            var http = WebRequest.Create(equipment.Url + "/user/rpc/checkout/");
            var basicAuthorization = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(equipment.WebUser + ":" + equipment.WebPassword));

            http.Timeout = equipment.Timeout;
            http.Proxy = null;

            http.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            http.Headers.Add("Authorization", basicAuthorization);

            http.Method = "POST";
            http.ContentType = "text/xml; charset=\"UTF-8\"";

            http.ContentLength = data.Length;

            try
            {
                using (var stream = http.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (var response = http.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                var res = sr.ReadToEnd();
                                sr.Close();
                                stream.Close();
                                response.Close();
                                // The raw reply is stored first; if the request throws,
                                // XMLConfiguration keeps whatever value it held before the call.
                                equipment.XMLConfiguration = res;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error loading configuration from equipment. Name: {equipment.Name}, Address: {equipment.HostOrIp}. Reason: {e.Message}");
            }

            if (string.IsNullOrEmpty(equipment.XMLConfiguration))
            {
                return null;
            }

                // Each pattern lazily takes the text after a ">" that follows the tag name on the
                // same line, up to the first closing tag, which may be lines away. For
                // "<data><x/></data>" the data match is "<x/>".
                var revisionRegex = new System.Text.RegularExpressions.Regex(@"(?<=revision.*\>)[\S\s]*?(?=\</revision)");
                var dataRegex = new System.Text.RegularExpressions.Regex(@"(?<=data.*\>)[\S\s]*?(?=\</data)");

                var dataMatch = dataRegex.Match(equipment.XMLConfiguration);
                var effectiveConfig = dataMatch.Value;

                if (string.IsNullOrEmpty(effectiveConfig))
                {
                    return null;
                }

                // The revision is then searched only inside the data section, so it is found only
                // when it sits within data.
                equipment.XMLConfiguration = effectiveConfig;
                try
                {
                    var revisionMatch = revisionRegex.Match(equipment.XMLConfiguration);
                    equipment.RemoteConfigurationVersion = revisionMatch.Value;
                    // For a revision "r:2.41$", splitting on ':' gives "2.41$", the dollar becomes
                    // a space, and splitting on '.' gives "41 ". A value lacking ':' or '.' throws
                    // on the index and leaves the partial value from the last completed step.
                    equipment.RemoteConfigurationVersion = equipment.RemoteConfigurationVersion.Split(':')[1].Replace('$', ' ');
                    equipment.RemoteConfigurationVersion = equipment.RemoteConfigurationVersion.Split('.')[1];
                }
                catch (Exception e)
                {
                    Logger.Error($"Error getting remote configuration version. Equipment Name: {equipment.Name}, Address: {equipment.HostOrIp}. Reason: {e.Message}");
                }

            // Returns the narrowed data section even when the revision could not be extracted.
            return equipment.XMLConfiguration;
        }
    }
}
