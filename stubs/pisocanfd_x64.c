/* Stand-in of the CAN FD board and its driver pisocanfd_x64.dll, for machines without the card:
   two boards of two ports each, the ports of a board sharing one bus. */
#include <string.h>
#include <time.h>

enum { CANFD_OK, CANFD_ERR_BOARD, CANFD_ERR_PORT, CANFD_ERR_INACTIVE, CANFD_ERR_DLC, CANFD_ERR_NOACK, CANFD_ERR_EMPTY };
enum { BOARDS = 2, PORTS = 2, QUEUE = 64, ST_BUSON = 1, ST_WAITING = 2, ST_PASSIVE = 4 };

typedef unsigned char u8;
typedef unsigned short u16;
typedef unsigned int u32;
typedef struct { u8 mode, type, dlc, data[64]; u32 id; unsigned long long ts; } Frame;
typedef struct { u8 on, filter, format, opmode, isocrc, fifo, tec, rec; u16 nsp, dsp; u32 acc, mask, nbr, dbr, sent, recvd, cnt; Frame q[QUEUE]; } Port;
typedef struct { u8 active, irq, test; Port p[PORTS]; } Board;

static Board boards[BOARDS];
static const u8 LEN[16] = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };

#define BOARD if (bn >= BOARDS) return CANFD_ERR_BOARD; Board *b = &boards[bn];
#define PORT BOARD if (pn >= PORTS) return CANFD_ERR_PORT; \
    if (!b->active) return CANFD_ERR_INACTIVE; Port *p = &b->p[pn];
#define OPTION(Set, Get, field) \
    u16 Set(u8 bn, u8 pn, u8 v) { PORT p->field = v; return 0; } \
    u16 Get(u8 bn, u8 pn, u8 *v) { PORT *v = p->field; return 0; }

u16 CANFD_GetDllVersion(u16 *v) { *v = 0x0100; return 0; }
u16 CANFD_TotalBoard(u8 *n) { *n = BOARDS; return 0; }
u16 CANFD_GetCardBoardSwitchNo(u8 bn, u8 *sw) { BOARD *sw = bn; return 0; }
u16 CANFD_GetCardBoardID(u8 bn, u8 *id) { BOARD *id = 0xA0 + bn; return 0; }
u16 CANFD_GetCardPortNum(u8 bn, u8 *n) { BOARD *n = PORTS; return 0; }
u16 CANFD_GetCardFPGAFWVer(u8 bn, u8 *v) { BOARD *v = 0x10; return 0; }

u16 CANFD_GetBoardInf(u8 bn, u16 *vid, u16 *did, u16 *svid, u16 *sdid, u16 *saux, u16 *irq, u8 *id, u8 *sw)
{
    BOARD *vid = *svid = 0xFFF0; *did = *sdid = 0x0CFD; *saux = 0; *irq = 16 + bn;
    CANFD_GetCardBoardID(bn, id);
    return CANFD_GetCardBoardSwitchNo(bn, sw);
}

u16 CANFD_ActiveBoard(u8 bn) { BOARD b->active = 1; return 0; }
u16 CANFD_BoardIsActive(u8 bn, u8 *a) { BOARD *a = b->active; return 0; }

u16 CANFD_CloseBoard(u8 bn) { BOARD b->active = 0; for (int i = 0; i < PORTS; i++) b->p[i].on = b->p[i].cnt = 0; return 0; }

u16 CANFD_Init(u8 bn, u8 pn) { PORT p->on = 1; return 0; }
u16 CANFD_Reset(u8 bn, u8 pn) { PORT p->on = p->tec = p->rec = p->cnt = p->sent = p->recvd = 0; return 0; }

u16 CANFD_SetBitRate(u8 bn, u8 pn, u32 n, u32 d) { PORT p->nbr = n; p->dbr = d; return 0; }
u16 CANFD_GetBitRate(u8 bn, u8 pn, u32 *n, u32 *d) { PORT *n = p->nbr; *d = p->dbr; return 0; }

u16 CANFD_SetBitRateWithSP(u8 bn, u8 pn, u32 n, u32 d, u16 nsp, u16 dsp) { PORT p->nsp = nsp; p->dsp = dsp; return CANFD_SetBitRate(bn, pn, n, d); }
u16 CANFD_GetBitRateWithSP(u8 bn, u8 pn, u32 *n, u32 *d, u16 *nsp, u16 *dsp) { PORT *nsp = p->nsp; *dsp = p->dsp; return CANFD_GetBitRate(bn, pn, n, d); }

