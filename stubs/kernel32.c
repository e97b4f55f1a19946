/* Stand-in for the Windows kernel32 INI reader, built to libkernel32.so so that Mono's
 * [DllImport("kernel32")] finds it on LD_LIBRARY_PATH. Only GetPrivateProfileString in its
 * Unicode form is here (UTF-16 strings and buffer), the one entry that Utils.ReadString calls: it reads the
 * INI file (UTF-8), matches section and key without regard to case, trims the value, falls back
 * to the default when the file, section or key is missing, and cuts the result to the buffer
 * size. It returns the number of characters copied. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static void to_utf8(const uint16_t *in, char *out, size_t cap)
{
    size_t n = 0;
    while (in && *in && n + 4 < cap) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

/* Writes the UTF-8 text as UTF-16 into out, at most size - 1 units and a terminating zero. */
static int64_t from_utf8(const unsigned char *in, uint16_t *out, int size)
{
    int n = 0;
    if (size <= 0)
        return 0;
    while (*in) {
        uint32_t c = *in++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0x7F;
        for (; more > 0 && (*in & 0xC0) == 0x80; more--)
            c = c << 6 | (*in++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 > size - 1)
                break;
            out[n++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            out[n++] = (uint16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else {
            if (n + 1 > size - 1)
                break;
            out[n++] = (uint16_t)c;
        }
    }
    out[n] = 0;
    return n;
}

static char *trim(char *s)
{
    char *end = s + strlen(s);
    while (isspace((unsigned char)*s))
        s++;
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

int64_t GetPrivateProfileString(const uint16_t *section, const uint16_t *key, const uint16_t *def,
                                uint16_t *ret_val, int32_t size, const uint16_t *file_path)
{
    char want_section[1024], want_key[1024], path[4096], line[8192], value[8192];
    int in_section = 0, found = 0;
    FILE *file;

    to_utf8(section, want_section, sizeof want_section);
    to_utf8(key, want_key, sizeof want_key);
    to_utf8(file_path, path, sizeof path);
    file = fopen(path, "r");
    while (file && !found && fgets(line, sizeof line, file)) {
        char *text = line, *eq;
        if (strncmp(text, "\xEF\xBB\xBF", 3) == 0)
            text += 3;
        text = trim(text);
        if (*text == '[') {
            char *close = strchr(text, ']');
            if (close)
                *close = '\0';
            in_section = strcasecmp(trim(text + 1), want_section) == 0;
        } else if (in_section && (eq = strchr(text, '=')) != NULL) {
            *eq = '\0';
            if (strcasecmp(trim(text), want_key) == 0) {
                strcpy(value, trim(eq + 1));
                found = 1;
            }
        }
    }
    if (file)
        fclose(file);
    if (!found)
        to_utf8(def, value, sizeof value);
    return from_utf8((const unsigned char *)value, ret_val, size);
}
