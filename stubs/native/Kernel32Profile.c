/* Stand-in for the profile-string part of KERNEL32.DLL: GetPrivateProfileStringW, which the I/O watch
 * list's PDIAccess P/Invokes to read keys of .ini files. Strings are UTF-16 (wchar on Windows); the
 * file is read as UTF-8/ASCII; section and key names compare without case; a '\' in the path is
 * taken as '/'. Like the Windows call it copies at most nSize - 1 characters plus a terminating
 * zero and returns the number of characters copied. */
#include <stdio.h>
#include <string.h>
#include <ctype.h>
#include <stdint.h>

typedef uint16_t WCHAR;

/* UTF-16 to UTF-8 (characters of the basic plane) */
static void narrow(const WCHAR *w, char *out, size_t size)
{
    size_t n = 0;
    for (; w && *w && n + 4 < size; w++)
    {
        WCHAR c = *w;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | (c >> 6)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | (c >> 12)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

/* UTF-8 to UTF-16 into buf of size characters; returns characters written without the zero */
static int widen(const char *s, WCHAR *buf, int size)
{
    int n = 0;
    const unsigned char *p = (const unsigned char *)s;
    if (size <= 0) return 0;
    while (*p && n < size - 1)
    {
        WCHAR c;
        if (*p < 0x80) c = *p++;
        else if ((*p & 0xE0) == 0xC0 && p[1]) { c = (WCHAR)(((p[0] & 0x1F) << 6) | (p[1] & 0x3F)); p += 2; }
        else if ((*p & 0xF0) == 0xE0 && p[1] && p[2]) { c = (WCHAR)(((p[0] & 0x0F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F)); p += 3; }
        else { c = '?'; p++; }
        buf[n++] = c;
    }
    buf[n] = 0;
    return n;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

int GetPrivateProfileStringW(const WCHAR *appName, const WCHAR *keyName, const WCHAR *deflt,
                             WCHAR *returned, int size, const WCHAR *fileName)
{
    char section[256], key[256], path[1024], value[1024], line[1024];
    int inSection = 0;
    FILE *f;
    narrow(appName, section, sizeof section);
    narrow(keyName, key, sizeof key);
    narrow(deflt, value, sizeof value);
    narrow(fileName, path, sizeof path);
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
    f = fopen(path, "r");
    if (f)
    {
        while (fgets(line, sizeof line, f))
        {
            char *l = trim(line), *eq;
            if (*l == '[')
            {
                char *end = strchr(l, ']');
                if (end) *end = 0;
                inSection = !strcasecmp(trim(l + 1), section);
            }
            else if (inSection && (eq = strchr(l, '=')) != NULL)
            {
                *eq = 0;
                if (!strcasecmp(trim(l), key))
                {
                    snprintf(value, sizeof value, "%s", trim(eq + 1));
                    break;
                }
            }
        }
        fclose(f);
    }
    return widen(value, returned, size);
}
