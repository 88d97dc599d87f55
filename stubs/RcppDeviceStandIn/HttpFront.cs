// Stand-in for networked RCP+ video devices: the HTTP side of one device (127.0.0.1, Basic authentication):
// /rcp.xml (RCP+ CGI form), /autodetect.xml, /snap.jpg, the VCA reference image (/ext/vol_2/FILE), /BannerNN.jpg (the
// decoder's banner pictures: an uploaded one, else one drawn for each banner ID of B_BannerIDArray), POST / (a .pem
// certificate or a BannerNN.jpg), /onvif/device_service and /onvif/media_service (ONVIF GetServices,
// GetSystemDateAndTime, GetDeviceInformation, GetProfiles), the documents of the data file (@http:PATH; PUT and POST
// replace them), /upload.htm and /upload_ext.htm (multipart; upload progress is pushed to the RCP+ sessions as messages,
// then the device reboots; a display stamping bitmap, part "stampingbitmap", is kept without a reboot),
// /maintenance_log.log (the device's maintenance log, a ZIP file). /images/photo.jpg is the device's photo. Pictures are
// drawn one at a time (libgdiplus does not draw text from two threads at once).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using MivoTra.VideoSystems.RcppNet.Abstractions;

namespace RcppDeviceStandIn
{
    internal sealed class HttpFront
    {
        private static readonly Dictionary<string, uint> TypeCodes = new Dictionary<string, uint>
        {
            ["F_FLAG"] = 0x00, ["T_OCTET"] = 0x01, ["T_WORD"] = 0x02, ["T_INT"] = 0x04, ["T_DWORD"] = 0x08,
            ["P_OCTET"] = 0x0C, ["P_STRING"] = 0x10, ["P_UNICODE"] = 0x14
        };

        private readonly StandInDevice m_device;
        private readonly HttpListener m_listener = new HttpListener();
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte[]> m_banners = new System.Collections.Concurrent.ConcurrentDictionary<string, byte[]>();
        private static readonly object s_drawing = new object();
        /// <summary>What the device did that its maintenance log tells (uploads), with their times.</summary>
        private readonly List<string> m_log = new List<string>();

        internal HttpFront(StandInDevice device)
        {
            m_device = device;
            m_listener.Prefixes.Add("http://127.0.0.1:" + device.HttpPort + "/");
        }

        internal void Start()
        {
            m_listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var ctx = m_listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true, Name = "http " + m_device.HttpPort }.Start();
        }

