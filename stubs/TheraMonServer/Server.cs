// Stand-in for the TheraMon webservice, a server we cannot have: a small HTTP server on 127.0.0.1
// that answers every request of the client's CommunicationService, and the test report page the
// technician's view opens. Instances (access codes), patients and chips registered before come
// from data.xml; chips, uploads, analyses, first-pointer confirmations and logs are kept in memory
// while it runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace TheraMonServer
{
    public class Server
    {
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fffffff";
        private static readonly XNamespace Ns = "http://schemas.datacontract.org/2004/07/TheraMon.Models";
        private static readonly XNamespace I = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace Serialization = "http://schemas.microsoft.com/2003/10/Serialization/";

        private readonly XElement _data;

        /// <summary>
        /// Chips by tenant id, then by serial.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, ChipRecord>> _chips = new Dictionary<string, Dictionary<string, ChipRecord>>();
        private HttpListener _listener;

        public Server(string dataFile)
        {
            _data = XElement.Load(dataFile);
            foreach (var instance in _data.Elements("Instance"))
            {
                var chips = _chips[(string)instance.Attribute("TenantId")] = new Dictionary<string, ChipRecord>();
                foreach (var element in instance.Elements("Chip"))
                {
                    var form = new NameValueCollection();
                    foreach (var attribute in element.Attributes())
                    {
                        form.Add(attribute.Name.LocalName, attribute.Value);
                    }

                    var chip = chips[form["Serial"]] = new ChipRecord { Id = Guid.Parse(form["Id"]), Serial = form["Serial"] };
                    chip.Fill(form);
                }
            }
        }

        /// <summary>
        /// Arguments: port (5080), data file (data.xml beside the program).
        /// </summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
            new Server(dataFile).Start(port);
            Console.WriteLine("TheraMon webservice stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            // Mono's HttpWebRequest hangs on a pooled connection the listener closed after idling
            response.KeepAlive = false;
            try
            {
                var path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
                var instance = _data.Elements("Instance").FirstOrDefault(i => (string)i.Attribute("Code") == request.Headers["X-TheraMon-Code"]);
                string body = null;
                if (path == "/report/gettestreportclient")
                {
                    body = Report(request.QueryString["chipId"]);
                    response.ContentType = "text/html; charset=utf-8";
                }
                else if (instance == null)
                {
                    response.StatusCode = 401;
                }
                else
                {
                    body = Api(instance, path, request)?.ToString(SaveOptions.DisableFormatting);
                    response.ContentType = "application/xml; charset=utf-8";
                }

                if (body == null && response.StatusCode == 200)
                {
                    response.StatusCode = 404;
                }

                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private XElement Api(XElement instance, string path, HttpListenerRequest request)
        {
            var form = request.HttpMethod == "POST" && path != "/api/chip/upload" ? ReadForm(request) : new NameValueCollection();
            var serial = request.QueryString["serial"] ?? form["Serial"];
            var chips = _chips[(string)instance.Attribute("TenantId")];
            ChipRecord chip = null;
            if (serial != null)
            {
                chips.TryGetValue(serial, out chip);
            }

            switch (path)
            {
                case "/api/connect":
                    return new XElement(Ns + "ConnectionInfo",
                        new[] { "InstanceName", "Type", "OemId", "CustomerId", "TenantId" }
                            .Select(name => new XElement(Ns + name, (string)instance.Attribute(name == "InstanceName" ? "Name" : name))));
                case "/api/systemdate":
                    return Scalar("dateTime", DateTime.UtcNow.ToString(DateFormat, CultureInfo.InvariantCulture));
                case "/api/chip":
                    return ToXml(chip);
                case "/api/chip/create":
                    chips[serial] = chip = new ChipRecord { Id = Guid.NewGuid(), Serial = serial };
                    chip.Fill(form);
                    return ToXml(chip);
                case "/api/chip/update":
                    chip?.Fill(form);
                    return Scalar("boolean", chip != null);
                case "/api/chip/delete":
                    if (chip != null && bool.Parse(form["ForceDelete"]))
                    {
                        chips.Remove(serial);
                    }
                    else if (chip != null)
                    {
                        chip.Deleted = true;
                    }

                    return Scalar("boolean", chip != null);
                case "/api/chip/isregistered":
                    return Scalar("boolean", chip != null && !chip.Deleted);
                case "/api/chip/islocked":
                    return Scalar("boolean", chip != null && chip.Locked);
                case "/api/chip/istested":
                    return Scalar("boolean", chip != null && chip.TestDate.HasValue);
                case "/api/chip/upload":
                    if (chip != null)
                    {
                        var upload = new MemoryStream();
                        request.InputStream.CopyTo(upload);
                        chip.Upload = upload.ToArray();
                    }

                    return Scalar("boolean", chip != null);
                case "/api/chip/analyze":
                    return Scalar("boolean", chip != null && chip.Analyze());
                case "/api/chip/analyzetest":
                    if (chip == null || !chip.Analyze())
                    {
                        return Scalar("long", -1);
                    }

                    chip.TestDate = DateTime.UtcNow;
                    return Scalar("long", chip.TestDate.Value.Ticks);
                case "/api/chip/confirmfirstpointer":
                    if (chip != null)
                    {
                        chip.FirstPointerConfirmations++;
                    }

                    return Scalar("boolean", chip != null);
                case "/api/chip/log":
                    chip?.Log.Add(form);
                    return Scalar("boolean", chip != null);
                case "/api/patient/search":
                    var pattern = request.QueryString["pattern"] ?? string.Empty;
                    var fields = new[] { "Id", "Salutation", "Short", "Title", "FirstName", "LastName", "Male", "Birthday", "Ssn", "Healthfund", "Notes" };
                    return new XElement(Ns + "ArrayOfClient",
                        instance.Elements("Patient")
                            .Where(p => ((string)p.Attribute("LastName") + " " + (string)p.Attribute("FirstName")).IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0)
                            .Select(p => new XElement(Ns + "Client",
                                fields.Select(name => new XElement(Ns + name, (string)p.Attribute(name))),
                                new XElement(Ns + "Deleted", "false"),
                                new XElement(Ns + "LastUpdate", string.Empty))));
            }

            return null;
        }

        /// <summary>
        /// The page shows what is stored for the chip, the analysis of its last upload included.
        /// </summary>
        private string Report(string chipId)
        {
            var chip = _chips.Values.SelectMany(c => c.Values).FirstOrDefault(c => c.Id.ToString() == chipId);
            if (chip == null)
            {
                return null;
            }

            var rows = new Dictionary<string, object>
            {
                { "Chip", chip.Serial },
                { "Activation date (UTC)", chip.ActivationDate },
                { "Test date (UTC)", chip.TestDate },
                { "Locked", chip.Locked },
                { "First pointer confirmations", chip.FirstPointerConfirmations },
                { "Chip logs", chip.Log.Count }
            };
            foreach (var item in chip.Analysis)
            {
                rows.Add(item.Key, item.Value);
            }

            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Test report</title></head><body><h1>Test report "
                   + WebUtility.HtmlEncode(chip.Serial) + "</h1><table>"
                   + string.Concat(rows.Select(r => "<tr><th>" + r.Key + "</th><td>" + WebUtility.HtmlEncode(Convert.ToString(r.Value, CultureInfo.InvariantCulture)) + "</td></tr>"))
                   + "</table></body></html>";
        }

        private static XElement Scalar(string type, object value)
        {
            return new XElement(Serialization + type, value);
        }

        private static XElement ToXml(ChipRecord chip)
        {
            var root = new XElement(Ns + "Chip", new XAttribute(XNamespace.Xmlns + "i", I));
            if (chip == null)
            {
                root.Add(new XAttribute(I + "nil", "true"));
                return root;
            }

            root.Add(new XElement(Ns + "Id", chip.Id), new XElement(Ns + "ClientId", chip.ClientId), new XElement(Ns + "Serial", chip.Serial),
                new XElement(Ns + "ActivationDate", ToText(chip.ActivationDate)), new XElement(Ns + "TestDate", ToText(chip.TestDate)),
                new XElement(Ns + "CategoryId", chip.CategoryId), new XElement(Ns + "Notes", chip.Notes), new XElement(Ns + "Locked", chip.Locked ? "true" : "false"),
                new XElement(Ns + "LockedDate", ToText(chip.LockedDate)), new XElement(Ns + "Deleted", chip.Deleted ? "true" : "false"),
                new XElement(Ns + "LastUpdate", ToText(chip.LastUpdate)));
            return root;
        }

        private static string ToText(DateTime? date)
        {
            return date.HasValue ? date.Value.ToString(DateFormat, CultureInfo.InvariantCulture) : string.Empty;
        }

        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            var form = new NameValueCollection();
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                foreach (var pair in reader.ReadToEnd().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split(new[] { '=' }, 2);
                    form[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : string.Empty;
                }
            }

            return form;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private class ChipRecord
        {
            public Guid Id;
            public Guid ClientId;
            public string Serial;
            public DateTime ActivationDate;
            public DateTime? TestDate;
            public Guid CategoryId;
            public string Notes;
            public bool Locked;
            public DateTime? LockedDate;
            public bool Deleted;
            public DateTime LastUpdate;
            public byte[] Upload;
            public int FirstPointerConfirmations;
            public readonly List<NameValueCollection> Log = new List<NameValueCollection>();
            public Dictionary<string, object> Analysis = new Dictionary<string, object>();

            public void Fill(NameValueCollection form)
            {
                ClientId = Guid.Parse(form["ClientId"]);
                ActivationDate = ParseDate(form["ActivationDate"]).Value;
                TestDate = ParseDate(form["TestDate"]);
                CategoryId = Guid.Parse(form["CategoryId"]);
                Notes = form["Notes"] ?? string.Empty;
                Locked = form["Locked"] != null && bool.Parse(form["Locked"]);
                LockedDate = Locked ? ParseDate(form["LockedDate"]) ?? DateTime.UtcNow : (DateTime?)null;
                Deleted = form["Deleted"] != null && bool.Parse(form["Deleted"]);
                LastUpdate = DateTime.UtcNow;
            }

            /// <summary>
            /// Reads the measurements of the last upload (&lt;serial&gt;.xml in the zip) and keeps
            /// their figures. Samples lie 15 minutes apart; a temperature of 30 degrees or more
            /// counts as worn.
            /// </summary>
            public bool Analyze()
            {
                if (Upload == null)
                {
                    return false;
                }

                using (var zip = new ZipArchive(new MemoryStream(Upload)))
                {
                    var entry = zip.GetEntry(Serial + ".xml");
                    if (entry == null)
                    {
                        return false;
                    }

                    var items = XDocument.Load(entry.Open()).Root.Elements("MeasureItemClient").ToList();
                    var temperatures = items.Where(i => !(bool)i.Element("IsVoltage")).Select(i => (decimal)i.Element("Data")).ToList();
                    var voltages = items.Where(i => (bool)i.Element("IsVoltage")).Select(i => (decimal)i.Element("Data")).ToList();
                    var memory = zip.GetEntry(Serial + "_mem.xml");
                    Analysis = new Dictionary<string, object>
                    {
                        { "Temperatures", temperatures.Count },
                        { "Lowest temperature", temperatures.Count > 0 ? temperatures.Min() : (decimal?)null },
                        { "Highest temperature", temperatures.Count > 0 ? temperatures.Max() : (decimal?)null },
                        { "Mean temperature", temperatures.Count > 0 ? Math.Round(temperatures.Average(), 2) : (decimal?)null },
                        { "Hours worn", temperatures.Count(t => t >= 30) * 15 / 60m },
                        { "Lowest voltage", voltages.Count > 0 ? voltages.Min() : (decimal?)null },
                        { "User memory words", memory == null ? 0 : XDocument.Load(memory.Open()).Root.Elements().Count() }
                    };
                }

                return true;
            }

            private static DateTime? ParseDate(string text)
            {
                return string.IsNullOrEmpty(text) ? (DateTime?)null : DateTime.ParseExact(text, DateFormat, CultureInfo.InvariantCulture);
            }
        }
    }
}
