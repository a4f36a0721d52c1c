/* Stand-in for ibddiwnt.dll, the INTERBUS DDI driver (a device): DDIWrapper P/Invokes it by ordinal
 * #2 DevOpenNode, #3 DevCloseNode, #6 MXI_SndMessage and #7 MXI_RcvMessage; DDIWrapper.dll.config maps
 * those ordinals to the functions below.
 * The bus behind it is read from the text file named by the environment variable DDI_BUS_FILE when a
 * node is opened; lines:  name <text> | state <hex> | devices <n> | param <slot> <hex id> <text>
 *                         | diag <slot> <number> <priority> <channel> <hex code> <more> <text>
 * A message sent to the mailbox is answered at once; the replies are kept in the mailbox until read.
 * Words travel high byte first, as on the board. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERR_INVLD_NODE_HD 0x70085
#define ERR_INVLD_PARAM 0x7008D
#define ERR_INVLD_DEV_NAME 0x70091
#define ERR_NO_MORE_HNDL 0x70092
#define ERR_MSG_TOO_LONG 0x7009A
#define ERR_NO_MSG 0x7009B
#define ERR_NO_MORE_MAILBOX 0x7009C

#pragma pack(push, 1)
typedef struct { short msgType; short msgLength; short userId; unsigned short *msgBlk; } MXI_ACCESS;
#pragma pack(pop)

typedef struct { int slot; unsigned id; char text[128]; } PARAM;
typedef struct { int slot, number, priority, channel, code, more; char text[128]; } DIAG;

static char busName[11];
static unsigned busState;
static int devices, nParams, nDiags, handle;
static PARAM params[64];
static DIAG diags[16];
static unsigned short mailbox[16][512];
static int mbHead, mbCount;

static unsigned short swap(unsigned short w) { return (unsigned short)((w << 8) | (w >> 8)); }

static void rest(char *line, int skip, char *out)
{
    char *p = line;
    for (int i = 0; i < skip && p; i++) { p = strchr(p, ' '); if (p) p++; }
    snprintf(out, 128, "%s", p ? p : "");
    out[strcspn(out, "\r\n")] = 0;
}

static void loadBus(void)
{
    const char *path = getenv("DDI_BUS_FILE");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[256], key[16];
    busName[0] = 0; busState = 0; devices = nParams = nDiags = 0;
    if (!f) return;
    while (fgets(line, sizeof line, f))
    {
        if (sscanf(line, "%15s", key) != 1) continue;
        if (!strcmp(key, "name")) { char t[128]; rest(line, 1, t); snprintf(busName, sizeof busName, "%s", t); }
        else if (!strcmp(key, "state")) sscanf(line, "%*s %x", &busState);
        else if (!strcmp(key, "devices")) sscanf(line, "%*s %d", &devices);
        else if (!strcmp(key, "param") && nParams < 64)
        {
            PARAM *p = &params[nParams];
            if (sscanf(line, "%*s %d %x", &p->slot, &p->id) == 2) { rest(line, 3, p->text); nParams++; }
        }
        else if (!strcmp(key, "diag") && nDiags < 16)
        {
            DIAG *d = &diags[nDiags];
            if (sscanf(line, "%*s %d %d %d %d %x %d", &d->slot, &d->number, &d->priority, &d->channel, &d->code, &d->more) == 6)
            { rest(line, 7, d->text); nDiags++; }
        }
    }
    fclose(f);
}

int DevOpenNode(const char *name, unsigned perm, int *hnd)
{
    if (handle) return ERR_NO_MORE_HNDL;
    if (!name || (strncasecmp(name, "ddi", 3) && strcasecmp(name, "commdevice") && strncasecmp(name, "multicom:", 9)))
        return ERR_INVLD_DEV_NAME;
    loadBus();
    mbHead = mbCount = 0;
    *hnd = handle = 1;
    return 0;
}

int DevCloseNode(int hnd)
{
    if (!handle || hnd != handle) return ERR_INVLD_NODE_HD;
    handle = 0;
    return 0;
}

/* packs text bytes high byte first into words starting at w */
static int packText(unsigned short *w, const char *text, int len)
{
    for (int i = 0; i < len; i += 2)
        w[i / 2] = (unsigned short)(((unsigned char)text[i] << 8) | (i + 1 < len ? (unsigned char)text[i + 1] : 0));
    return (len + 1) / 2;
}

