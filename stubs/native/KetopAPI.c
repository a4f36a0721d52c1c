/* Stand-in for KetopAPI.dll, the pendant's keypad and device driver. KtpAPIInit opens the API;
   KtpReset restarts the device, which here ends the process (after saying so on standard error). */
#include <stdio.h>
#include <stdlib.h>

static int initialized = 0;

unsigned char KtpAPIInit(void)
{
    initialized = 1;
    return 1;
}

unsigned char KtpReset(void)
{
    if (!initialized)
        return 0;
    fprintf(stderr, "KetopAPI: reset requested, the process ends\n");
    fflush(stderr);
    exit(0);
}
