// Stand-in for Rebex (not to be had here): Rebex.Mail's MailMessage and attachments, written from
// the project's callers; the message model, parsing and .eml writing are handed on to MimeKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
    public enum MailPriority { Low, Normal, High }

    /// <summary>
    /// An e-mail message. Headers and addresses live in a MimeKit.MimeMessage and are edited in place;
    /// the body (text, HTML, attachments) is read from it on load and rebuilt from these parts only
    /// when the caller changed one of them, so an untouched message is saved as it was read.
    /// </summary>
    public class MailMessage
    {
        MimeKit.MimeMessage _m;
        string _text, _html;
        AttachmentCollection _attachments;
        bool _bodyChanged;

        public MailMessage() { Use(new MimeKit.MimeMessage()); }
        internal MailMessage(MimeKit.MimeMessage message) { Use(message); }

        void Use(MimeKit.MimeMessage m)
        {
            _m = m;
            _text = m.TextBody;
            _html = m.HtmlBody;
            _attachments = new AttachmentCollection(this, m.BodyParts.Where(IsAttachment).Select(e => new Attachment(e)));
            _bodyChanged = false;
        }

        // Parts shown as attachments: those marked so, and any non-text part not marked inline.
        static bool IsAttachment(MimeEntity e) =>
            e.IsAttachment || (!(e is TextPart) && !(e.ContentDisposition?.Disposition ?? "").Equals(ContentDisposition.Inline, StringComparison.OrdinalIgnoreCase));

        internal void BodyChanged() => _bodyChanged = true;

        public void Load(string path) => Use(MimeKit.MimeMessage.Load(path));
        public void Load(Stream stream) => Use(MimeKit.MimeMessage.Load(stream));

        public void Save(string path)
        {
            using (var f = File.Create(path)) Save(f);
        }

        public void Save(Stream stream) => ToMimeKit().WriteTo(Eml.Format, stream);

        /// <summary>The MimeKit message with the body brought up to date.</summary>
        internal MimeKit.MimeMessage ToMimeKit()
        {
            if (_bodyChanged)
            {
                MimeEntity body = null;
                var text = _text == null ? null : TextPartOf("plain", _text);
                var html = _html == null ? null : TextPartOf("html", _html);
                if (text != null && html != null) body = new MultipartAlternative { text, html };
                else body = (MimeEntity)text ?? html;
                if (_attachments.Count > 0)
                {
                    var mixed = new Multipart("mixed");
                    if (body != null) mixed.Add(body);
                    foreach (var a in _attachments) mixed.Add(a.Entity);
                    body = mixed;
                }
                _m.Body = body ?? TextPartOf("plain", "");
                _bodyChanged = false;
            }
            // Content-* headers added to the message's list (e.g. copied from a raw header block)
            // would repeat the body's own; the body's are the ones that describe it.
            if (_m.Body != null)
                for (int i = _m.Headers.Count - 1; i >= 0; i--)
                    if (_m.Headers[i].Field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        _m.Headers.RemoveAt(i);
            return _m;
        }

        static TextPart TextPartOf(string subtype, string content)
        {
            var part = new TextPart(subtype) { Text = content };
            part.ContentTransferEncoding = part.GetBestEncoding(EncodingConstraint.SevenBit);
            return part;
        }

        public MailAddressCollection From => new MailAddressCollection(_m.From);
        public MailAddressCollection To => new MailAddressCollection(_m.To);
        public MailAddressCollection CC => new MailAddressCollection(_m.Cc);
        public MailAddressCollection Bcc => new MailAddressCollection(_m.Bcc);
        public MailAddressCollection ReplyTo => new MailAddressCollection(_m.ReplyTo);

        /// <summary>The Sender header; null when the message has none.</summary>
        public MailAddress Sender
        {
            get => _m.Sender == null ? null : new MailAddress(_m.Sender);
            set => _m.Sender = value?.Box;
        }

        public string Subject
        {
            get => _m.Subject ?? "";
            set => _m.Subject = value ?? "";
        }

        public bool HasBodyText => _text != null;
        public bool HasBodyHtml => _html != null;

        /// <summary>The plain-text body; "" when there is none.</summary>
        public string BodyText
        {
            get => _text ?? "";
            set { _text = value; BodyChanged(); }
        }

        /// <summary>The HTML body; "" when there is none.</summary>
        public string BodyHtml
        {
            get => _html ?? "";
            set { _html = value; BodyChanged(); }
        }

        public AttachmentCollection Attachments => _attachments;

        /// <summary>Null when the message has no Message-Id.</summary>
        public MessageId MessageId
        {
            get => string.IsNullOrEmpty(_m.MessageId) ? null : new MessageId(_m.MessageId);
            set => _m.MessageId = value?.Id;
        }

        public MailDateTime Date
        {
            get => new MailDateTime(_m.Date);
            set => _m.Date = value.Value;
        }

        /// <summary>Kept in the X-Priority header.</summary>
        public MailPriority Priority
        {
            get
            {
                switch (_m.XPriority)
                {
                    case XMessagePriority.Highest:
                    case XMessagePriority.High: return MailPriority.High;
                    case XMessagePriority.Low:
                    case XMessagePriority.Lowest: return MailPriority.Low;
                    default: return MailPriority.Normal;
                }
            }
            set
            {
                _m.XPriority = value == MailPriority.High ? XMessagePriority.High
                    : value == MailPriority.Low ? XMessagePriority.Low : XMessagePriority.Normal;
            }
        }

        public MimeHeaderCollection Headers => new MimeHeaderCollection(_m.Headers);
    }

    /// <summary>A file or a whole message attached to a message.</summary>
    public class Attachment
    {
        internal readonly MimeEntity Entity;
        internal Attachment(MimeEntity entity) { Entity = entity; }

        /// <summary>Reads the file now, so the file may be deleted afterwards.</summary>
        public Attachment(string path)
        {
            Entity = new MimePart(MimeTypes.GetMimeType(path))
            {
                Content = new MimeContent(new MemoryStream(File.ReadAllBytes(path))),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = Path.GetFileName(path),
            };
        }

        /// <summary>Attaches a copy of the whole message (message/rfc822).</summary>
        public Attachment(MailMessage message)
        {
            var copy = new MemoryStream();
            message.Save(copy);
            copy.Position = 0;
            Entity = new MessagePart
            {
                Message = MimeKit.MimeMessage.Load(copy),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
            };
        }

        /// <summary>The file name from Content-Disposition or Content-Type; "" when there is none.</summary>
        public string FileName => Entity.ContentDisposition?.FileName ?? Entity.ContentType.Name ?? "";

        public string DisplayName => Entity.ContentType.Name ?? FileName;

        /// <summary>The decoded content (for an attached message: the message text).</summary>
        public Stream GetContentStream()
        {
            var s = new MemoryStream();
            if (Entity is MimePart part) part.Content?.DecodeTo(s);
            else if (Entity is MessagePart mp) mp.Message.WriteTo(Eml.Format, s);
            s.Position = 0;
            return s;
        }

        public void Save(string path)
        {
            using (var content = GetContentStream())
            using (var f = File.Create(path))
                content.CopyTo(f);
        }
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        readonly MailMessage _owner;
        readonly List<Attachment> _items;

        internal AttachmentCollection(MailMessage owner, IEnumerable<Attachment> items)
        {
            _owner = owner;
            _items = items.ToList();
        }

        public int Count => _items.Count;
        public Attachment this[int index] => _items[index];
        public void Add(Attachment attachment) { _items.Add(attachment); _owner.BodyChanged(); }
        public void RemoveAt(int index) { _items.RemoveAt(index); _owner.BodyChanged(); }
        public IEnumerator<Attachment> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
