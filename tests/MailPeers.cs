/*
 * Runs in-process mail servers for the tests on a loopback port that the system picks. MailPeer
 * owns the listener: its constructor starts an accept loop on a background thread and gives each
 * connection its own background thread. That thread wraps the socket in an ASCII reader and a
 * writer with CRLF line ends and hands both to the subclass's Session. Pop3Peer speaks enough POP3
 * to log in, list, retrieve and delete, applying deletions only at QUIT, and SmtpPeer records each
 * envelope and message it accepts. Tests connect through Port and inspect Messages or Mails, which
 * sessions change under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// The user's provider, played on 127.0.0.1 for the tests: a POP3 mailbox and an SMTP server.
public abstract class MailPeer : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port, so peers in different tests don't collide; Port
    /// reads the chosen one from the started listener.
    /// </summary>
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

    protected MailPeer()
    {
        // The listener is started here, before any test reads Port, because a port-0 endpoint only
        // carries its real port once started.
        listener.Start();
        new Thread(() =>
        {
            // Each client is served on its own thread so a stalled session doesn't block the next
            // accept; background threads don't keep the test process alive.
            try { while (true) { TcpClient c = listener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } }
            catch (Exception) { } // the listener stopped (mono may throw other than SocketException)
        }) { IsBackground = true }.Start();
    }

    private void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream s = client.GetStream())
        {
            StreamReader r = new StreamReader(s, Encoding.ASCII);
            // AutoFlush sends each reply line at once; without it the client would wait on a reply
            // still held in the buffer.
            StreamWriter w = new StreamWriter(s, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            // Any fault ends this session only: an exception left on a peer thread would end the test run.
            try { Session(r, w); } catch (Exception) { }
        }
    }

    protected abstract void Session(StreamReader r, StreamWriter w);

    /// <summary>
    /// Stopping the listener makes AcceptTcpClient throw, which ends the accept loop; sessions
    /// already running go on until their client closes.
    /// </summary>
    public void Dispose() { listener.Stop(); }
}

public class Pop3Peer : MailPeer
{
    /// <summary>
    /// Messages is shared by session threads and the test, so sessions change it only inside lock
    /// (Messages); message number k is the entry at index k - 1.
    /// </summary>
    public readonly List<string> Messages = new List<string>();
    public bool RefuseDelete; // a mailbox that refuses DELE, as a read-only or locked one does
    private readonly string user, pass;

    public Pop3Peer(string user, string pass, params string[] messages)
    {
        this.user = user; this.pass = pass; Messages.AddRange(messages);
    }

    protected override void Session(StreamReader r, StreamWriter w)
    {
        w.WriteLine("+OK provider ready");
        // Login and deletion marks belong to one session, so each new connection starts logged out
        // with nothing marked.
        string u = null; bool logged = false;
        HashSet<int> deleted = new HashSet<int>();
        string line;
        while ((line = r.ReadLine()) != null)
        {
            string[] p = line.Split(' ');
            string cmd = p[0].ToUpperInvariant();
            // n is the first argument as a number, or 0 when it is missing or not numeric; LIST
            // and UIDL treat 0 as "all messages".
            int n = p.Length > 1 && int.TryParse(p[1], out n) ? n : 0;
            lock (Messages)
            {
                if (cmd == "USER") { u = p[1]; w.WriteLine("+OK"); }
                else if (cmd == "PASS") { logged = u == user && line.Substring(5) == pass; w.WriteLine(logged ? "+OK logged in" : "-ERR invalid user name or password"); }
                else if (cmd == "QUIT")
                {
                    // Marked messages are removed from the highest number down so removals don't
                    // shift the indexes still to go; with two messages and 1 marked, i=2 is kept
                    // and i=1 removes index 0, leaving the second.
                    for (int i = Messages.Count; i >= 1; i--) if (deleted.Contains(i)) Messages.RemoveAt(i - 1);
                    w.WriteLine("+OK bye"); return;
                }
                else if (!logged) w.WriteLine("-ERR not logged in");
                else if (cmd == "STAT") { int size = 0; foreach (string m in Messages) size += m.Length; w.WriteLine("+OK " + Messages.Count + " " + size); }
                else if (cmd == "LIST" || cmd == "UIDL")
                {
                    // With a number the reply is a single line, e.g. "+OK 2 uid2" for UIDL 2, and
                    // a marked message is still answered.
                    if (n > 0) { w.WriteLine("+OK " + n + " " + (cmd == "LIST" ? Messages[n - 1].Length.ToString() : "uid" + n)); continue; }
                    w.WriteLine("+OK");
                    // The multi-line listing leaves out marked messages and ends with a lone dot
                    // line.
                    for (int i = 1; i <= Messages.Count; i++) if (!deleted.Contains(i)) w.WriteLine(i + " " + (cmd == "LIST" ? Messages[i - 1].Length.ToString() : "uid" + i));
                    w.WriteLine(".");
                }
                else if (cmd == "RETR")
                {
                    w.WriteLine("+OK");
                    // The message's own last line break is the terminator's, not an extra empty line.
                    foreach (string l in Messages[n - 1].Replace("\r\n", "\n").TrimEnd('\n').Split('\n')) w.WriteLine(l.StartsWith(".") ? "." + l : l);
                    w.WriteLine(".");
                }
                else if (cmd == "DELE" && RefuseDelete) w.WriteLine("-ERR mailbox is read-only");
                else if (cmd == "DELE") { deleted.Add(n); w.WriteLine("+OK"); }
                else if (cmd == "RSET") { deleted.Clear(); w.WriteLine("+OK"); }
                else if (cmd == "NOOP") w.WriteLine("+OK");
                else w.WriteLine("-ERR unknown");
            }
        }
    }
}

public class SmtpPeer : MailPeer
{
    /// <summary>
    /// One transaction: the MAIL FROM address, each RCPT TO address in order, and the data with
    /// dot-stuffing undone and CRLF after every line.
    /// </summary>
    public class Received { public string From; public List<string> To = new List<string>(); public string Data; }
    public readonly List<Received> Mails = new List<Received>();

    protected override void Session(StreamReader r, StreamWriter w)
    {
        w.WriteLine("220 provider ESMTP");
        // One Received collects the envelope until DATA completes and a fresh one then starts, so
        // several mails can go over one connection.
        Received mail = new Received();
        string line;
        while ((line = r.ReadLine()) != null)
        {
            // Commands are recognised by their first four characters, so "MAIL FROM:<...>" and
            // "RCPT TO:<...>" match "MAIL" and "RCPT".
            string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
            // The multi-line EHLO reply advertises AUTH so the client authenticates; any AUTH line
            // is answered 235.
            if (cmd == "EHLO") { w.WriteLine("250-provider"); w.WriteLine("250 AUTH PLAIN LOGIN"); }
            else if (cmd == "HELO") w.WriteLine("250 provider");
            else if (cmd == "AUTH") w.WriteLine("235 ok");
            else if (cmd == "MAIL") { mail.From = Address(line); w.WriteLine("250 ok"); }
            else if (cmd == "RCPT") { mail.To.Add(Address(line)); w.WriteLine("250 ok"); }
            else if (cmd == "DATA")
            {
                w.WriteLine("354 go on");
                StringBuilder sb = new StringBuilder();
                while ((line = r.ReadLine()) != null && line != ".") sb.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                if (line == null) return; // cut off before the end of the data: nothing received
                mail.Data = sb.ToString();
                // Mails is locked because the test reads it from its own thread.
                lock (Mails) Mails.Add(mail);
                mail = new Received();
                w.WriteLine("250 queued");
            }
            else if (cmd == "QUIT") { w.WriteLine("221 bye"); return; }
            else w.WriteLine("250 ok");
        }
    }

    // The address of "MAIL FROM:<a@b> SIZE=.." or "RCPT TO: <a@b>", without the parameters after it.
    private static string Address(string line)
    {
        // For "RCPT TO: <a@b> NOTIFY=NEVER", arg is "<a@b> NOTIFY=NEVER" and the result is "a@b";
        // for "MAIL FROM:a@b SIZE=10" there are no brackets, so the first word "a@b" is returned.
        string arg = line.Substring(line.IndexOf(':') + 1).Trim();
        int lt = arg.IndexOf('<'), gt = arg.IndexOf('>');
        return lt >= 0 && gt > lt ? arg.Substring(lt + 1, gt - lt - 1) : arg.Split(' ')[0];
    }
}
