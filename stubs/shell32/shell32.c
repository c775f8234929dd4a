/* Stand-in for Windows' shell32.dll SetUserTile (exported by ordinal 262): instead of setting the
 * account picture, it copies the picture file into the folder that USER_ACCOUNT_PICTURES names
 * (the working directory when unset) as DOMAIN+user.bmp. stubs/start renames the symbol to #262. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)

/* Writes the UTF-16 string s as UTF-8 into out. */
static void utf16_to_utf8(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    while (*s && n + 4 < size) {
        uint32_t c = *s++;
        if (c >= 0xD800 && c < 0xDC00 && *s >= 0xDC00 && *s < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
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

int SetUserTile(const uint16_t *username, int reserved, const uint16_t *picpath)
{
    char user[1024], source[4096], target[4096], buffer[8192], *p;
    const char *folder = getenv("USER_ACCOUNT_PICTURES");
    size_t count;
    int result = S_OK;
    FILE *in, *out;

    (void)reserved;
    utf16_to_utf8(username, user, sizeof user);
    for (p = user; *p; p++)
        if (*p == '\\')
            *p = '+';
    utf16_to_utf8(picpath, source, sizeof source);
    snprintf(target, sizeof target, "%s/%s.bmp", folder ? folder : ".", user);

    if (!(in = fopen(source, "rb")))
        return E_FAIL;
    if (!(out = fopen(target, "wb"))) {
        fclose(in);
        return E_FAIL;
    }
    while ((count = fread(buffer, 1, sizeof buffer, in)) > 0)
        if (fwrite(buffer, 1, count, out) != count)
            result = E_FAIL;
    if (ferror(in))
        result = E_FAIL;
    fclose(in);
    if (fclose(out) != 0)
        result = E_FAIL;
    return result;
}
