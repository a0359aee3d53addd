/* Stand-in for DBXazapi.dll, the native Outlook Express reader (not to be had here): every function
 * 005_DBXanalyzer/src/Dbx.cs declares, over Outlook Express 5/6 message .dbx files, written from the
 * publicly described format. The build compiles it with gcc into bin/libDBXazapi.so and
 * DBXanalyzer.dll.config maps DBXazapi.dll to it.
 *
 * - File header (0x24C4 bytes): signature CF AD 12 FE C5 FD 74 6F, the message count at 0xC4, the
 *   file offset of the root node of the message index tree at 0xE4.
 * - Tree node: 0x00 self, 0x08 first child, 0x11 (byte) number of entries, 0x14 values under the
 *   first child, then entries of 12 bytes from 0x18: message info offset, child node, values under
 *   that child. The first child holds the values before the first entry, each entry's child those
 *   after it.
 * - Message info: 0x00 self, 0x04 length after its 12-byte header, 0x0A (byte) number of fields,
 *   then fields of 4 bytes from 0x0C: byte 0 the field id, high bit set when the other 3 bytes are
 *   the value itself, else they are the value's offset after the field table. Fields read here:
 *   0x04 message data offset, 0x07 message id and 0x08 subject (NUL-terminated strings), 0x12 the
 *   time received (FILETIME). 0x02 is the time the message was created/sent, so not used here.
 * - Message data: chunks of 0x210 bytes: 0x00 self, 0x04 size (0x200), 0x08 length used, 0x0C next
 *   chunk (0 = last), then 0x200 bytes of data.
 *
 * Text comes back as Dbx.cs reads it: with a NULL buffer a function returns the size the text needs
 * (NUL included), with a buffer it fills at most nMsgLen bytes. When there is no text (an error) it
 * returns 0; a message without the field gives "". Times are UTC, as YYYYMMDDHHMMSSmmm.
 * DBX_Count is the header's count; a damaged index or data shows in the calls that read a message.
 * DBX_Find: the next index from startindex whose subject, message id or message text holds the
 * criteria, ignoring case; -1 when none. Each call on a file sets the error DBX_LastError reports
 * (none when it went well). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <ctype.h>
#include <time.h>

#define F_DATA 0x04
#define F_MSGID 0x07
#define F_SUBJECT 0x08
#define F_RECEIVED 0x12

enum { E_NONE, E_OPEN, E_SIGNATURE, E_DAMAGED, E_INDEX, E_COUNT };
static const char *errors[E_COUNT] = {
    "", "The file cannot be opened", "Not an Outlook Express .dbx file",
    "The .dbx file is damaged (message index or data)", "Message index out of range"
};
static int last_error;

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
    last_error = f ? E_NONE : E_OPEN;
    if (!f) return NULL;
    if (rd32(f, 0) != 0xFE12ADCF || rd32(f, 4) != 0x6F74FDC5) { fclose(f); last_error = E_SIGNATURE; return NULL; }
    return f;
}

/* The offset of the info of message i, walking down the tree by the counts of its subtrees; 0 if the
 * walk meets a node or info that does not point at itself. */
static uint32_t info_at(FILE *f, int i)
{
    uint32_t node = rd32(f, 0xE4);
    for (int depth = 0; node && rd32(f, node) == node && i >= 0 && depth < 64; depth++) {
        uint32_t before = rd32(f, node + 0x14), next = 0;
        if ((uint32_t)i < before) { node = rd32(f, node + 0x08); continue; }
        i -= before;
        for (int k = 0, n = rd8(f, node + 0x11); k < n && !next; k++) {
            long e = node + 0x18 + 12 * k;
            uint32_t after = rd32(f, e + 8), info = rd32(f, e);
            if (i == 0) return info && rd32(f, info) == info ? info : 0;
            i--;
            if ((uint32_t)i < after) next = rd32(f, e + 4);
            else i -= after;
        }
        node = next;
    }
    return 0;
}

