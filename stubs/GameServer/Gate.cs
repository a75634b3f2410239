// Stand-in of the game's HTTP gate, on 127.0.0.1: GET /game.check (version check and server list),
// POST /game.login (account login, answers the connector's host and port), and GET /pic/<path>, the
// picture host that ServerCfg.picUrl points at (the art is not in the tree: every picture is a blank
// 1x1 PNG). A small HTTP/1.1 server over TcpListener, one request a connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SimpleJson;

namespace GameServer
{
    class Gate
    {
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        readonly Server server;
        readonly TcpListener listener;
        volatile bool stopped;
        public readonly int Port;

        public Gate(Server server, int port)
        {
            this.server = server;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "gate" }.Start();
        }

        public void Stop()
        {
            stopped = true;
            listener.Stop();
        }

        void Accept()
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { break; }
                Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    string method, target;
                    Dictionary<string, string> headers;
                    byte[] body;
                    if (!ReadRequest(stream, out method, out target, out headers, out body)) return;
                    string path = target, query = string.Empty;
                    int q = target.IndexOf('?');
                    if (q >= 0) { path = target.Substring(0, q); query = target.Substring(q + 1); }

                    if (path == "/game.check")
                        Reply(stream, 200, "application/json", Json(server.Check(ParseForm(query))));
                    else if (path == "/game.login")
                    {
                        string type;
                        headers.TryGetValue("content-type", out type);
                        Dictionary<string, string> form = ParseBody(type, body);
                        foreach (var kv in ParseForm(query)) if (!form.ContainsKey(kv.Key)) form[kv.Key] = kv.Value;
                        Reply(stream, 200, "application/json", Json(server.Login(form)));
                    }
                    else if (path.StartsWith("/pic/") && method == "GET")
                        Reply(stream, 200, "image/png", BlankPng);
                    else
                        Reply(stream, 404, "text/plain", Encoding.UTF8.GetBytes("not found: " + path));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[GameServer] gate: " + e.Message);
                }
            }
        }

        static byte[] Json(JsonObject o)
        {
            return Encoding.UTF8.GetBytes(SimpleJson.SimpleJson.SerializeObject(o));
        }

        static void Reply(Stream s, int code, string type, byte[] body)
        {
            string head = "HTTP/1.1 " + code + (code == 200 ? " OK" : " Not Found") + "\r\n" +
                "Content-Type: " + type + (type.StartsWith("image") ? "" : "; charset=utf-8") + "\r\n" +
                "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            byte[] h = Encoding.ASCII.GetBytes(head);
            s.Write(h, 0, h.Length);
            s.Write(body, 0, body.Length);
            s.Flush();
        }

        /// <summary>Reads the request line, the headers and the body (Content-Length or chunked).</summary>
        static bool ReadRequest(Stream s, out string method, out string target, out Dictionary<string, string> headers, out byte[] body)
        {
            method = target = null;
            body = new byte[0];
            headers = new Dictionary<string, string>();
            string line = ReadLine(s);
            if (string.IsNullOrEmpty(line)) return false;
            string[] parts = line.Split(' ');
            if (parts.Length < 2) return false;
            method = parts[0];
            target = parts[1];
            while (!string.IsNullOrEmpty(line = ReadLine(s)))
            {
                int c = line.IndexOf(':');
                if (c > 0) headers[line.Substring(0, c).Trim().ToLowerInvariant()] = line.Substring(c + 1).Trim();
            }
            string v;
            if (headers.TryGetValue("expect", out v) && v.ToLowerInvariant() == "100-continue")
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                s.Write(cont, 0, cont.Length);
            }
            MemoryStream ms = new MemoryStream();
            if (headers.TryGetValue("transfer-encoding", out v) && v.ToLowerInvariant().Contains("chunked"))
            {
                int n;
                while ((n = Convert.ToInt32(ReadLine(s).Split(';')[0].Trim(), 16)) > 0)
                {
                    Copy(s, ms, n);
                    ReadLine(s);
                }
                while (!string.IsNullOrEmpty(ReadLine(s))) { }
            }
            else if (headers.TryGetValue("content-length", out v))
                Copy(s, ms, int.Parse(v));
            body = ms.ToArray();
            return true;
        }

        static void Copy(Stream s, Stream to, int n)
        {
            byte[] buf = new byte[8192];
            while (n > 0)
            {
                int r = s.Read(buf, 0, Math.Min(n, buf.Length));
                if (r <= 0) throw new EndOfStreamException();
                to.Write(buf, 0, r);
                n -= r;
            }
        }

        static string ReadLine(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) >= 0)
            {
                if (b == '\n') break;
                if (b != '\r') sb.Append((char)b);
            }
            return b < 0 && sb.Length == 0 ? null : sb.ToString();
        }

        static Dictionary<string, string> ParseForm(string text)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int e = pair.IndexOf('=');
                string k = e < 0 ? pair : pair.Substring(0, e);
                string v = e < 0 ? string.Empty : pair.Substring(e + 1);
                d[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
            }
            return d;
        }

        /// <summary>A form body: urlencoded, or multipart/form-data (text fields).</summary>
        static Dictionary<string, string> ParseBody(string type, byte[] body)
        {
            string text = Encoding.UTF8.GetString(body);
            int bi = type == null ? -1 : type.IndexOf("boundary=");
            if (bi < 0) return ParseForm(text);
            string boundary = "--" + type.Substring(bi + 9).Split(';')[0].Trim('"', ' ');
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int sep = part.IndexOf("\r\n\r\n");
                if (sep < 0) continue;
                string head = part.Substring(0, sep);
                int ni = head.IndexOf("name=\"");
                if (ni < 0) continue;
                string name = head.Substring(ni + 6, head.IndexOf('"', ni + 6) - ni - 6);
                string value = part.Substring(sep + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                d[name] = value;
            }
            return d;
        }
    }
}