        private void Handle(HttpListenerContext ctx)
        {
            var resp = ctx.Response;
            try
            {
                // A rebooting device answers 503 here, where a real device that is restarting
                // would not answer at all.
                if (m_device.Rebooting)
                {
                    resp.StatusCode = 503;
                    return;
                }
                int level = Level(ctx.Request);
                string path = ctx.Request.Url.AbsolutePath.ToLowerInvariant();
                if (path == "/rcp.xml")
                {
                    Send(resp, "text/xml", Encoding.UTF8.GetBytes(Cgi(ctx.Request, level)));
                    return;
                }
                if (level == 0)
                {
                    resp.StatusCode = 401;
                    resp.AddHeader("WWW-Authenticate", "Basic realm=\"device\"");
                    return;
                }
                switch (path)
                {
                    case "/autodetect.xml":
                        Send(resp, "text/xml", Encoding.UTF8.GetBytes(Autodetect()));
                        break;
                    case "/snap.jpg":
                    case "/snap_any.jpg":
                        Send(resp, "image/jpeg", Snapshot(ctx.Request.QueryString["JpegCam"] ?? "1"));
                        break;
                    case "/images/photo.jpg":
                        Send(resp, "image/jpeg", Photo());
                        break;
                    case string file when file == ("/ext/vol_2/" + m_device.GetString((uint)OpCode.VCACONFIG, 1)).ToLowerInvariant():
                        // the VCA reference image of video input 1, stored under the file name its VCACONFIG value holds
                        Send(resp, "image/jpeg", Snapshot("1"));
                        break;
                    case string banner when banner.StartsWith("/banner") && banner.EndsWith(".jpg") && ctx.Request.HttpMethod == "GET":
                        byte[] picture = Banner(banner);
                        resp.StatusCode = picture == null ? 404 : 200;
                        if (picture != null) Send(resp, "image/jpeg", picture);
                        break;
                    case "/" when ctx.Request.HttpMethod == "POST":
                        // the program's certificate and banner uploads post the file to the device's root
                        bool stored = StoreFile(ctx.Request);
                        resp.StatusCode = stored ? 200 : 400;
                        Send(resp, "text/html", Encoding.UTF8.GetBytes(stored ? "<html><body>File stored</body></html>" : "<html><body>Nothing stored</body></html>"));
                        break;
                    case "/onvif/device_service":
                    case "/onvif/media_service":
                        Onvif(ctx.Request, resp);
                        break;
                    case "/upload.htm":
                    case "/upload_ext.htm":
                        bool ok = Upload(ctx.Request, out bool firmware);
                        Send(resp, "text/html", Encoding.UTF8.GetBytes(ok ? "<html><body>Upload complete</body></html>" : "<html><body>Upload failed</body></html>"));
                        if (ok && firmware && m_device.Setting("rebootAfterUpload", "true") == "true") m_device.Reboot();
                        break;
                    case "/maintenance_log.log":
                        Send(resp, "application/zip", MaintenanceLog());
                        break;
                    case string doc when m_device.Documents.ContainsKey(doc):
                        Document(ctx.Request, resp, doc);
                        break;
                    default:
                        resp.StatusCode = 404;
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("http: " + ex.Message);
                resp.StatusCode = 500;
            }
            finally
            {
                try { resp.Close(); } catch { }
            }
        }

        /// <summary>A document of the data file (@http:PATH): GET answers it, PUT and POST store the body in its place.</summary>
        private void Document(HttpListenerRequest req, HttpListenerResponse resp, string path)
        {
            if (req.HttpMethod == "PUT" || req.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
                    m_device.Documents[path] = reader.ReadToEnd();
                Console.WriteLine("{0}: {1} stored", m_device.Name, path);
            }
            Send(resp, path.EndsWith(".json") || m_device.Documents[path].StartsWith("{") ? "application/json" : "text/plain", Encoding.UTF8.GetBytes(m_device.Documents[path]));
        }

        private int Level(HttpListenerRequest req)
        {
            string auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic ")) return m_device.Login("", "");
            string cred = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
            int colon = cred.IndexOf(':');
            return m_device.Login(colon < 0 ? cred : cred.Substring(0, colon), colon < 0 ? "" : cred.Substring(colon + 1));
        }

        private static void Send(HttpListenerResponse resp, string type, byte[] body)
        {
            resp.ContentType = type;
            resp.ContentLength64 = body.Length;
            resp.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>rcp.xml?command=0xTTTT&amp;type=T_DWORD&amp;direction=READ|WRITE&amp;num=N&amp;payload=0x..&amp;sessionid=..; the result carries the
        /// value read, or the reply of a write that has one (the BiCom pipe), as the RCP+ reply does</summary>
        private string Cgi(HttpListenerRequest req, int level)
        {
            var q = req.QueryString;
            string command = q["command"] ?? "0", typeName = (q["type"] ?? "P_OCTET").ToUpperInvariant();
            string direction = (q["direction"] ?? "READ").ToUpperInvariant();
            uint tag = command.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(command.Substring(2), 16) : uint.Parse(command);
            uint type = TypeCodes.TryGetValue(typeName, out var t) ? t : 0x0C;
            uint op = (tag << 16) | (type << 8) | (direction == "WRITE" ? 0x31u : 0x30u);
            ushort num = ushort.Parse(q["num"] ?? "0");
            byte[] payload = string.IsNullOrEmpty(q["payload"]) ? new byte[0] : StandInDevice.ParseHex(q["payload"]);
            ushort status = m_device.Execute(op, num, payload, level, out var reply);
            var sb = new StringBuilder("<rcp>");
            sb.AppendFormat("<command><hex>0x{0:x4}</hex><dec>{0}</dec></command>", tag);
            sb.AppendFormat("<type>{0}</type><direction>{1}</direction><num>{2}</num>", typeName, direction, num);
            sb.AppendFormat("<sessionid>{0}</sessionid><auth>{1}</auth><protocol>TCP</protocol><result>", q["sessionid"] ?? "0", level);
            if (status != 0)
            {
                sb.AppendFormat("<err>0x{0:X2}</err>", status);
            }
            else if (direction == "READ" || reply.Length > 0)
            {
                switch (type)
                {
                    case 0x10:
                        sb.Append("<str>").Append(StandInDevice.SecurityElementEscape(Encoding.UTF8.GetString(reply).TrimEnd('\0'))).Append("</str>");
                        break;
                    case 0x14:
                        sb.Append("<str>").Append(StandInDevice.SecurityElementEscape(Encoding.BigEndianUnicode.GetString(reply).TrimEnd('\0'))).Append("</str>");
                        break;
                    case 0x0C:
                        sb.Append("<str>").Append(BitConverter.ToString(reply).Replace("-", " ").ToLowerInvariant()).Append("</str>");
                        break;
                    default:
                        ulong v = 0;
                        foreach (var b in reply) v = (v << 8) | b;
                        if (type == 0x04) v = (ulong)(long)(int)(uint)v;
                        sb.AppendFormat("<hex>0x{0:x}</hex><dec>{1}</dec>", v, type == 0x04 ? ((int)(uint)v).ToString() : v.ToString());
                        break;
                }
            }
            return sb.Append("</result></rcp>").ToString();
        }

        private string Autodetect()
        {
            string mac = m_device.Setting("mac", "00-07-5F-00-00-01");
            return "<AutoDetect><Result><mac>" + mac + "</mac><ip>127.0.0.1</ip><link>http://127.0.0.1:" + m_device.HttpPort + "</link><name>" +
                StandInDevice.SecurityElementEscape(m_device.Name) + "</name><unitname>" + StandInDevice.SecurityElementEscape(m_device.Name) +
                "</unitname><httpport>" + m_device.HttpPort + "</httpport><httpsport>0</httpsport><serialnumber>" +
                m_device.Setting("serial") + "</serialnumber><lines>" + m_device.Setting("lines", "1") + "</lines></Result></AutoDetect>";
        }

        private byte[] Snapshot(string camera)
        {
            // The snapshot is a drawn 320 x 240 picture of the device name, the camera number and
            // the local time, not a camera image; the JpegCam value is only printed into it.
            return Picture(m_device.Name + " / camera " + camera, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>The banner picture at the path (/bannerNN.jpg): the uploaded one, else one drawn when NN is a banner ID of the device.</summary>
        private byte[] Banner(string path)
        {
            if (m_banners.TryGetValue(path, out var uploaded)) return uploaded;
            if (!ushort.TryParse(path.Substring(7, path.Length - 11), out ushort id)) return null;
            m_device.Execute((uint)OpCode.B_BannerIDArray, 0, null, 2, out var ids);
            for (int i = 0; i + 1 < ids.Length; i += 2)
            {
                if ((ids[i] << 8 | ids[i + 1]) == id) return Picture(m_device.Name, "banner " + id);
            }
            return null;
        }

        private byte[] Picture(string line1, string line2)
        {
            lock (s_drawing)
            using (var bmp = new Bitmap(320, 240))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.DarkSlateGray);
                using (var font = new Font(FontFamily.GenericSansSerif, 12))
                {
                    g.DrawString(line1, font, Brushes.White, 10, 10);
                    g.DrawString(line2, font, Brushes.White, 10, 30);
                }
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>The device's photo (the picture the program shows of the device): a camera body with its name under it.</summary>
        private byte[] Photo()
        {
            lock (s_drawing)
            using (var bmp = new Bitmap(160, 120))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.WhiteSmoke);
                g.FillRectangle(Brushes.DimGray, 30, 25, 100, 50);
                g.FillEllipse(Brushes.Black, 60, 30, 40, 40);
                using (var font = new Font(FontFamily.GenericSansSerif, 9))
                    g.DrawString(m_device.Name, font, Brushes.Black, 10, 90);
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reads the multipart body and pushes progress messages (percent) while it arrives; a firmware file (part "file")
        /// or a display stamping bitmap (part "stampingbitmap", a BMP file, which the device keeps).
        /// </summary>
        private bool Upload(HttpListenerRequest req, out bool firmware)
        {
            m_device.Publish((uint)RcppCommands.FirmwareUploadConnected, 0, null);
            long total = req.ContentLength64;
            var body = new MemoryStream();
            var buffer = new byte[16 * 1024];
            int lastPercent = -1, n;
            while ((n = req.InputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                body.Write(buffer, 0, n);
                int percent = total > 0 ? (int)(body.Length * 99 / total) : 0;
                if (percent / 10 != lastPercent / 10)
                {
                    lastPercent = percent;
                    Progress(percent);
                }
            }
            byte[] file = FilePart(body.ToArray(), req.ContentType, "file", out _);
            byte[] bitmap = FilePart(body.ToArray(), req.ContentType, "stampingbitmap", out string bitmapName);
            firmware = bitmap == null;
            if (bitmap != null && bitmap.Length > 2 && bitmap[0] == 'B' && bitmap[1] == 'M')
            {
                Progress(100);
                Log("stamping bitmap " + bitmapName + " stored (" + bitmap.Length + " bytes)");
                return true;
            }
            // The content is not checked as firmware: any non-empty part "file" succeeds, and only
            // an optional FWHD header changes the reported software version.
            if (file == null || file.Length == 0)
            {
                Progress(101);
                m_device.Publish((uint)RcppCommands.FirmwareUploadFailed, 0, null);
                return false;
            }
            // a file in the program's firmware format (header "FWHD", FirmwareFileRcpp) gives the software version the
            // device reports after the reboot: the header's 4 version bytes as 8 hex digits
            if (file.Length >= 12 && Encoding.ASCII.GetString(file, 0, 4) == "FWHD")
                m_device.StoreValue((uint)OpCode.DeviceSoftwareVersion, Encoding.UTF8.GetBytes(BitConverter.ToString(file, 8, 4).Replace("-", "") + "\0"));
            Progress(100);
            m_device.Publish((uint)RcppCommands.FirmwareUploadSucceeded, 0, null);
            Log("upload of " + file.Length + " bytes");
            return true;
        }

        private void Progress(int percent)
        {
            m_device.Publish((uint)RcppCommands.ConfUploadProgressUpdate, 0, StandInDevice.BigEndian((ulong)percent, 4));
        }

        /// <summary>
        /// Stores the multipart part "file": a BannerNN.jpg as that banner's picture, a PEM certificate in the device's
        /// certificate list, labelled by its file name.
        /// </summary>
        private bool StoreFile(HttpListenerRequest req)
        {
            var body = new MemoryStream();
            req.InputStream.CopyTo(body);
            byte[] file = FilePart(body.ToArray(), req.ContentType, "file", out string fileName);
            if (file != null && fileName != null && fileName.StartsWith("Banner") && fileName.EndsWith(".jpg"))
            {
                m_banners["/" + fileName.ToLowerInvariant()] = file;
                Console.WriteLine("{0}: {1} stored", m_device.Name, fileName);
                return true;
            }
            if (file == null || !Encoding.ASCII.GetString(file).Contains("-----BEGIN CERTIFICATE-----")) return false;
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(file);
            m_device.AddCertificate(fileName ?? "certificate", cert.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false));
            return true;
        }

        /// <summary>
        /// ONVIF device and media services (SOAP 1.2): GetServices (these two), GetSystemDateAndTime (the clock),
        /// GetDeviceInformation and the media GetProfiles from the device's values; other operations answer a fault.
        /// </summary>
        private void Onvif(HttpListenerRequest req, HttpListenerResponse resp)
        {
            var soap = new System.Xml.XmlDocument();
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) soap.LoadXml(reader.ReadToEnd());
            var op = soap.GetElementsByTagName("Body", "http://www.w3.org/2003/05/soap-envelope")[0]?.FirstChild;
            string body;
            string root = "http://127.0.0.1:" + m_device.HttpPort + "/onvif/";
            if (op?.LocalName == "GetServices")
            {
                // The request's IncludeCapability flag is not read, so the answer never holds the
                // capabilities ONVIF returns when that flag is true.
                body = "<tds:GetServicesResponse>" + OnvifService("http://www.onvif.org/ver10/device/wsdl", root + "device_service") +
                    OnvifService("http://www.onvif.org/ver10/media/wsdl", root + "media_service") + "</tds:GetServicesResponse>";
            }
            else if (op?.LocalName == "GetSystemDateAndTime")
            {
                DateTime now = DateTime.UtcNow;
                // The clock is always reported as manually set UTC with no daylight saving,
                // whatever the request or the device's settings.
                body = "<tds:GetSystemDateAndTimeResponse><tds:SystemDateAndTime><tt:DateTimeType>Manual</tt:DateTimeType><tt:DaylightSavings>false</tt:DaylightSavings>" +
                    "<tt:TimeZone><tt:TZ>UTC0</tt:TZ></tt:TimeZone><tt:UTCDateTime><tt:Time><tt:Hour>" + now.Hour + "</tt:Hour><tt:Minute>" + now.Minute +
                    "</tt:Minute><tt:Second>" + now.Second + "</tt:Second></tt:Time><tt:Date><tt:Year>" + now.Year + "</tt:Year><tt:Month>" + now.Month +
                    "</tt:Month><tt:Day>" + now.Day + "</tt:Day></tt:Date></tt:UTCDateTime></tds:SystemDateAndTime></tds:GetSystemDateAndTimeResponse>";
            }
            else if (op?.LocalName == "GetProfiles" && op.NamespaceURI == "http://www.onvif.org/ver10/media/wsdl")
            {
                // one media profile per video input the device names (VideoInputName, num = input)
                var profiles = new StringBuilder("<trt:GetProfilesResponse>");
                string name;
                // Each profile holds only a video source configuration, with no encoder
                // configuration.
                for (ushort num = 1; (name = m_device.GetString((uint)OpCode.VideoInputName, num)) != null; num++)
                    profiles.AppendFormat("<trt:Profiles token=\"Profile_{0}\" fixed=\"true\"><tt:Name>Profile {0}</tt:Name><tt:VideoSourceConfiguration token=\"VideoSource_{0}\">" +
                        "<tt:Name>{1}</tt:Name><tt:UseCount>1</tt:UseCount><tt:SourceToken>VideoSource_{0}</tt:SourceToken></tt:VideoSourceConfiguration></trt:Profiles>",
                        num, StandInDevice.SecurityElementEscape(name));
                body = profiles.Append("</trt:GetProfilesResponse>").ToString();
            }
            else if (op?.LocalName == "GetDeviceInformation")
            {
                body = "<tds:GetDeviceInformationResponse><tds:Manufacturer>" + StandInDevice.SecurityElementEscape(m_device.Setting("manufacturer", "Stand-in")) +
                    "</tds:Manufacturer><tds:Model>" + StandInDevice.SecurityElementEscape(m_device.Setting("model", m_device.Name)) +
                    "</tds:Model><tds:FirmwareVersion>" + m_device.GetString((uint)OpCode.DeviceSoftwareVersion) + "</tds:FirmwareVersion><tds:SerialNumber>" +
                    m_device.Setting("serial") + "</tds:SerialNumber><tds:HardwareId>" + m_device.GetString((uint)OpCode.DeviceHardwareVersion) +
                    "</tds:HardwareId></tds:GetDeviceInformationResponse>";
            }
            else
            {
                resp.StatusCode = 500;
                // Every operation not handled above gets this fault, including GetCapabilities,
                // which ONVIF devices must support.
                body = "<s:Fault><s:Code><s:Value>s:Receiver</s:Value><s:Subcode><s:Value>ter:ActionNotSupported</s:Value></s:Subcode></s:Code>" +
                    "<s:Reason><s:Text xml:lang=\"en\">" + (op?.LocalName ?? "no operation") + " is not supported</s:Text></s:Reason></s:Fault>";
            }
            Send(resp, "application/soap+xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><s:Envelope " +
                "xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\" " +
                "xmlns:trt=\"http://www.onvif.org/ver10/media/wsdl\" xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:ter=\"http://www.onvif.org/ver10/error\"><s:Body>" + body + "</s:Body></s:Envelope>"));
        }

        /// <summary>A service of GetServices: its namespace, address and version.</summary>
        private static string OnvifService(string ns, string address)
        {
            return "<tds:Service><tds:Namespace>" + ns + "</tds:Namespace><tds:XAddr>" + address +
                "</tds:XAddr><tds:Version><tt:Major>2</tt:Major><tt:Minor>60</tt:Minor></tds:Version></tds:Service>";
        }

        /// <summary>Writes what the device did to the console and keeps it for the maintenance log.</summary>
        private void Log(string text)
        {
            Console.WriteLine("{0}: {1}", m_device.Name, text);
            lock (m_log) m_log.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text);
        }

        /// <summary>The maintenance log: a ZIP file holding maintenance_log.txt (the device, its versions and what it did).</summary>
        private byte[] MaintenanceLog()
        {
            var text = new StringBuilder();
            text.AppendLine("device: " + m_device.Name).AppendLine("software version: " + m_device.GetString((uint)OpCode.DeviceSoftwareVersion))
                .AppendLine("hardware version: " + m_device.GetString((uint)OpCode.DeviceHardwareVersion)).AppendLine("serial number: " + m_device.Setting("serial"));
            lock (m_log) m_log.ForEach(l => text.AppendLine(l));
            using (var ms = new MemoryStream())
            {
                using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("maintenance_log.txt").Open()))
                    writer.Write(text.ToString());
                return ms.ToArray();
            }
        }

        /// <summary>The content of the part of that name of a multipart/form-data body, and its file name.</summary>
        private static byte[] FilePart(byte[] body, string contentType, string name, out string fileName)
        {
            fileName = null;
            int bi = contentType?.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) ?? -1;
            if (bi < 0) return null;
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(bi + 9).Trim('"'));
            int pos = 0;
            while ((pos = IndexOf(body, boundary, pos)) >= 0)
            {
                int headerStart = pos + boundary.Length + 2;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (headerEnd < 0) return null;
                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                int dataStart = headerEnd + 4;
                int next = IndexOf(body, boundary, dataStart);
                if (next < 0) return null;
                if (headers.IndexOf("name=\"" + name + "\"", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    int fi = headers.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
                    if (fi >= 0) fileName = headers.Substring(fi + 10, headers.IndexOf('"', fi + 10) - fi - 10);
                    var data = new byte[Math.Max(0, next - 2 - dataStart)];
                    Array.Copy(body, dataStart, data, 0, data.Length);
                    return data;
                }
                pos = next;
            }
            return null;
        }

        private static int IndexOf(byte[] hay, byte[] needle, int start)
        {
            for (int i = Math.Max(0, start); i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
