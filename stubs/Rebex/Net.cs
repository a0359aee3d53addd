// Stand-in for Rebex (not to be had here): the POP3 and SMTP clients of Rebex.Net as the project
// calls them, handed on to MailKit's Pop3Client and SmtpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Security;
using Rebex.Mail;

namespace Rebex.Net
{
    /// <summary>TLS settings: the name the server certificate must carry.</summary>
    public class TlsParameters
    {
        public string CommonName { get; set; }
    }

    public enum Pop3Security { Ssl }
    public enum Pop3Authentication { Plain }
    [Flags] public enum Pop3ListFields { Size = 1 }

    /// <summary>
    /// Connected: a session is open (before or after login) and idle; Busy: a command is running;
    /// Closed: no session. The other values are named by the code and never reported here.
    /// </summary>
    public enum Pop3State { Closed, Connected, Busy, Sending, Ready, Disconnecting, Reset, ResetFailed, Reseting }

    public class Pop3MessageInfo
    {
        internal Pop3MessageInfo(long length) { Length = length; }
        /// <summary>The message size in bytes, as the server's LIST gives it.</summary>
        public long Length { get; }
    }

    public class Pop3MessageCollection : System.Collections.ObjectModel.ReadOnlyCollection<Pop3MessageInfo>
    {
        internal Pop3MessageCollection(IList<Pop3MessageInfo> items) : base(items) { }
    }

    /// <summary>A POP3 client; message numbers are the server's 1-based numbers.</summary>
    public class Pop3 : IDisposable
    {
        readonly LastReply _reply = new LastReply();
        readonly Pop3Client _c;
        CancellationTokenSource _cts = new CancellationTokenSource();
        volatile bool _busy, _disposed;

        public Pop3() { _c = new Pop3Client(_reply); }

        public Pop3State State =>
            _disposed ? Pop3State.Closed : _busy ? Pop3State.Busy : _c.IsConnected ? Pop3State.Connected : Pop3State.Closed;

        T Run<T>(Func<CancellationToken, T> op)
        {
            _busy = true;
            try { return op(_cts.Token); }
            finally
            {
                _busy = false;
                if (_cts.IsCancellationRequested) _cts = new CancellationTokenSource();
            }
        }

        void Run(Action<CancellationToken> op) => Run<object>(t => { op(t); return null; });

        public void Connect(string host, int port) =>
            Run(t => _c.Connect(host, port, SecureSocketOptions.None, t));

        public void Connect(string host, int port, TlsParameters parameters, Pop3Security security)
        {
            Rebex.Security.Certificates.ServerCertificate.Check(_c, parameters);
            Run(t => _c.Connect(host, port, SecureSocketOptions.SslOnConnect, t));
        }

        /// <summary>Plain: USER/PASS. A refused login throws with the server's text.</summary>
        public void Login(string userName, string password, Pop3Authentication method)
        {
            _c.AuthenticationMechanisms.Clear();
            _c.Capabilities &= ~Pop3Capabilities.Apop;
            try { Run(t => _c.Authenticate(new NetworkCredential(userName, password), t)); }
            catch (AuthenticationException e) when (_reply.Line != null)
            {
                throw new AuthenticationException("Login refused: " + _reply.Line, e);
            }
        }

        public int GetMessageCount() => Run(t => _c.GetMessageCount(t));

        public long GetMailboxSize() => Run(t => { _c.GetMessageCount(t); return _c.Size; });

        public Pop3MessageInfo GetMessageInfo(int sequenceNumber, Pop3ListFields fields) =>
            new Pop3MessageInfo(Run(t => _c.GetMessageSize(sequenceNumber - 1, t)));

        public Pop3MessageCollection GetMessageList() => GetMessageList(Pop3ListFields.Size);

        public Pop3MessageCollection GetMessageList(Pop3ListFields fields) =>
            new Pop3MessageCollection(Run(t => _c.GetMessageSizes(t)).Select(s => new Pop3MessageInfo(s)).ToList());