/* The file open at message index's info (*info), or NULL with the error set. */
static FILE *open_msg(const char *fname, int index, uint32_t *info)
{
    FILE *f = open_dbx(fname);
    if (!f) return NULL;
    if (index < 0 || index >= (int)rd32(f, 0xC4)) last_error = E_INDEX;
    else if (!(*info = info_at(f, index))) last_error = E_DAMAGED;
    if (last_error == E_NONE) return f;
    fclose(f);
    return NULL;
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

static char *read_string(FILE *f, uint32_t info, int id)
{
    uint32_t val;
    long pos;
    size_t len = 0;
    char *s = malloc(1);
    if (field(f, info, id, &val, &pos) && pos && fseek(f, pos, SEEK_SET) == 0)
        for (int c; (c = fgetc(f)) != EOF && c; s[len++] = (char)c) s = realloc(s, len + 2);
    s[len] = 0;
    return s;
}

/* The time received as a FILETIME, 0 when the message has none. */
static uint64_t received(FILE *f, uint32_t info)
{
    uint32_t val;
    long pos;
    if (!field(f, info, F_RECEIVED, &val, &pos) || !pos) return 0;
    return (uint64_t)rd32(f, pos + 4) << 32 | val;
}

static char *format_time(uint64_t ft)
{
    char *s = calloc(72, 1);
    time_t t = (time_t)(ft / 10000000) - 11644473600LL;
    struct tm tm;
    if (ft && gmtime_r(&t, &tm))
        snprintf(s, 72, "%04d%02d%02d%02d%02d%02d%03d", tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday,
                 tm.tm_hour, tm.tm_min, tm.tm_sec, (int)(ft / 10000 % 1000));
    return s;
}

/* The message text, NULL (damaged) when a chunk does not point at itself or is cut short. */
static char *read_message(FILE *f, uint32_t info)
{
    uint32_t chunk;
    long pos;
    size_t len = 0;
    char *s = malloc(1);
    if (!field(f, info, F_DATA, &chunk, &pos)) chunk = 0;
    for (int guard = 0; chunk && guard < 1000000; guard++) {
        uint32_t used = rd32(f, chunk + 8);
        if (used > 0x200) used = 0x200;
        s = realloc(s, len + used + 1);
        if (rd32(f, chunk) != chunk || fseek(f, chunk + 0x10, SEEK_SET) != 0 || fread(s + len, 1, used, f) != used) {
            free(s);
            last_error = E_DAMAGED;
            return NULL;
        }
        len += used;
        chunk = rd32(f, chunk + 0x0C);
    }
    s[len] = 0;
    return s;
}

static int put(char *buf, int len, const char *text)
{
    int need = (int)strlen(text) + 1;
    if (buf && len > 0) {
        int n = need < len ? need : len;
        memcpy(buf, text, n - 1);
        buf[n - 1] = 0;
    }
    return need;
}

/* Hands text (freed here) to the caller's buffer; returns the size it needs, 0 for none. */
static int give(char *buf, int len, char *text)
{
    int need = text ? put(buf, len, text) : 0;
    free(text);
    return need;
}

static int has(const char *s, const char *word)
{
    for (; *s; s++) {
        size_t k = 0;
        while (word[k] && tolower((unsigned char)s[k]) == tolower((unsigned char)word[k])) k++;
        if (!word[k]) return 1;
    }
    return !*word;
}

/* The index of the newest message and its time in *ft; -1 when none. */
static int newest(const char *fname, uint64_t *ft)
{
    FILE *f = open_dbx(fname);
    int best = -1;
    *ft = 0;
    if (!f) return -1;
    for (int i = 0, n = (int)rd32(f, 0xC4); i < n; i++) {
        uint32_t info = info_at(f, i);
        if (!info) { last_error = E_DAMAGED; best = -1; break; }
        uint64_t t = received(f, info);
        if (best < 0 || t > *ft) { best = i; *ft = t; }
    }
    fclose(f);
    return best;
}

int DBX_Version(void)
{
    return 0x01000000;
}

int DBX_ErrorLookup(char *buf, int len, int code)
{
    return code > E_NONE && code < E_COUNT ? put(buf, len, errors[code]) : 0;
}

int DBX_LastError(char *buf, int len)
{
    return put(buf, len, errors[last_error]);
}

int DBX_Count(const char *fname)
{
    FILE *f = open_dbx(fname);
    if (!f) return 0;
    int n = (int)rd32(f, 0xC4);
    fclose(f);
    return n;
}

int DBX_Size(const char *fname)
{
    FILE *f = open_dbx(fname);
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    int n = (int)ftell(f);
    fclose(f);
    return n;
}

static int get_string(char *buf, int len, int index, const char *fname, int id)
{
    uint32_t info;
    FILE *f = open_msg(fname, index, &info);
    if (!f) return 0;
    char *s = read_string(f, info, id);
    fclose(f);
    return give(buf, len, s);
}

int DBX_GetSubject(char *buf, int len, int index, const char *fname)
{
    return get_string(buf, len, index, fname, F_SUBJECT);
}

int DBX_GetMessageId(char *buf, int len, int index, const char *fname)
{
    return get_string(buf, len, index, fname, F_MSGID);
}

int DBX_GetTimeReceived(char *buf, int len, int index, const char *fname)
{
    uint32_t info;
    FILE *f = open_msg(fname, index, &info);
    if (!f) return 0;
    uint64_t ft = received(f, info);
    fclose(f);
    return give(buf, len, format_time(ft));
}

int DBX_GetMessage(char *buf, int len, int index, const char *fname)
{
    uint32_t info;
    FILE *f = open_msg(fname, index, &info);
    if (!f) return 0;
    char *s = read_message(f, info);
    fclose(f);
    return give(buf, len, s);
}

int DBX_MaxTimeReceived(char *buf, int len, const char *fname)
{
    uint64_t ft;
    return newest(fname, &ft) < 0 ? 0 : give(buf, len, format_time(ft));
}

int DBX_IndexMaxTimeReceived(const char *fname)
{
    uint64_t ft;
    return newest(fname, &ft);
}

int DBX_Find(const char *criteria, int startindex, const char *fname)
{
    FILE *f = open_dbx(fname);
    int found = -1;
    if (!f) return -1;
    for (int i = startindex < 0 ? 0 : startindex, n = (int)rd32(f, 0xC4); i < n && found < 0; i++) {
        uint32_t info = info_at(f, i);
        char *s[3] = { NULL, NULL, NULL };
        if (info) { s[0] = read_string(f, info, F_SUBJECT); s[1] = read_string(f, info, F_MSGID); s[2] = read_message(f, info); }
        if (!info || !s[2]) last_error = E_DAMAGED;
        else if (has(s[0], criteria) || has(s[1], criteria) || has(s[2], criteria)) found = i;
        for (int k = 0; k < 3; k++) free(s[k]);
        if (last_error) break;
    }
    fclose(f);
    return found;
}
