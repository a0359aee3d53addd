// Stand-in for Rebex (not to be had here): the POP3 server of Rebex.Net.POP3.Server as VELMERIX's
// engine uses it. No served package has one, so this is a small TcpListener server (RFC 1939:
// USER, PASS, STAT, LIST, UIDL, RETR, DELE, NOOP, RSET, QUIT) that asks the program, through
// events, for the login check, the mailbox listing, each message and each deletion.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Rebex.Net.POP3.Server
{
    /// <summary>
    /// Serves POP3 to clients on this machine. POP3_Server listens on the loopback address at Port
    /// and starts a background thread for each accepted connection, where a POP3_Session reads
    /// command lines until QUIT or the end of the stream. Before login, only USER, PASS, NOOP and
    /// QUIT are accepted. At PASS the session raises AuthUser and, if Validated was set,
    /// GetMessgesList, whose filled listing becomes that session's mailbox. RETR asks GetMessage
    /// for the bytes and sends them dot-stuffed; DELE and RSET only set or clear marks, and QUIT
    /// raises DeleteMessage for each marked message. An exception from a handler is sent as a
    /// one-line -ERR reply, and each session ends by closing its socket and raising SessionEnd.
    /// </summary>
    public delegate void AuthUserEventHandler(object sender, AuthUser_EventArgs e);
    public delegate void GetMessagesInfoHandler(object sender, GetMessagesInfo_EventArgs e);
    public delegate void GetMessageHandler(object sender, GetMessage_EventArgs e);
    public delegate void DeleteMessageHandler(object sender, DeleteMessage_EventArgs e);

    /// <summary>Raised at PASS: set Validated to accept the login.</summary>
    public class AuthUser_EventArgs : EventArgs
    {
        internal AuthUser_EventArgs(string userName, string password) { UserName = userName; PasswData = password; }
        public string UserName { get; }
        public string PasswData { get; }
        public bool Validated { get; set; }
    }

    /// <summary>One message of the mailbox; MessageNr is the client's 1-based number.</summary>
    public class POP3_Message
    {
        internal POP3_Message(int nr, string id, int size) { MessageNr = nr; Id = id; Size = size; }
        public int MessageNr { get; }
        internal string Id { get; }
        internal int Size { get; }
        internal bool Deleted;
    }

    /// <summary>The mailbox listing the program fills after a login.</summary>
    public class POP3_Messages
    {
        internal readonly List<POP3_Message> Items = new List<POP3_Message>();
        /// <summary>Adds a message with its unique id (UIDL) and size in bytes (LIST, STAT).</summary>
        public void AddMessage(string id, int size) => Items.Add(new POP3_Message(Items.Count + 1, id, size));
    }

    /// <summary>Raised once after a successful login to list the mailbox.</summary>
    public class GetMessagesInfo_EventArgs : EventArgs
    {
        internal GetMessagesInfo_EventArgs(string userName) { UserName = userName; Messages = new POP3_Messages(); }
        /// <summary>The mailbox: the name the user logged in with.</summary>
        public string Mailbox => UserName;
        public string UserName { get; }
        public POP3_Messages Messages { get; }
    }

    /// <summary>Raised at RETR: set MessageData to the whole message.</summary>
    public class GetMessage_EventArgs : EventArgs
    {
        internal GetMessage_EventArgs(POP3_Message message, string userName) { Message = message; UserName = userName; }
        public POP3_Message Message { get; }
        public string UserName { get; }
        public byte[] MessageData { get; set; }
    }

    /// <summary>Raised at QUIT for each message the client marked with DELE.</summary>
    public class DeleteMessage_EventArgs : EventArgs
    {
        internal DeleteMessage_EventArgs(POP3_Message message, string userName) { Message = message; UserName = userName; }
        public POP3_Message Message { get; }
        public string UserName { get; }
    }

    /// <summary>One client connection; the sender of SessionEnd and of the other events.</summary>
    public class POP3_Session
    {
        readonly POP3_Server _server;
        readonly TcpClient _client;
        Stream _stream;
        List<POP3_Message> _messages; // null until logged in

        internal POP3_Session(POP3_Server server, TcpClient client) { _server = server; _client = client; }

        /// <summary>The user name given with USER ("" before it).</summary>
        public string UserName { get; private set; } = "";

        internal void Close() { try { _client.Close(); } catch (Exception) { } }

        internal void Run()
        {
            try
            {
                _client.ReceiveTimeout = 10 * 60 * 1000;
                _stream = _client.GetStream();
                var reader = new StreamReader(_stream, new UTF8Encoding(false));
                Reply("+OK POP3 server ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (!Command(line)) break;
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            finally
            {
                Close();
                _server.Ended(this);
            }
        }

        void Reply(string text)
        {
            var b = Encoding.UTF8.GetBytes(text + "\r\n");
            _stream.Write(b, 0, b.Length);
        }

        static string Error(Exception e) => "-ERR " + e.Message.Replace("\r", " ").Replace("\n", " ");

        // Returns false when the session is over.
        bool Command(string line)
        {
            int sp = line.IndexOf(' ');
            string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant();
            string arg = sp < 0 ? "" : line.Substring(sp + 1);

            if (cmd == "QUIT") { Quit(); return false; }
            if (cmd == "NOOP") { Reply("+OK"); return true; }

            if (_messages == null)
            {
                switch (cmd)
                {
                    case "USER": UserName = arg.Trim(); Reply("+OK"); break;
                    case "PASS": Pass(arg); break;
                    default: Reply("-ERR command not valid before login"); break;
                }
                return true;
            }

            var live = _messages.Where(m => !m.Deleted).ToList();
            switch (cmd)
            {
                case "STAT": Reply("+OK " + live.Count + " " + live.Sum(m => (long)m.Size)); break;
                case "LIST": Listing(arg, live, m => m.Size.ToString()); break;
                case "UIDL": Listing(arg, live, m => m.Id); break;
                case "RETR": Retr(arg); break;
                case "DELE":
                    var d = Find(arg);
                    if (d == null) Reply("-ERR no such message");
                    else { d.Deleted = true; Reply("+OK message " + d.MessageNr + " deleted"); }
                    break;
                case "RSET": _messages.ForEach(m => m.Deleted = false); Reply("+OK"); break;
                default: Reply("-ERR unknown command"); break;
            }
            return true;
        }

        POP3_Message Find(string arg) =>
            int.TryParse(arg.Trim(), out int nr) ? _messages.FirstOrDefault(m => m.MessageNr == nr && !m.Deleted) : null;

        void Pass(string password)
        {
            if (UserName == "") { Reply("-ERR USER first"); return; }
            try
            {
                var auth = new AuthUser_EventArgs(UserName, password);
                _server.Raise(this, auth);
                if (!auth.Validated) { Reply("-ERR invalid user name or password"); return; }
                var list = new GetMessagesInfo_EventArgs(UserName);
                _server.Raise(this, list);
                _messages = list.Messages.Items;
                Reply("+OK " + _messages.Count + " messages");
            }
            catch (Exception e) { Reply(Error(e)); }
        }

        void Listing(string arg, List<POP3_Message> live, Func<POP3_Message, string> value)
        {
            if (arg.Trim() != "")
            {
                var m = Find(arg);
                Reply(m == null ? "-ERR no such message" : "+OK " + m.MessageNr + " " + value(m));
                return;
            }
            var sb = new StringBuilder("+OK " + live.Count + " messages\r\n");
            foreach (var m in live) sb.Append(m.MessageNr).Append(' ').Append(value(m)).Append("\r\n");
            sb.Append('.');
            Reply(sb.ToString());
        }

        void Retr(string arg)
        {
            var m = Find(arg);
            if (m == null) { Reply("-ERR no such message"); return; }
            byte[] data;
            try
            {
                var e = new GetMessage_EventArgs(m, UserName);
                _server.Raise(this, e);
                data = e.MessageData;
            }
            catch (Exception e) { Reply(Error(e)); return; }
            if (data == null) { Reply("-ERR message not available"); return; }
            Reply("+OK " + data.Length + " octets");
            var body = DotStuff(data);
            _stream.Write(body, 0, body.Length);
        }

        // The message as POP3 sends it: CRLF lines, a leading "." doubled, then "." alone.
        static byte[] DotStuff(byte[] data)
        {
            var o = new MemoryStream(data.Length + 64);
            bool lineStart = true;
            for (int i = 0; i < data.Length; i++)
            {
                byte b = data[i];
                if (lineStart && b == (byte)'.') o.WriteByte((byte)'.');
                if (b == (byte)'\n' && (i == 0 || data[i - 1] != (byte)'\r')) o.WriteByte((byte)'\r');
                o.WriteByte(b);
                lineStart = b == (byte)'\n';
            }
            if (!lineStart) { o.WriteByte((byte)'\r'); o.WriteByte((byte)'\n'); }
            o.WriteByte((byte)'.'); o.WriteByte((byte)'\r'); o.WriteByte((byte)'\n');
            return o.ToArray();
        }

        // QUIT after login ends the transaction: the marked messages are deleted now.
        void Quit()
        {
            bool allDeleted = true;
            if (_messages != null)
            {
                foreach (var m in _messages.Where(x => x.Deleted))
                {
                    try { _server.Raise(this, new DeleteMessage_EventArgs(m, UserName)); }
                    catch (Exception) { allDeleted = false; }
                }
            }
            Reply(allDeleted ? "+OK bye" : "-ERR some deleted messages not removed");
        }
    }

    /// <summary>The POP3 server. Setting Enabled starts (true) or stops (false) listening on Port at
    /// 127.0.0.1: the mail client it serves runs on this machine.</summary>
    public class POP3_Server : IDisposable
    {
        TcpListener _listener;
        readonly List<POP3_Session> _sessions = new List<POP3_Session>();

        public int Port { get; set; } = 110;

        public event AuthUserEventHandler AuthUser;
        public event GetMessagesInfoHandler GetMessgesList;
        public event GetMessageHandler GetMessage;
        public event DeleteMessageHandler DeleteMessage;
        public event EventHandler SessionEnd;

        public bool Enabled
        {
            get => _listener != null;
            set { if (value) Start(); else Stop(); }
        }

        void Start()
        {
            if (_listener != null) return;
            var l = new TcpListener(IPAddress.Loopback, Port);
            l.Start();
            _listener = l;
            new Thread(() => Accept(l)) { IsBackground = true, Name = "POP3 server " + Port }.Start();
        }

        void Stop()
        {
            var l = _listener;
            _listener = null;
            l?.Stop();
            lock (_sessions) foreach (var s in _sessions.ToList()) s.Close();
        }

        void Accept(TcpListener l)
        {
            while (true)
            {
                TcpClient c;
                try { c = l.AcceptTcpClient(); }
                catch (Exception) { return; } // stopped
                var s = new POP3_Session(this, c);
                lock (_sessions) _sessions.Add(s);
                new Thread(s.Run) { IsBackground = true, Name = "POP3 session" }.Start();
            }
        }

        internal void Raise(POP3_Session s, AuthUser_EventArgs e) => AuthUser?.Invoke(s, e);
        internal void Raise(POP3_Session s, GetMessagesInfo_EventArgs e) => GetMessgesList?.Invoke(s, e);
        internal void Raise(POP3_Session s, GetMessage_EventArgs e) => GetMessage?.Invoke(s, e);
        internal void Raise(POP3_Session s, DeleteMessage_EventArgs e) => DeleteMessage?.Invoke(s, e);

        internal void Ended(POP3_Session s)
        {
            lock (_sessions) _sessions.Remove(s);
            try { SessionEnd?.Invoke(s, EventArgs.Empty); } catch (Exception) { }
        }

        public void Dispose() => Stop();
    }
}
