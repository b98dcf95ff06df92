/*
 * STAND-IN: the web RPC of an RPV311 fault recorder, not the device's software. Serves one device
 * from a folder on http://ADDRESS:80/ (System.Net.HttpListener, run as root) for the calls that
 * LanreTor.Domain makes (Service/ReadXml.cs; Model/Equipment/Equipment.cs LogOut). Each request
 * needs the Basic authorization of the user and password given, else it gets 401. Answers:
 *   POST /user/rpc/NAME/ for status, version and checkout: the folder's rpc/NAME.xml as it is, 404
 *     when missing. What the code reads of them:
 *     rpc/status.xml   the first <data>, holding <date>, <last_power_up>, <timequality>,
 *                      <warnings> with one element per alarm named by its number, the device's way
 *                      (<warnings><0>1</0><13>0</13></warnings>: the code renames <0>..<20> to
 *                      <a0>..<a20> before parsing, then reads each element with its text),
 *                      <hardware> with <temperature>, <battery> and optional <cooler0>..<cooler7>
 *                      (ok or nok), <memory> with <disturbance>, <fault>, <log>, <soe>,
 *                      <steadystate> and an optional <tw>, and <firmware_version>.
 *     rpc/version.xml  <version>RPV311-15A01</version>: the model is what lies between "RPV" and
 *                      the dash, the firmware number the two digits after it.
 *     rpc/checkout.xml the configuration: the code keeps what lies between the first "data...>"
 *                      and "</data", and reads in it <revision>$Revision: 1.5 $</revision> (the
 *                      version is what follows the dot), <identifier> (the device's name),
 *                      <owner> and <location>.
 *   POST /user/rpc/registerfilter/ with <root><seconds>S</seconds><type ...>T</type><filter/>
 *     <maxlines>N</maxlines></root>: the .zic files in the folder's data/T/ (data/tw/ for
 *     T = traveling_wave, the folder the code fetches them from) whose trigger, read from the
 *     COMTRADE name (YYMMDD,HHMMSSffffff,tz[hmm],...), is at most S seconds old, newest first, at
 *     most N, as <root><reg><name/><type_comname>T</type_comname><trigger/></reg>...</root>. An
 *     optional NAME.reg beside NAME.zic holds more children for its <reg>, put first so that they
 *     win: <reason>, <duration>, <terminal> (the line terminal by which fault location pairs the
 *     records) or another <type_comname> (e.g. continuous).
 *   /config/logout/: 200, empty.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DeviceStandIn
{
    public class RpvStandIn
    {
        private readonly string address;
        private readonly string folder;
        private readonly string authorization;
        private HttpListener listener;

        public RpvStandIn(string address, string folder, string user, string password)
        {
            this.address = address;
            this.folder = folder;
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + ":80/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var response = context.Response;
                try
                {
                    Answer(context.Request, response);
                }
                catch (Exception e)
                {
                    response.StatusCode = 500;
                    Write(response, e.Message);
                }
                response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.Headers["Authorization"] != authorization)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"RPV311\"");
                return;
            }

            string path = request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            if (path == "/config/logout/")
                return;

            if (path == "/user/rpc/registerfilter/")
            {
                response.ContentType = "text/xml; charset=UTF-8";
                Write(response, RegisterFilter(XDocument.Parse(body).Root));
                return;
            }

            string file = Path.Combine(folder, "rpc", path.Replace("/user/rpc/", "").Trim('/') + ".xml");
            if (!path.StartsWith("/user/rpc/") || !File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            response.ContentType = "text/xml; charset=UTF-8";
            var data = File.ReadAllBytes(file);
            response.OutputStream.Write(data, 0, data.Length);
        }

        private string RegisterFilter(XElement request)
        {
            int seconds = int.Parse(request.Element("seconds").Value.Trim(), CultureInfo.InvariantCulture);
            string type = request.Element("type").Value.Trim();
            int maxLines = int.Parse(request.Element("maxlines").Value.Trim(), CultureInfo.InvariantCulture);
            string directory = Path.Combine(folder, "data", type == "traveling_wave" ? "tw" : type);
            var oldest = DateTimeOffset.Now.AddSeconds(-seconds);

            var records = (Directory.Exists(directory) ? Directory.GetFiles(directory, "*.zic") : new string[0])
                .Select(file => new { File = file, Name = Path.GetFileNameWithoutExtension(file), Trigger = Trigger(Path.GetFileNameWithoutExtension(file)) })
                .Where(record => record.Trigger >= oldest)
                .OrderByDescending(record => record.Trigger)
                .Take(maxLines);

            var list = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><root>");
            foreach (var record in records)
            {
                string extra = Path.ChangeExtension(record.File, ".reg");
                list.Append("<reg>")
                    .Append(File.Exists(extra) ? File.ReadAllText(extra) : "")
                    .Append(new XElement("name", record.Name))
                    .Append(new XElement("type_comname", type))
                    .Append(new XElement("trigger", TriggerText(record.Name)))
                    .Append("</reg>");
            }
            return list.Append("</root>").ToString();
        }

        /// <summary>
        /// The instant in a COMTRADE name "YYMMDD,HHMMSSffffff,tz[hmm],...", tz being the hours from
        /// UTC and mm more minutes: "230115,103000123456,-3,..." is 2023-01-15 10:30:00.123456 -03:00.
        /// </summary>
        private static DateTimeOffset Trigger(string name)
        {
            string[] parts = name.Split(',');
            string[] zone = parts[2].Split('h');
            int hours = int.Parse(zone[0], CultureInfo.InvariantCulture);
            int minutes = zone.Length > 1 ? int.Parse(zone[1], CultureInfo.InvariantCulture) : 0;
            var offset = new TimeSpan(hours, parts[2].StartsWith("-") ? -minutes : minutes, 0);
            var time = DateTime.ParseExact(parts[0] + parts[1].Substring(0, 6), "yyMMddHHmmss", CultureInfo.InvariantCulture);
            double fraction = double.Parse("0." + parts[1].Substring(6), CultureInfo.InvariantCulture);
            return new DateTimeOffset(time, offset).AddTicks((long)(fraction * TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// The trigger as the device writes it, with every digit of the name's fraction:
        /// "2023-01-15T10:30:00.123456-03:00".
        /// </summary>
        private static string TriggerText(string name)
        {
            string[] parts = name.Split(',');
            var trigger = Trigger(name);
            return trigger.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "." + parts[1].Substring(6) + trigger.ToString("zzz", CultureInfo.InvariantCulture);
        }

        private static void Write(HttpListenerResponse response, string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
