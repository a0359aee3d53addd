// Stand-in for Rebex (not to be had here): the MIME types the code names (Rebex.Mime and
// Rebex.Mime.Headers), each a thin view over the MimeKit object that really holds the data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace Rebex
{
    /// <summary>How messages are written: always CRLF lines, as .eml files and POP3/SMTP expect.</summary>
    internal static class Eml
    {
        internal static readonly FormatOptions Format = CreateFormat();

        static FormatOptions CreateFormat()
        {
            var f = FormatOptions.Default.Clone();
            f.NewLineFormat = NewLineFormat.Dos;
            return f;
        }
    }
}

namespace Rebex.Mime
{
    /// <summary>A whole MIME message as Pop3.GetMimeMessage returns it.</summary>
    public class MimeMessage
    {
        internal readonly MimeKit.MimeMessage Inner;
        internal MimeMessage(MimeKit.MimeMessage inner) { Inner = inner; }
    }

    /// <summary>One header: a name and its (unfolded) value.</summary>
    public class MimeHeader
    {
        public MimeHeader(string name, string value) { Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; }
        public override string ToString() => Name + ": " + Value;
    }

    /// <summary>The message's top-level headers, a live view of the MimeKit header list.</summary>
    public class MimeHeaderCollection
    {
        readonly HeaderList _list;
        internal MimeHeaderCollection(HeaderList list) { _list = list; }

        public int Count => _list.Count;
        public MimeHeader this[int index] => new MimeHeader(_list[index].Field, _list[index].Value);
        public void Add(MimeHeader header) => _list.Add(header.Name, header.Value ?? "");
        public void Add(string name, string value) => _list.Add(name, value ?? "");
        public void RemoveAt(int index) => _list.RemoveAt(index);
        public void Clear() => _list.Clear();
    }
}

namespace Rebex.Mime.Headers
{
    /// <summary>One mailbox ("Name &lt;user@host&gt;").</summary>
    public class MailAddress
    {
        internal readonly MailboxAddress Box;
        internal MailAddress(MailboxAddress box) { Box = box; }

        /// <summary>Parses "user@host", "&lt;user@host&gt;" or "Name &lt;user@host&gt;"; text that does not parse is kept as the address.</summary>
        public MailAddress(string address)
        {
            address = (address ?? "").Trim();
            Box = MailboxAddress.TryParse(address, out var box) ? box : Raw("", address);
        }

        public MailAddress(string address, string displayName)
        {
            address = (address ?? "").Trim();
            Box = MailboxAddress.TryParse(address, out var box) ? box : Raw("", address);
            Box.Name = displayName;
        }

        static MailboxAddress Raw(string name, string address)
        {
            try { return new MailboxAddress(name, address); }
            catch (ParseException) { return new MailboxAddress(name, "") { Address = address }; }
        }

        public string Address => Box.Address ?? "";
        public string User => Box.LocalPart ?? "";
        public string Host => Box.Domain ?? "";
        public string DisplayName => Box.Name ?? "";
        public override string ToString() => Box.ToString();
    }

    /// <summary>From, To, CC, Bcc or Reply-To of a message: a live view of the MimeKit list.</summary>
    public class MailAddressCollection : IEnumerable<MailAddress>
    {
        readonly InternetAddressList _list;
        internal MailAddressCollection(InternetAddressList list) { _list = list; }

        List<MailboxAddress> Boxes => _list.Mailboxes.ToList();

        public int Count => Boxes.Count;
        public MailAddress this[int index] => new MailAddress(Boxes[index]);

        /// <summary>Adds one address, or each of a comma-separated list.</summary>
        public void Add(string address)
        {
            if (InternetAddressList.TryParse(address ?? "", out var parsed) && parsed.Mailboxes.Any())
                _list.AddRange(parsed.Mailboxes.ToList());
            else
                _list.Add(new MailAddress(address).Box);
        }

        public void Add(MailAddress address) => _list.Add(address.Box);
        public void Clear() => _list.Clear();
        public void RemoveAt(int index) => _list.Remove(Boxes[index]);

        public IEnumerator<MailAddress> GetEnumerator() => Boxes.Select(b => new MailAddress(b)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A Message-Id value (without the angle brackets).</summary>
    public class MessageId
    {
        public MessageId(string id) { Id = (id ?? "").Trim().TrimStart('<').TrimEnd('>'); }
        public string Id { get; }
        public override string ToString() => "<" + Id + ">";
    }

    /// <summary>The Date header: a point in time with its zone offset.</summary>
    public class MailDateTime
    {
        readonly DateTimeOffset _value;
        internal MailDateTime(DateTimeOffset value) { _value = value; }
        /// <summary>A local or unspecified DateTime is taken as local time.</summary>
        public MailDateTime(DateTime value)
        {
            _value = value.Kind == DateTimeKind.Utc ? new DateTimeOffset(value) : new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Local));
        }
        internal DateTimeOffset Value => _value;
        public DateTime LocalTime => _value.LocalDateTime;
        public DateTime UniversalTime => _value.UtcDateTime;
        public override string ToString() => MimeKit.Utils.DateUtils.FormatDate(_value);
    }
}
