/* Stand-in for AdaptBase.dll, the pendant's native adaptation library. AdaptTrace writes the
   trace text to standard error. There is no native window list here, so AdaptGetActiveWindow
   reports no window (0) and AdaptSetWindowPos fails (0) without moving anything. */
#include <stdint.h>
#include <stdio.h>

/* The text comes as UTF-16 (CharSet.Unicode); it is written out as UTF-8. */
void AdaptTrace(const uint16_t *msg)
{
    if (msg == NULL)
        return;
    for (; *msg; msg++) {
        uint32_t c = *msg;
        if (c >= 0xD800 && c < 0xDC00 && msg[1] >= 0xDC00 && msg[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (msg[1] - 0xDC00);
            msg++;
        }
        if (c < 0x80) {
            fputc((int)c, stderr);
        } else if (c < 0x800) {
            fputc(0xC0 | (c >> 6), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        } else if (c < 0x10000) {
            fputc(0xE0 | (c >> 12), stderr);
            fputc(0x80 | ((c >> 6) & 0x3F), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        } else {
            fputc(0xF0 | (c >> 18), stderr);
            fputc(0x80 | ((c >> 12) & 0x3F), stderr);
            fputc(0x80 | ((c >> 6) & 0x3F), stderr);
            fputc(0x80 | (c & 0x3F), stderr);
        }
    }
    fflush(stderr);
}

uint32_t AdaptGetActiveWindow(void)
{
    return 0;
}

int32_t AdaptSetWindowPos(uint32_t hWnd, uint32_t hWndInsertAfter, int32_t x, int32_t y, int32_t cx, int32_t cy, int32_t uFlags)
{
    (void)hWnd; (void)hWndInsertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)uFlags;
    return 0;
}
