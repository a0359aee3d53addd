/*
 * Tests the POP3 client and the SMTP sender against the loopback peers. Each test first calls
 * TestEnv.NewFolder, then works against a fresh Pop3Peer or SmtpPeer and checks what crossed the
 * wire: messages downloaded and deleted, the server's refusal text, and mails sent with their
 * envelope. Mail builds the raw test messages, Parse turns captured data back into a MailMessage,
 * and ReadType reads the service type back out of a sent message's image attachment.
 */
using System.IO;
using System.Linq;
using System.Text;
using PelvaVia.Classi;
using Rebex.Mail;
using Rebex.Mime.Headers;
using SteganografiaBMP;
using Xunit;

// Issue 3: the mail library stand-in through 003's callers, the tests' peers playing the provider.
public class MailTests
{
    internal static string Mail(string subject)
    {
        // The Message-ID is built from the subject, so each test message has its own id.
        return "From: anna@example.org\r\nTo: mario@example.com\r\nSubject: " + subject +
            "\r\nMessage-ID: <" + subject + "@example.org>\r\n\r\nHello Mario\r\n";
    }

    internal static MailMessage Parse(string data)
    {
        MailMessage msg = new MailMessage();
        // ASCII is enough because every test message is plain ASCII.
        msg.Load(new MemoryStream(Encoding.ASCII.GetBytes(data)));
        return msg;
    }

    // The service type a receiving VELMERIX reads from the 001.BMP image of a message.
    internal static VELMERIXSmtp.TipoMessaggio ReadType(MailMessage msg, string bmp)
    {
        BMPCrypt reader = new BMPCrypt();
        reader.LoadImage(bmp);
        // The code read out of the image is combined with the message itself to select the type.
        string code = reader.DeCryptCode(108);
        reader.Dispose();
        return Funzioni.GetTipoMessaggio(msg, code);
    }

    [Fact]
    public void ClientDownloadsTwoMessagesAndDeletesAtQuit()
    {
        TestEnv.NewFolder();
        using (Pop3Peer provider = new Pop3Peer("mario", "s3cret", Mail("first"), Mail("second")))
        {
            VELMERIXClient client = new VELMERIXClient();
            // Connect and Disconnect return an empty string on success; on a refused login the
            // server's reply text comes back, as the next test checks.
            Assert.Equal("", client.Connect("mario", "s3cret", "127.0.0.1", provider.Port, false));
            Assert.Equal(2, client.GetMessageCount());
            Assert.Equal("first", client.GetMailMessage(1).Subject);
            MemoryStream raw = new MemoryStream();
            client.GetMessage(2, raw);
            // Equality byte for byte shows the client restores the final CRLF, which the peer
            // folds into the terminator line.
            Assert.Equal(Mail("second"), Encoding.ASCII.GetString(raw.ToArray()));

            // Delete only marks message 1; the peer removes it at QUIT, so provider.Messages is
            // checked after Disconnect.
            client.Delete(1);
            Assert.Equal("", client.Disconnect());
            Assert.Equal(new[] { Mail("second") }, provider.Messages);
        }
    }

    [Fact]
    public void ClientWithWrongPasswordGetsTheServersText()
    {
        TestEnv.NewFolder();
        using (Pop3Peer provider = new Pop3Peer("mario", "s3cret", Mail("first")))
        {
            VELMERIXClient client = new VELMERIXClient();
            Assert.Contains("-ERR invalid user name or password", client.Connect("mario", "wrong", "127.0.0.1", provider.Port, false));
            // After a refused login the client is left Closed rather than connected.
            Assert.Equal(Rebex.Net.Pop3State.Closed, client.State());
        }
    }

    [Fact]
    public void SmtpSendsServiceMailWithItsCodeImage()
    {
        string dir = TestEnv.NewFolder();
        using (SmtpPeer provider = new SmtpPeer())
        {
            MailMessage msg = new MailMessage();
            msg.From.Add("mario@example.com");
            msg.To.Add("anna@example.org");
            msg.Subject = "Your message is waiting";
            msg.BodyText = "Ask for it on the site.";
            msg.MessageId = new MessageId("w1@example.com");

            VELMERIXSmtp smtp = new VELMERIXSmtp();
            smtp.Connect("127.0.0.1", "mario", "s3cret", provider.Port);
            // Sent as isRequestWeb, the mail carries a 001.BMP attachment from which the type is
            // read back below.
            smtp.SendMail(msg, VELMERIXSmtp.TipoMessaggio.isRequestWeb);
            smtp.Disconnect();

            SmtpPeer.Received got = provider.Mails.Single();
            Assert.Equal("mario@example.com", got.From);
            Assert.Equal(new[] { "anna@example.org" }, got.To);
            MailMessage received = Parse(got.Data);
            Assert.Equal("Ask for it on the site.", received.BodyText.TrimEnd());
            string bmp = Path.Combine(dir, "TEMP", "001.BMP");
            received.Attachments.Single(a => a.FileName == "001.BMP").Save(bmp);
            Assert.Equal(VELMERIXSmtp.TipoMessaggio.isRequestWeb, ReadType(received, bmp));
            // No 001.BMP may be left in the OUTSMTP folder after sending.
            Assert.False(File.Exists(Path.Combine(dir, "OUTSMTP", "001.BMP")));
        }
    }

    [Fact]
    public void SmtpSendsTwoMailsOnOneConnection()
    {
        TestEnv.NewFolder();
        using (SmtpPeer provider = new SmtpPeer())
        {
            VELMERIXSmtp smtp = new VELMERIXSmtp();
            smtp.Connect("127.0.0.1", "mario", "s3cret", provider.Port);
            smtp.SendMail("mario@example.com", "anna@example.org", "First", "One.", VELMERIXSmtp.TipoMessaggio.isMail);
            // Both mails go over one Connect; the peer starts a fresh Received after each DATA, so
            // they arrive as two entries in order.
            smtp.SendMail("mario@example.com", "anna@example.org", "Second", "Two.", VELMERIXSmtp.TipoMessaggio.isMail);
            smtp.Disconnect();
            Assert.Equal(new[] { "First", "Second" }, provider.Mails.Select(m => Parse(m.Data).Subject));
        }
    }
}
