/* Stand-in for DBXazapi.dll, the native Outlook Express reader (not to be had here): of the functions
 * 005_DBXanalyzer/src/Dbx.cs declares, the two the programs call (DBX_Count, DBX_GetMessage), over
 * Outlook Express 5/6 message .dbx files, written from the publicly described format. The build
 * compiles it with gcc into bin/libDBXazapi.so and DBXanalyzer.dll.config maps DBXazapi.dll to it.
 *
 * - File header (0x24C4 bytes): signature CF AD 12 FE C5 FD 74 6F, the message count at 0xC4, the
 *   file offset of the root node of the message index tree at 0xE4.
 * - Tree node: 0x00 self, 0x08 first child, 0x11 (byte) number of entries, 0x14 values under the
 *   first child, then entries of 12 bytes from 0x18: message info offset, child node, values under
 *   that child. The first child holds the values before the first entry, each entry's child those
 *   after it.
 * - Message info: 0x00 self, 0x04 length after its 12-byte header, 0x0A (byte) number of fields,
 *   then fields of 4 bytes from 0x0C: byte 0 the field id, high bit set when the other 3 bytes are
 *   the value itself, else they are the value's offset after the field table. Field read here:
 *   0x04 message data offset.
 * - Message data: chunks of 0x210 bytes: 0x00 self, 0x04 size (0x200), 0x08 length used, 0x0C next
 *   chunk (0 = last), then 0x200 bytes of data.
 *
 * The message comes back as Dbx.cs reads it: with a NULL buffer DBX_GetMessage returns the size the
 * text needs (NUL included), with a buffer it fills at most nMsgLen bytes. When there is no text (no
 * file, no message at the index) it returns 0. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define F_DATA 0x04

static uint32_t rd32(FILE *f, long off)
{
    unsigned char b[4] = { 0 };
    if (fseek(f, off, SEEK_SET) != 0 || fread(b, 1, 4, f) != 4) return 0;
    return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24;
}

static int rd8(FILE *f, long off)
{
    if (fseek(f, off, SEEK_SET) != 0) return 0;
    int c = fgetc(f);
    return c == EOF ? 0 : c;
}

static FILE *open_dbx(const char *fname)
{
    FILE *f = fopen(fname, "rb");
    if (!f) return NULL;
    if (rd32(f, 0) != 0xFE12ADCF || rd32(f, 4) != 0x6F74FDC5) { fclose(f); return NULL; }
    return f;
}

/* The offset of the info of message i, walking down the tree by the counts of its subtrees; 0 if none. */
static uint32_t info_at(FILE *f, int i)
{
    uint32_t node = rd32(f, 0xE4);
    for (int depth = 0; node && i >= 0 && depth < 64; depth++) {
        uint32_t before = rd32(f, node + 0x14), next = 0;
        if ((uint32_t)i < before) { node = rd32(f, node + 0x08); continue; }
        i -= before;
        for (int k = 0, n = rd8(f, node + 0x11); k < n && !next; k++) {
            long e = node + 0x18 + 12 * k;
            uint32_t after = rd32(f, e + 8);
            if (i == 0) return rd32(f, e);
            i--;
            if ((uint32_t)i < after) next = rd32(f, e + 4);
            else i -= after;
        }
        node = next;
    }
    return 0;
}

/* Field id of the info at info: 1 and its value (direct) or the value's file offset in *pos. */
static int field(FILE *f, uint32_t info, int id, uint32_t *val, long *pos)
{
    int n = rd8(f, info + 0x0A);
    for (int k = 0; k < n; k++) {
        uint32_t e = rd32(f, info + 0x0C + 4 * k);
        if ((int)(e & 0x7F) != id) continue;
        *pos = (e & 0x80) ? 0 : (long)(info + 0x0C + 4 * n + (e >> 8));
        *val = (e & 0x80) ? e >> 8 : rd32(f, *pos);
        return 1;
    }
    return 0;
}

static char *read_message(FILE *f, uint32_t info)
{
    uint32_t chunk;
    long pos;
    size_t len = 0;
    char *s = malloc(1);
    if (!field(f, info, F_DATA, &chunk, &pos)) chunk = 0;
    for (int guard = 0; chunk && rd32(f, chunk) == chunk && guard < 1000000; guard++) {
        uint32_t used = rd32(f, chunk + 8);
        if (used > 0x200) used = 0x200;
        s = realloc(s, len + used + 1);
        fseek(f, chunk + 0x10, SEEK_SET);
        len += fread(s + len, 1, used, f);
        chunk = rd32(f, chunk + 0x0C);
    }
    s[len] = 0;
    return s;
}

/* Hands text (freed here) to the caller's buffer; returns the size it needs, 0 for none. */
static int give(char *buf, int len, char *text)
{
    if (!text) return 0;
    int need = (int)strlen(text) + 1;
    if (buf && len > 0) {
        int n = need < len ? need : len;
        memcpy(buf, text, n - 1);
        buf[n - 1] = 0;
    }
    free(text);
    return need;
}

int DBX_Count(const char *fname)
{
    FILE *f = open_dbx(fname);
    if (!f) return 0;
    int n = (int)rd32(f, 0xC4);
    fclose(f);
    return n;
}

int DBX_GetMessage(char *buf, int len, int index, const char *fname)
{
    FILE *f = open_dbx(fname);
    if (!f) return 0;
    uint32_t info = index < (int)rd32(f, 0xC4) ? info_at(f, index) : 0;
    char *s = info ? read_message(f, info) : NULL;
    fclose(f);
    return give(buf, len, s);
}
