// Stand-in for the Outlook Redemption COM library: one message (RDOMail) with its attachments and
// recipients, read from an .eml file with MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Redemption
{
    /// <summary>
    /// Loads a MIME file with MimeKit once, at construction, and maps its headers, bodies,
    /// addresses and MIME-part attachments to read-only properties; the collection properties are
    /// rebuilt on each read.
    /// </summary>
    public class RDOMail
    {
        // MAPI property tags get_Fields is asked for.
        const int PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001E;
        const int PR_INTERNET_MESSAGE_ID = 0x1035001E;

        readonly MimeMessage _m;
        internal RDOMail(string path) { _m = MimeMessage.Load(path); }

        public string Subject => _m.Subject;
        public string Body => _m.TextBody;
        public string HTMLBody => _m.HtmlBody;
        public DateTime ReceivedTime => _m.Date.LocalDateTime;
        /// <summary>
        /// In this stub, CreationTime gives the same Date header value as ReceivedTime, unlike
        /// Redemption, which reads separate MAPI time properties.
        /// </summary>
        public DateTime CreationTime => _m.Date.LocalDateTime;
        public string SenderEmailAddress => _m.From.Mailboxes.Select(b => b.Address).FirstOrDefault() ?? "";

        public OlImportance Importance =>
            _m.Importance == MessageImportance.High ? OlImportance.olImportanceHigh :
            _m.Importance == MessageImportance.Low ? OlImportance.olImportanceLow : OlImportance.olImportanceNormal;

        /// <summary>The internet headers as one CRLF text and the Message-Id with its brackets, as Outlook keeps them; null for any other tag.</summary>
        public object get_Fields(int propTag)
        {
            if (propTag == PR_TRANSPORT_MESSAGE_HEADERS)
                return string.Concat(_m.Headers.Select(h => h.Field + ": " + h.Value + "\r\n"));
            if (propTag == PR_INTERNET_MESSAGE_ID && _m.MessageId != null)
                return "<" + _m.MessageId + ">";
            return null;
        }

        public RDOCollection<RDORecipient> Recipients => new RDOCollection<RDORecipient>(
            Boxes(_m.To, RecipientTypes.olTo).Concat(Boxes(_m.Cc, RecipientTypes.olCC)).Concat(Boxes(_m.Bcc, RecipientTypes.olBCC)));

        public RDOCollection<RDORecipient> ReplyRecipients => new RDOCollection<RDORecipient>(Boxes(_m.ReplyTo, RecipientTypes.olTo));

        public RDOCollection<RDOAttachment> Attachments => new RDOCollection<RDOAttachment>(_m.Attachments.OfType<MimePart>().Select(p => new RDOAttachment(p)));

        static IEnumerable<RDORecipient> Boxes(InternetAddressList list, RecipientTypes type) =>
            list.Mailboxes.Select(b => new RDORecipient(b.Address, b.Name ?? "", type));
    }

    public class RDORecipient
    {
        internal RDORecipient(string address, string name, RecipientTypes type) { Address = address; Name = name; Type = type; }
        public string Address { get; }
        public string Name { get; }
        public RecipientTypes Type { get; }
    }

    public class RDOAttachment
    {
        readonly MimePart _part;
        internal RDOAttachment(MimePart part) { _part = part; }
        public string FileName => _part.FileName ?? "attachment";

        /// <summary>Writes the decoded content.</summary>
        public void SaveAsFile(string path)
        {
            using (FileStream f = File.Create(path)) _part.Content.DecodeTo(f);
        }
    }
}
