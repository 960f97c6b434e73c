// Stand-in for the client's web service, for local runs and tests; not the real service.
// Usage: mono server.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStandIn
{
    class ResponseDelivery
    {
        public bool status;
        public int game;
        public bool duplicity;
        public string msg = "";
        public bool accept;
        public float drivenAccept;
        public int deliveryId;
        public int deliveryIdLocal;
    }

    static class Program
    {
        static readonly HashSet<int> uploaded = new HashSet<int>();
        static int nextDeliveryId = 1000;

        static void Main(string[] args)
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            string prefix = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                    try
                    {
                        Answer(context.Response, 500, "text/plain", "");
                    }
                    catch (Exception)
                    {
                        // The connection is gone; nothing more to do.
                    }
                }
            }
        }

        static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string name = request.Url.AbsolutePath.TrimEnd('/').Split('/').Last();
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            switch (name)
            {
                case "delivery":
                    string json = JsonConvert.SerializeObject(Delivery(request.ContentType, body));
                    Answer(context.Response, 200, "application/json", json);
                    break;
                case "date":
                    Answer(context.Response, 200, "text/plain", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
                    break;
                case "cancel":
                case "dlc":
                    var values = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                    values.Add(request.QueryString);
                    var pairs = values.AllKeys.SelectMany(k => values.GetValues(k).Select(v => k + "=" + v));
                    Console.WriteLine(name + " " + string.Join("&", pairs));
                    Answer(context.Response, 200, "text/plain", "ok");
                    break;
                default:
                    Answer(context.Response, 404, "text/plain", "");
                    break;
            }
        }

        static ResponseDelivery Delivery(string contentType, byte[] body)
        {
            string fileName;
            string content;
            ReadFilePart(contentType, body, out fileName, out content);
            var response = new ResponseDelivery { status = true };
            int.TryParse(Path.GetFileNameWithoutExtension(fileName), out response.deliveryIdLocal);
            JObject file = null;
            try
            {
                file = JToken.Parse(content) as JObject;
            }
            catch (JsonException)
            {
            }
            if (file != null && file["data"]?.Type == JTokenType.String && file["trace"] is JArray trace)
            {
                response.accept = true;
                response.game = 1;
                response.duplicity = !uploaded.Add(response.deliveryIdLocal);
                response.deliveryId = nextDeliveryId++;
                response.drivenAccept = trace.Count > 0 ? (float?)trace.Last["w"] ?? 0 : 0;
            }
            else
            {
                response.msg = "Not a delivery file";
            }
            Console.WriteLine("delivery " + response.deliveryIdLocal + " accept=" + response.accept.ToString().ToLower()
                + " duplicity=" + response.duplicity.ToString().ToLower() + " deliveryId=" + response.deliveryId);
            return response;
        }

        // Finds the multipart part that carries a file and returns its file name and UTF-8 text.
        // Latin-1 maps every byte to one char, so string offsets equal byte offsets.
        static void ReadFilePart(string contentType, byte[] body, out string fileName, out string content)
        {
            fileName = "";
            content = "";
            string boundary = (contentType ?? "").Split(';').Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("boundary="));
            if (boundary == null)
            {
                return;
            }
            boundary = "--" + boundary.Substring("boundary=".Length).Trim('"');
            string raw = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            foreach (string part in raw.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                if (headerEnd < 0)
                {
                    continue;
                }
                string headers = part.Substring(0, headerEnd);
                int at = headers.IndexOf("filename=\"");
                if (at < 0)
                {
                    continue;
                }
                at += "filename=\"".Length;
                fileName = headers.Substring(at, headers.IndexOf('"', at) - at);
                string data = part.Substring(headerEnd + 4);
                if (data.EndsWith("\r\n"))
                {
                    data = data.Substring(0, data.Length - 2);
                }
                content = Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(data));
                return;
            }
        }

        static void Answer(HttpListenerResponse response, int code, string type, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = code;
            response.ContentType = type + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
