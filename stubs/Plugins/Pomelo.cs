// Stand-in of the Pomelo .NET client (Pomelo.DotNetClient.PomeloClient): a TCP client of the server
// stand-in (stubs/GameServer). Wire format: UTF-8, one JSON object a line, written with SimpleJson:
//   -> {"type":"handshake","user":...}            <- {"type":"handshake","code":200}   (connect callback)
//   -> {"type":"request","id":N,"route":..,"body":{..}}  <- {"type":"response","id":N,"body":{..}}
//   -> {"type":"notify","route":..,"body":{..}}   <- {"type":"push","body":{"route":..}}  (on "notify")
//   <- {"type":"kick","body":{"reason":"kick"}}, or the socket closes      (on "disconnect")
// Callbacks and handlers run on the client's reader thread, in the order the server's lines arrive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimpleJson;

namespace Pomelo.DotNetClient
{
    public class PomeloClient
    {
        static readonly Encoding Utf8 = new UTF8Encoding(false);

        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly object writeLock = new object();
        readonly Dictionary<int, Action<JsonObject>> pending = new Dictionary<int, Action<JsonObject>>();
        readonly Dictionary<string, List<Action<JsonObject>>> handlers = new Dictionary<string, List<Action<JsonObject>>>();
        int lastId;
        Action<JsonObject> handshakeCallback;
        Thread reader;
        volatile bool closed;      // disconnect() was called, or the server kicked/closed
        volatile bool closedByUs;  // disconnect() was called: no "disconnect" event for it

        /// <summary>Opens the TCP connection; a refused or unreachable server throws SocketException.</summary>
        public PomeloClient(string host, int port)
        {
            tcp = new TcpClient();
            tcp.NoDelay = true;
            tcp.Connect(host, port);
            stream = tcp.GetStream();
        }

        /// <summary>
        /// Starts the reader thread and sends the handshake with the user object (null allowed).
        /// cb gets the server's handshake answer, on the reader thread. The third argument of this
        /// local client variant (the game passes true) switches nothing in the stand-in.
        /// </summary>
        public void connect(JsonObject user, Action<JsonObject> cb, bool flag)
        {
            handshakeCallback = cb;
            reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Name = "PomeloClient reader";
            reader.Start();
            var msg = new JsonObject();
            msg["type"] = "handshake";
            msg["user"] = user;
            Send(msg);
        }

        /// <summary>Adds a handler: "notify" gets each push body, "disconnect" a kick's body or {"reason":"close"}.</summary>
        public void on(string eventName, Action<JsonObject> handler)
        {
            lock (handlers)
            {
                List<Action<JsonObject>> list;
                if (!handlers.TryGetValue(eventName, out list))
                    handlers[eventName] = list = new List<Action<JsonObject>>();
                list.Add(handler);
            }
        }

        public void request(string route, Action<JsonObject> cb)
        {
            request(route, new JsonObject(), cb);
        }

        /// <summary>Sends a request with a fresh id; cb gets the answer's body. A failed write throws SocketException.</summary>
        public void request(string route, JsonObject msg, Action<JsonObject> cb)
        {
            int id = Interlocked.Increment(ref lastId);
            lock (pending)
                pending[id] = cb;
            var req = new JsonObject();
            req["type"] = "request";
            req["id"] = id;
            req["route"] = route;
            req["body"] = msg ?? new JsonObject();
            try
            {
                Send(req);
            }
            catch
            {
                lock (pending)
                    pending.Remove(id);
                throw;
            }
        }

        /// <summary>Sends a message that gets no answer. A failed write throws SocketException.</summary>
        public void notify(string route, JsonObject msg)
        {
            var req = new JsonObject();
            req["type"] = "notify";
            req["route"] = route;
            req["body"] = msg ?? new JsonObject();
            Send(req);
        }

        /// <summary>Closes the connection. Pending requests get no answer and no "disconnect" event is raised.</summary>
        public void disconnect()
        {
            closedByUs = true;
            closed = true;
            try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            tcp.Close();
            lock (pending)
                pending.Clear();
        }

        void Send(JsonObject msg)
        {
            byte[] bytes = Utf8.GetBytes(msg.ToString() + "\n");
            lock (writeLock)
            {
                if (closed)
                    throw new SocketException((int)SocketError.NotConnected);
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
                catch (IOException e)
                {
                    throw e.InnerException as SocketException ?? new SocketException((int)SocketError.ConnectionReset);
                }
                catch (ObjectDisposedException)
                {
                    throw new SocketException((int)SocketError.NotConnected);
                }
            }
        }

        void ReadLoop()
        {
            bool kicked = false;
            try
            {
                var lines = new StreamReader(stream, Utf8);
                string line;
                while (!closedByUs && (line = lines.ReadLine()) != null)
                {
                    object parsed;
                    JsonObject msg = null;
                    if (SimpleJson.SimpleJson.TryDeserializeObject(line, out parsed))
                        msg = parsed as JsonObject;
                    if (msg == null)
                    {
                        if (line.Trim().Length > 0)
                            Console.Error.WriteLine("[PomeloClient] bad line from server: " + line);
                        continue;
                    }
                    string type = msg.ContainsKey("type") ? Convert.ToString(msg["type"]) : null;
                    JsonObject body = msg.ContainsKey("body") ? msg["body"] as JsonObject : null;
                    switch (type)
                    {
                        case "handshake":
                            var cb = handshakeCallback;
                            handshakeCallback = null;
                            if (cb != null)
                                Call(cb, msg);
                            break;
                        case "response":
                            int id = Convert.ToInt32(msg["id"]);
                            Action<JsonObject> done;
                            lock (pending)
                            {
                                if (pending.TryGetValue(id, out done))
                                    pending.Remove(id);
                            }
                            if (done != null)
                                Call(done, body);
                            break;
                        case "push":
                            Raise("notify", body);
                            break;
                        case "kick":
                            kicked = true;
                            closed = true;
                            Raise("disconnect", body);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                    Console.Error.WriteLine("[PomeloClient] reader stopped: " + e);
            }
            closed = true;
            try { tcp.Close(); } catch (Exception) { }
            if (!closedByUs && !kicked)
            {
                var reason = new JsonObject();
                reason["reason"] = "close";
                Raise("disconnect", reason);
            }
        }

        void Raise(string eventName, JsonObject body)
        {
            Action<JsonObject>[] list;
            lock (handlers)
            {
                List<Action<JsonObject>> l;
                if (!handlers.TryGetValue(eventName, out l))
                    return;
                list = l.ToArray();
            }
            foreach (var h in list)
                Call(h, body);
        }

        // An exception of a callback must not end the reader thread (nor the process): it is logged.
        static void Call(Action<JsonObject> cb, JsonObject arg)
        {
            try
            {
                cb(arg);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[PomeloClient] callback failed: " + e);
            }
        }
    }
}