        public MailMessage GetMailMessage(int sequenceNumber) =>
            new MailMessage(Run(t => _c.GetMessage(sequenceNumber - 1, t)));

        public Rebex.Mime.MimeMessage GetMimeMessage(int sequenceNumber) =>
            new Rebex.Mime.MimeMessage(Run(t => _c.GetMessage(sequenceNumber - 1, t)));

        /// <summary>Writes the raw message to the file; returns the bytes written.</summary>
        public long GetMessage(int sequenceNumber, string path)
        {
            using (var f = File.Create(path)) return GetMessage(sequenceNumber, f);
        }

        public long GetMessage(int sequenceNumber, Stream output) => Copy(sequenceNumber, false, output);

        /// <summary>Writes the message headers (POP3 TOP n 0) to the stream; returns the bytes written.</summary>
        public long GetMessageHeaders(int sequenceNumber, Stream output) => Copy(sequenceNumber, true, output);

        long Copy(int sequenceNumber, bool headersOnly, Stream output) => Run(t =>
        {
            using (var s = _c.GetStream(sequenceNumber - 1, headersOnly, t))
            {
                long n = 0;
                var buf = new byte[8192];
                int r;
                while ((r = s.Read(buf, 0, buf.Length)) > 0) { output.Write(buf, 0, r); n += r; }
                return n;
            }
        });

        /// <summary>Marks the message deleted; the server removes it when the session ends with QUIT.</summary>
        public void Delete(int sequenceNumber) => Run(t => _c.DeleteMessage(sequenceNumber - 1, t));

        /// <summary>Ends the session with QUIT (deletions take effect). Returns "" or, if QUIT failed,
        /// the error text; the connection is closed either way.</summary>
        public string Disconnect() => Disconnect(false);

        /// <summary>With rollback, RSET first so marked deletions are dropped.</summary>
        public string Disconnect(bool rollback)
        {
            if (_disposed || !_c.IsConnected) return "";
            try
            {
                Run(t =>
                {
                    if (rollback && _c.IsAuthenticated) _c.Reset(t);
                    _c.Disconnect(true, t);
                });
                return "";
            }
            catch (Exception e)
            {
                try { _c.Disconnect(false); } catch (Exception) { }
                return e.Message;
            }
        }

        /// <summary>Cancels the command in progress, if any.</summary>
        public void Abort()
        {
            if (_busy) _cts.Cancel();
        }

        /// <summary>Ends an open session with QUIT, then frees the client.</summary>
        public void Dispose()
        {
            if (_disposed) return;
            Disconnect();
            _disposed = true;
            _c.Dispose();
        }
    }

