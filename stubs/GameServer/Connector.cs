// Stand-in of the game server's Pomelo connector, on 127.0.0.1: TCP, UTF-8, one JSON object a line,
// in the wire format that stubs/Plugins' PomeloClient speaks (handshake, request/response, notify,
// push, kick).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimpleJson;

namespace GameServer
{
    class Connector
    {
        readonly Server server;
        readonly TcpListener listener;
        readonly List<Session> sessions = new List<Session>();
        volatile bool stopped;
        public readonly int Port;

        public Connector(Server server, int port)
        {
            this.server = server;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "connector" }.Start();
        }

        void Accept()
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { break; }
                Session s = new Session(server, client);
                lock (sessions) sessions.Add(s);
                new Thread(() => { s.Run(); lock (sessions) sessions.Remove(s); }) { IsBackground = true, Name = "session" }.Start();
            }
        }

        public void Stop()
        {
            stopped = true;
            listener.Stop();
            List<Session> all;
            lock (sessions) all = new List<Session>(sessions);
            foreach (Session s in all) s.Close();
        }
    }

    /// <summary>One client connection: reads its lines, answers them, and sends pushes and the kick.</summary>
    class Session
    {
        readonly Server server;
        readonly TcpClient client;
        readonly StreamWriter writer;
        readonly object writeLock = new object();
        internal Account Account;
        bool closed;

        public Session(Server server, TcpClient client)
        {
            this.server = server;
            this.client = client;
            client.NoDelay = true;   // an answer and the pushes after it go out at once, in order
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
        }

        public void Run()
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    JsonObject msg = SimpleJson.SimpleJson.DeserializeObject(line) as JsonObject;
                    if (msg != null) OnMessage(msg);
                }
            }
            catch (Exception e)
            {
                if (!closed) Console.Error.WriteLine("[GameServer] connection: " + e.Message);
            }
            finally
            {
                Close();
            }
        }

        void OnMessage(JsonObject msg)
        {
            string type = Server.Str(msg, "type");
            // The handshake reply carries only the code, with no sys part, unlike a Pomelo server,
            // whose reply also gives the heartbeat interval; heartbeat messages are dropped by the
            // type check below, so this stub never times a client out.
            if (type == "handshake")
            {
                JsonObject hs = new JsonObject();
                hs["type"] = "handshake";
                hs["code"] = 200;
                Send(hs);
                return;
            }
            if (type != "request" && type != "notify") return;
            string route = Server.Str(msg, "route");
            object b;
            msg.TryGetValue("body", out b);
            List<Action> after = new List<Action>();
            JsonObject body;
            try
            {
                body = server.Handle(this, route, b as JsonObject, after);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[GameServer] " + route + ": " + e);
                body = Server.Fail(500, e.GetType().Name + ": " + e.Message);
            }
            if (type == "request")
            {
                JsonObject res = new JsonObject();
                res["type"] = "response";
                res["id"] = msg["id"];
                res["body"] = body;
                Send(res);
            }
            foreach (Action a in after) a();
        }

        public void Push(string route, JsonObject fields)
        {
            JsonObject body = new JsonObject();
            body["route"] = route;
            if (fields != null) foreach (var kv in fields) if (kv.Key != "route") body[kv.Key] = kv.Value;
            JsonObject msg = new JsonObject();
            msg["type"] = "push";
            msg["body"] = body;
            Send(msg);
        }

        public void Kick()
        {
            JsonObject msg = new JsonObject();
            msg["type"] = "kick";
            msg["body"] = new JsonObject { { "reason", "kick" } };
            Send(msg);
            Close();
        }

        void Send(JsonObject msg)
        {
            string text = SimpleJson.SimpleJson.SerializeObject(msg);
            lock (writeLock)
            {
                if (closed) return;
                try
                {
                    writer.Write(text);
                    writer.Write('\n');
                    writer.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Close()
        {
            lock (writeLock)
            {
                if (closed) return;
                closed = true;
                try { client.Close(); } catch (Exception) { }
            }
            server.Closed(this);
        }
    }
}
