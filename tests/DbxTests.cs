using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DBXanalyzer;
using Xunit;

// Outlook Express .dbx files read through DBXanalyzer (the DBXazapi stand-in) and imported by FENLEVEL.
public class DbxTests
{
    // A message .dbx as Outlook Express writes it: header, one tree node, an info record and data
    // chunks per mail {subject, message id, message}.
    private static string WriteDbx(params string[][] mails)
    {
        MemoryStream f = new MemoryStream();
        BinaryWriter w = new BinaryWriter(f);
        w.Write(new byte[0x24C4]);
        long node = f.Length;
        w.Write(new byte[0x18 + 12 * mails.Length]);
        List<long> infos = new List<long>();
        foreach (string[] m in mails)
        {
            byte[] data = Encoding.ASCII.GetBytes(m[2]);
            long first = f.Length;
            for (int p = 0; p < data.Length; p += 0x200)
            {
                int n = Math.Min(0x200, data.Length - p);
                long self = f.Length;
                w.Write((int)self); w.Write(0x200); w.Write(n); w.Write(p + n < data.Length ? (int)self + 0x210 : 0);
                w.Write(data, p, n); w.Write(new byte[0x200 - n]);
            }
            MemoryStream vals = new MemoryStream();
            List<int> fields = new List<int> { 0x04, 0x07 | 4 << 8, 0x08 | (5 + m[1].Length) << 8 };
            vals.Write(BitConverter.GetBytes((int)first), 0, 4);
            foreach (string s in new[] { m[1], m[0] }) { byte[] b = Encoding.ASCII.GetBytes(s + "\0"); vals.Write(b, 0, b.Length); }
            infos.Add(f.Length);
            w.Write((int)f.Length); w.Write(4 * fields.Count + (int)vals.Length); w.Write((short)0); w.Write((byte)fields.Count); w.Write((byte)0);
            foreach (int x in fields) w.Write(x);
            w.Write(vals.ToArray());
        }
        f.Position = node;
        w.Write((int)node); w.Write(0L); w.Write(0); w.Write((byte)0); w.Write((byte)mails.Length); w.Write((short)0); w.Write(0);
        foreach (long i in infos) { w.Write((int)i); w.Write(0L); }
        f.Position = 0; w.Write(0xFE12ADCF); w.Write(0x6F74FDC5);
        f.Position = 0xC4; w.Write(mails.Length);
        f.Position = 0xE4; w.Write((int)node);
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dbx");
        File.WriteAllBytes(path, f.ToArray());
        return path;
    }

    [Fact]
    public void Dbx_ReadsCountAndMessage()
    {
        string lungo = "Subject: Due\r\n\r\n" + new string('x', 700) + "\r\n";
        string file = WriteDbx(new[] { "Uno", "<1@example.com>", "Subject: Uno\r\n\r\nciao\r\n" }, new[] { "Due", "<2@example.com>", lungo });
        Assert.Equal(2, Dbx.Count(file));
        Assert.Equal(lungo, Dbx.GetMessage(1, file));
    }
}