    /// <summary>Keeps the server's last reply line, for the text of a refused login.</summary>
    class LastReply : IProtocolLogger
    {
        public string Line;
        public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }
        public void LogConnect(Uri uri) { }
        public void LogClient(byte[] buffer, int offset, int count) { }
        public void LogServer(byte[] buffer, int offset, int count)
        {
            int start = Math.Max(offset, offset + count - 512); // the last line is enough
            var text = System.Text.Encoding.UTF8.GetString(buffer, start, offset + count - start).TrimEnd('\r', '\n');
            if (text.Length > 0) Line = text.Substring(text.LastIndexOf('\n') + 1).TrimEnd('\r');
        }
        public void Dispose() { }
    }

    public enum SmtpSecurity { Unsecure, Explicit, Implicit }
    public enum SmtpAuthentication { Auto, CramMd5, DigestMd5, Login, Ntlm, Plain }
    public enum SmtpState { Disconnected, Connected }

    /// <summary>SMTP extensions the client may use; all are on by default.</summary>
    [Flags] public enum SmtpExtensions { None = 0, SmtpUtf8 = 1 }

    /// <summary>An SMTP client.</summary>
    public class Smtp : IDisposable
    {
        readonly SmtpClient _c = new SmtpClient();
        bool _disposed;

        public SmtpExtensions EnabledExtensions { get; set; } = SmtpExtensions.SmtpUtf8;

        public SmtpState State => !_disposed && _c.IsConnected ? SmtpState.Connected : SmtpState.Disconnected;

        // Extensions switched off are hidden from MailKit, so it never uses them.
        void ApplyExtensions()
        {
            if (_c.IsConnected && (EnabledExtensions & SmtpExtensions.SmtpUtf8) == 0)
                _c.Capabilities &= ~SmtpCapabilities.UTF8;
        }

        /// <summary>Unsecure: plain; Explicit: STARTTLS; Implicit: TLS from the start.</summary>
        public void Connect(string host, int port, TlsParameters parameters, SmtpSecurity security)
        {
            Rebex.Security.Certificates.ServerCertificate.Check(_c, parameters);
            _c.Connect(host, port,
                security == SmtpSecurity.Implicit ? SecureSocketOptions.SslOnConnect
                : security == SmtpSecurity.Explicit ? SecureSocketOptions.StartTls
                : SecureSocketOptions.None);
            ApplyExtensions();
        }

        /// <summary>Auto lets the client pick among the server's methods. A second login on a session
        /// already logged in throws, as a server refuses a second AUTH (RFC 4954).</summary>
        public void Login(string userName, string password, SmtpAuthentication method)
        {
            var cred = new NetworkCredential(userName, password);
            switch (method)
            {
                case SmtpAuthentication.CramMd5: _c.Authenticate(new SaslMechanismCramMd5(cred)); break;
                case SmtpAuthentication.DigestMd5: _c.Authenticate(new SaslMechanismDigestMd5(cred)); break;
                case SmtpAuthentication.Login: _c.Authenticate(new SaslMechanismLogin(cred)); break;
                case SmtpAuthentication.Ntlm: _c.Authenticate(new SaslMechanismNtlm(cred)); break;
                case SmtpAuthentication.Plain: _c.Authenticate(new SaslMechanismPlain(cred)); break;
                default: _c.Authenticate(cred); break;
            }
            ApplyExtensions();
        }

        /// <summary>Sends to To, CC and Bcc; the envelope sender is Sender, else From.</summary>
        public void Send(MailMessage message)
        {
            ApplyExtensions();
            _c.Send(message.ToMimeKit());
        }

        /// <summary>Ends the session with QUIT; a failing QUIT still closes the connection.</summary>
        public void Disconnect()
        {
            if (_disposed || !_c.IsConnected) return;
            try { _c.Disconnect(true); }
            catch (Exception) { try { _c.Disconnect(false); } catch (Exception) { } }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _c.Dispose();
        }
    }
}

namespace Rebex.Security.Certificates
{
    /// <summary>
    /// Server certificate checking. Without TlsParameters (or without a CommonName) MailKit's own
    /// check applies; with a CommonName the chain must be valid and the certificate must name it.
    /// </summary>
    internal static class ServerCertificate
    {
        internal static void Check(MailService client, Rebex.Net.TlsParameters parameters)
        {
            string name = parameters?.CommonName;
            client.ServerCertificateValidationCallback = string.IsNullOrEmpty(name) ? null
                : (RemoteCertificateValidationCallback)((sender, cert, chain, errors) => Valid(cert, errors, name));
        }

        static bool Valid(X509Certificate cert, SslPolicyErrors errors, string name)
        {
            if (cert == null || (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) != SslPolicyErrors.None)
                return false;
            var c2 = new X509Certificate2(cert);
            return new[] { c2.GetNameInfo(X509NameType.DnsName, false), c2.GetNameInfo(X509NameType.SimpleName, false) }
                .Any(n => Matches(n, name));
        }

        static bool Matches(string certName, string name)
        {
            if (string.IsNullOrEmpty(certName)) return false;
            if (string.Equals(certName, name, StringComparison.OrdinalIgnoreCase)) return true;
            return certName.StartsWith("*.") && name.IndexOf('.') > 0
                && string.Equals(certName.Substring(1), name.Substring(name.IndexOf('.')), StringComparison.OrdinalIgnoreCase);
        }
    }
}
