// Stand-in for the product's messaging server and web content (part of StandInServer, see Server.cs): the dialog
// API calls POST /1.1/{session}/dialog/clientinfo, restrictedfeature and getaction, answered from data.json's
// "messaging" block (the update block with its dialogs and web panels, the restricted-feature answer, the action
// list) and the request; the pages they name (/messaging/...), the survey page (/survey), which lists the
// parameters it received, a small image for each /static/... name data.json gives (and for captchas), and a
// small media file for each episode and TV station address on this server (/media/, /download/, /live/).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    public partial class StandInServer
    {
        /// <summary>Digits 0-9 in a 3x5 pixel font, row by row, for the captcha images.</summary>
        private static readonly string[] Digits = { "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001",
            "111100111001111", "111100111101111", "111001001001001", "111101111101111", "111101111001111" };

        /// <summary>The reply to a path outside the view server's session paths, or null when the path is not one of these.</summary>
        private object Messaging(Req r, string path)
        {
            Match m;
            if ((m = Regex.Match(path, "^/+static/(.+)$")).Success)
                return Image(m.Groups[1].Value);
            if (Regex.IsMatch(path, "^/(media|download|live)/"))
                return Media(path);
            if (path == "/survey")
                return Page("text/html", "<!DOCTYPE html><html><head><title>Survey</title></head><body><h1>Survey</h1><p>Parameters received:</p><table>"
                    + string.Join("", r.Query.AllKeys.Where(k => k != null).Select(k => "<tr><td>" + SecurityElement.Escape(k) + "</td><td>" + SecurityElement.Escape(r.Query[k]) + "</td></tr>")) + "</table></body></html>");
            if ((m = Regex.Match(path, "^/messaging/(.+)$")).Success)
            {
                string page = (string)data["messaging"]["pages"][m.Groups[1].Value] ?? throw new Fail(404, 2, "no page: " + path);
                return Page(path.EndsWith(".xml") ? "text/xml" : "text/html", page.Replace("{base}", BaseUrl.TrimEnd('/')));
            }
            if ((m = Regex.Match(path, "^/1\\.1/([^/]+)/dialog/(\\w+)$")).Success)
            {
                if (!sessions.ContainsKey(m.Groups[1].Value)) throw new Fail(401, 7, "unknown session");
                return Absolute(Dialog(r, m.Groups[2].Value));
            }
            return null;
        }

        private JToken Dialog(Req r, string call)
        {
            var messaging = data["messaging"];
            switch (call)
            {
                case "clientinfo":
                    // the update only for an older version, the closing dialog only when the program ends (reason shutdownOfTormera)
                    var block = new JObject();
                    Version mine, latest;
                    if (Version.TryParse((string)r.Body["tormera_version"], out mine) && Version.TryParse((string)messaging["latestVersion"], out latest) && mine < latest)
                        block["Update"] = messaging["update"];
                    block["Buynow"] = messaging["buynow"];
                    if ((((int?)r.Body["reason"] ?? 0) & 2) != 0)
                        block["AdditionalDlg"] = messaging["additional"];
                    block["ContextMenu"] = messaging["contextMenu"];
                    block["FooterInfo"] = messaging["footer"];
                    block["AppAdInfo"] = messaging["appAd"];
                    block["DashboardInfo"] = messaging["dashboard"];
                    return block;
                case "restrictedfeature":
                    var dialog = messaging["restrictedFeature"].DeepClone();
                    dialog["General"]["caption"] = ((string)dialog["General"]["caption"]).Replace("{featurename}", (string)r.Body["featurename"]);
                    return new JObject { ["Buynow"] = new JObject { ["DialogDescription"] = dialog } };
                case "getaction":
                    string uid = (string)r.Body.SelectToken("ActionID.uid") ?? "";
                    return messaging["actions"][uid] ?? throw new Fail(404, 2, "unknown action: " + uid);
                default:
                    throw new Fail(404, -1, "unsupported operation: " + call);
            }
        }

        /// <summary>A copy whose addresses "{base}/..." lead to this server.</summary>
        private JToken Absolute(JToken reply)
        {
            var copy = reply.DeepClone();
            foreach (var value in Tree(copy).OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
                value.Value = ((string)value).Replace("{base}", BaseUrl.TrimEnd('/'));
            return copy;
        }

        private static Content Page(string type, string text)
        {
            return new Content { Type = type + "; charset=utf-8", Bytes = Encoding.UTF8.GetBytes(text) };
        }

        /// <summary>A small image: a captcha shows its number, an image data.json names is a square of a colour of its own; others 404.</summary>
        private object Image(string name)
        {
            var captcha = Regex.Match(name, "^captcha/(\\d+)\\.png$");
            if (captcha.Success && captchas.ContainsValue(captcha.Groups[1].Value))
            {
                string number = captcha.Groups[1].Value;
                return new Content { Type = "image/png", Bytes = Png((number.Length * 4 + 1) * 4, 28, (x, y) =>
                {
                    int cell = x / 4 - 1, row = y / 4 - 1, digit = cell / 4, column = cell % 4;
                    bool ink = cell >= 0 && digit < number.Length && column < 3 && row >= 0 && row < 5 && Digits[number[digit] - '0'][row * 3 + column] == '1';
                    return ink ? 0x000000 : 0xFFFFFF;
                }) };
            }
            if (!data.Descendants().OfType<JValue>().Any(v => v.Type == JTokenType.String && (string)v == "/static/" + name))
                throw new Fail(404, 2, "no image: /static/" + name);
            int colour = name.Aggregate(17, (h, c) => h * 31 + c) & 0xFFFFFF;
            return new Content { Type = "image/png", Bytes = Png(16, 16, (x, y) => colour) };
        }

        /// <summary>
        /// The media at an episode's or TV station's address on this server (its url or downloadUrl in data.json): a
        /// file of its type that holds no sound or picture, an MP3 frame of silence or an MP4 file type box; others 404.
        /// </summary>
        private object Media(string path)
        {
            if (!data["episodes"].Concat(data["tvprograms"]).Any(i => (string)i["url"] == path || (string)i["downloadUrl"] == path))
                throw new Fail(404, 2, "no media: " + path);
            if (path.EndsWith(".mp3"))
                return new Content { Type = "audio/mpeg", Bytes = new byte[] { 0xFF, 0xFB, 0x90, 0x44 }.Concat(new byte[413]).ToArray() };
            return new Content { Type = "video/mp4", Bytes = BigEndian(20).Concat(Encoding.ASCII.GetBytes("ftypisom")).Concat(BigEndian(0x200)).Concat(Encoding.ASCII.GetBytes("isom")).ToArray() };
        }

        /// <summary>An RGB PNG of the pixels rgb(x, y) gives (0xRRGGBB).</summary>
        private static byte[] Png(int width, int height, Func<int, int, int> rgb)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    int c = rgb(x, y);
                    raw.Write(new[] { (byte)(c >> 16), (byte)(c >> 8), (byte)c }, 0, 3);
                }
            }
            var zlib = new MemoryStream();
            zlib.Write(new byte[] { 0x78, 0x01 }, 0, 2);
            using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
                deflate.Write(raw.ToArray(), 0, (int)raw.Length);
            uint a = 1, b = 0;
            foreach (byte x in raw.ToArray())
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            zlib.Write(BigEndian((int)(b << 16 | a)), 0, 4);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", zlib.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] body)
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            png.Write(BigEndian(body.Length), 0, 4);
            png.Write(typed, 0, typed.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in typed)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian((int)~crc), 0, 4);
        }

        private static byte[] BigEndian(int n)
        {
            return new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n };
        }
    }
}