u16 CANFD_SetFilter(u8 bn, u8 pn, u8 f, u32 acc, u32 mask) { PORT p->filter = 1; p->format = f; p->acc = acc; p->mask = mask; return 0; }
u16 CANFD_SetFilterFormat(u8 bn, u8 pn, u8 f) { return CANFD_SetFilter(bn, pn, f, 0, 0); }
u16 CANFD_SetFilterAllPass(u8 bn, u8 pn) { PORT p->filter = 0; return 0; }

OPTION(CANFD_SetOPMode, CANFD_GetOPMode, opmode)
OPTION(CANFD_SetISOCRCEn, CANFD_GetISOCRCEn, isocrc)
OPTION(CANFD_SetFIFOStatus, CANFD_GetFIFOStatus, fifo)

u16 CANFD_GetCANStatus(u8 bn, u8 pn, u16 *st, u8 *tec, u8 *rec)
{
    PORT *st = (p->on ? ST_BUSON : 0) | (p->cnt ? ST_WAITING : 0) | (p->tec >= 128 ? ST_PASSIVE : 0);
    *tec = p->tec; *rec = p->rec;
    return 0;
}

u16 CANFD_GetBUSDiagnostic(u8 bn, u8 pn, u32 *d0, u32 *d1) { PORT *d0 = p->sent; *d1 = p->recvd; return 0; }

u16 CANFD_InstallIrq(u8 bn) { BOARD b->irq = 1; return 0; }
u16 CANFD_RemoveIrq(u8 bn) { BOARD b->irq = b->test = 0; return 0; }

u16 CANFD_GetIrqStatus(u8 bn, u8 *st)
{
    BOARD *st = b->test;
    for (int i = 0; b->irq && i < PORTS; i++)
        *st |= b->p[i].cnt ? 1 << i : 0;
    b->test = 0;
    return 0;
}

static u16 trig(u8 bn, u8 bit) { BOARD if (!b->active) return CANFD_ERR_INACTIVE; b->test |= b->irq ? bit : 0; return 0; }

u16 CANFD_TrigTestFPGAFunc(u8 bn) { return trig(bn, 0x40); }
u16 CANFD_TrigTestFPGAFunc2(u8 bn) { return trig(bn, 0x80); }

u16 CANFD_SendCANMsg(u8 bn, u8 pn, u8 mode, u32 id, u8 type, u8 dlc, u8 *data)
{
    PORT if (dlc > 15) return CANFD_ERR_DLC;
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    Frame f = { mode, type, dlc, { 0 }, id, t.tv_sec * 1000000ULL + t.tv_nsec / 1000 };
    memcpy(f.data, data, LEN[dlc]);
    int taken = 0;
    for (int i = 0; i < PORTS; i++)
    {
        Port *r = &b->p[i];
        if (i == pn || !r->on || (r->filter && (r->format != mode || ((id ^ r->acc) & r->mask))))
            continue;
        taken = 1;
        if (r->cnt < QUEUE)
            r->q[r->cnt++] = f, r->recvd++;
        else if (r->rec < 255)
            r->rec++;
    }
    if (!taken)
    {
        p->tec = p->tec > 247 ? 255 : p->tec + 8;
        return CANFD_ERR_NOACK;
    }
    p->sent++;
    return 0;
}

u16 CANFD_RecvCANMsgCnt(u8 bn, u8 pn, u16 *n) { PORT *n = p->cnt; return 0; }

u16 CANFD_RecvCANMsg(u8 bn, u8 pn, u8 *mode, u32 *id, u8 *type, u8 *dlc, u8 *data, u32 *hts, u32 *lts)
{
    PORT if (!p->cnt) return CANFD_ERR_EMPTY;
    Frame f = p->q[0];
    memmove(p->q, p->q + 1, --p->cnt * sizeof(Frame));
    *mode = f.mode; *id = f.id; *type = f.type; *dlc = f.dlc;
    memcpy(data, f.data, LEN[f.dlc]);
    *hts = (u32)(f.ts >> 32); *lts = (u32)f.ts;
    return 0;
}