/* builds the board's confirmation for a request; returns its word count or 0 for an unknown service */
static int answer(const unsigned short *rq, unsigned short *rp)
{
    int n = 0;
    memset(rp, 0, 512 * sizeof *rp);
    rp[0] = rq[0] | 0x8000;
    switch (rq[0])
    {
    case 0x0351: /* read values: count, then ids */
        rp[2] = 0; rp[3] = rq[2];
        for (int i = 0; i < rq[2] && i < 8; i++)
        {
            rp[4 + 2 * i] = rq[3 + i];
            rp[5 + 2 * i] = rq[3 + i] == 0x0104 ? busState : 0;
        }
        n = 4 + 2 * rq[2];
        break;
    case 0x0309: /* configuration: device count */
        memcpy(rp + 2, rq + 2, 4 * sizeof *rp);
        rp[6] = 0; rp[7] = (unsigned short)devices;
        n = 8;
        break;
    case 0x032A: /* version info: bus master name in words 50-54 */
        packText(rp + 50, busName, 10);
        n = 55;
        break;
    case 0x0081: /* read a device parameter: slot, 0, id, 0 */
        memcpy(rp + 2, rq + 2, 4 * sizeof *rp);
        rp[6] = 0x0001; n = 7; /* object does not exist */
        if (rq[4] == 0x0018)
        {
            for (int i = 0; i < nDiags; i++)
                if (diags[i].slot == rq[2])
                {
                    DIAG *d = &diags[i];
                    int len = (int)strlen(d->text);
                    rp[6] = 0; rp[7] = d->number; rp[8] = (d->priority << 8) | d->channel; rp[9] = d->code;
                    rp[10] = (d->more << 8) | (len ? (unsigned char)d->text[0] : 0);
                    n = 11 + (len > 1 ? packText(rp + 11, d->text + 1, len - 1) : 0);
                    rp[5] = (len + 28) / 2; /* text length in the driver's count */
                    if (n < rp[5] - 3) n = rp[5] - 3;
                    break;
                }
        }
        else
            for (int i = 0; i < nParams; i++)
                if (params[i].slot == rq[2] && params[i].id == rq[4])
                {
                    int len = (int)strlen(params[i].text);
                    rp[5] = (unsigned short)len; rp[6] = 0;
                    n = 7 + packText(rp + 7, params[i].text, len);
                    break;
                }
        break;
    default:
        return 0;
    }
    rp[1] = (unsigned short)(n - 2);
    return n;
}

int MXI_SndMessage(int hnd, MXI_ACCESS *acc)
{
    unsigned short rq[512], *slot;
    int words;
    if (!handle || hnd != handle) return ERR_INVLD_NODE_HD;
    if (!acc || !acc->msgBlk || acc->msgLength < 4) return ERR_INVLD_PARAM;
    if (acc->msgLength > 1024) return ERR_MSG_TOO_LONG;
    if (mbCount == 16) return ERR_NO_MORE_MAILBOX;
    memset(rq, 0, sizeof rq);
    for (int i = 0; i < acc->msgLength / 2; i++) rq[i] = swap(acc->msgBlk[i]);
    slot = mailbox[(mbHead + mbCount) % 16];
    words = answer(rq, slot);
    if (!words) return ERR_INVLD_PARAM;
    for (int i = 0; i < words; i++) slot[i] = swap(slot[i]);
    mbCount++;
    return 0;
}

int MXI_RcvMessage(int hnd, MXI_ACCESS *acc)
{
    unsigned short *msg;
    int bytes;
    if (!handle || hnd != handle) return ERR_INVLD_NODE_HD;
    if (!acc || !acc->msgBlk) return ERR_INVLD_PARAM;
    if (!mbCount) return ERR_NO_MSG;
    msg = mailbox[mbHead];
    bytes = (swap(msg[1]) + 2) * 2;
    if (bytes > acc->msgLength) return ERR_MSG_TOO_LONG;
    memcpy(acc->msgBlk, msg, bytes);
    acc->msgLength = (short)bytes;
    mbHead = (mbHead + 1) % 16; mbCount--;
    return 0;
}
