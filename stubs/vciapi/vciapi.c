/*
 * Stand-in for the Belrilor VCI runtime (the native library "vciapi" that the Belrilor.Vci4
 * wrapper calls). The real runtime drives USB-to-CAN hardware; this one is a single virtual
 * device with one CAN controller and no bus attached. A started controller hands every data
 * frame that a channel transmits to the receive FIFOs of the activated channels whose controller
 * filters let it pass (self-reception), so a program reads back what it sent. The cyclic
 * scheduler only keeps its message table; the assigned receive events are kept but not
 * signalled. No CAN FD, no LIN.
 *
 * Every call returns 0 on success, VCI_DONE for "no more devices" or "transmit FIFO full", or an
 * error code. Build: cc -shared -fPIC -pthread -o libvciapi.so vciapi.c
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define VCI_OK 0
#define VCI_DONE 1
#define VCI_E_ACCESSDENIED ((int)0x80070005)
#define VCI_E_OUTOFMEMORY ((int)0x8007000E)
#define VCI_E_INVALIDARG ((int)0x80070057)

#define OPMODE_STANDARD 0x01
#define OPMODE_EXTENDED 0x02
#define FILTER_STD 1
#define FILTER_EXT 2
#define MSGTYPE_DATA 0
#define FLAG_EXT 0x80
#define CYCLIC_SLOTS 16

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID_;

typedef struct {
    int64_t VciObjectId;
    GUID_ DeviceClass;
    uint16_t DriverVersion[4];
    uint16_t HardwareVersion[4];
    GUID_ UniqueHardwareId;
    char Description[128];
    char Manufacturer[128];
    char dwReserved2[16];
} VCIDEVICEINFO;

typedef struct { uint16_t BusCtrlCount; uint16_t BusCtrlTypes[32]; } VCIDEVICECAPS;
typedef struct { uint16_t BusSocketCount; } BALFEATURES;
typedef struct {
    uint32_t dwFeatures, dwClockFreq, dwTscDivisor, dwCmsDivisor, dwCmsMaxTicks, dwDtxDivisor, dwDtxMaxTicks;
} CANCAPABILITIES;
typedef struct { int32_t fActivated; } CANCHANSTATUS;
typedef struct { uint8_t bType, bFlags; } CANMSGINFO;
typedef struct { uint32_t dwTime, dwMsgId; CANMSGINFO uMsgInfo; uint8_t abData[8]; } CANMSG;
typedef struct { uint32_t dwMsgId; uint16_t wCycleTime; uint8_t bIncrMode, bByteIndex; } CANCYCLICTXMSG;

enum kind { K_DEVMAN = 1, K_ENUM, K_DEVICE, K_BAL, K_SOCKET, K_CONTROL, K_SCHEDULER, K_CHANNEL, K_READER, K_WRITER };

typedef struct { int kind; int refs; } object;
typedef struct { object h; int pos; } enumerator;
typedef struct { CANMSG *buf; uint16_t size, head, count; } fifo;

typedef struct channel {
    object h;
    struct channel *next;
    int exclusive, activated;
    fifo rx, tx;
} channel;

typedef struct { object h; channel *chn; uint16_t threshold; void *event; } fifo_end;

/* The one controller of the one device, shared by every socket opened on it. */
static struct {
    int initialized, started, opmode;
    uint8_t bt0, bt1;
    uint32_t code[3], mask[3];
    channel *channels;
    struct { int used, running; uint16_t count; CANCYCLICTXMSG msg; } cyclic[CYCLIC_SLOTS];
    int scheduler_running;
} ctl;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void *new_object(size_t size, int kind)
{
    object *o = calloc(1, size);
    if (o) {
        o->kind = kind;
        o->refs = 1;
    }
    return o;
}

static uint32_t now_us(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000000u + ts.tv_nsec / 1000);
}

static int fifo_put(fifo *f, const CANMSG *m)
{
    if (f->count >= f->size)
        return 0;
    f->buf[(f->head + f->count) % f->size] = *m;
    f->count++;
    return 1;
}

static int fifo_get(fifo *f, CANMSG *m)
{
    if (f->count == 0)
        return 0;
    *m = f->buf[f->head];
    f->head = (uint16_t)((f->head + 1) % f->size);
    f->count--;
    return 1;
}

static int fifo_alloc(fifo *f, uint16_t size)
{
    CANMSG *buf = calloc(size, sizeof(CANMSG));
    if (!buf)
        return 0;
    free(f->buf);
    f->buf = buf;
    f->size = size;
    f->head = f->count = 0;
    return 1;
}

/* Self-reception: the frame reaches every activated channel if the controller takes it. */
static void deliver(const CANMSG *m)
{
    int ext = (m->uMsgInfo.bFlags & FLAG_EXT) != 0;
    int filter = ext ? FILTER_EXT : FILTER_STD;
    if (!(ctl.opmode & (ext ? OPMODE_EXTENDED : OPMODE_STANDARD)))
        return;
    if (((m->dwMsgId ^ ctl.code[filter]) & ctl.mask[filter]) != 0)
        return;
    CANMSG r = *m;
    r.dwTime = now_us();
    for (channel *c = ctl.channels; c; c = c->next)
        if (c->activated)
            fifo_put(&c->rx, &r);
}

static void flush_transmit_fifos(void)
{
    CANMSG m;
    for (channel *c = ctl.channels; c; c = c->next)
        while (fifo_get(&c->tx, &m))
            deliver(&m);
}

static void release_locked(object *o)
{
    if (--o->refs > 0)
        return;
    if (o->kind == K_CHANNEL) {
        channel *c = (channel *)o, **p = &ctl.channels;
        while (*p && *p != c)
            p = &(*p)->next;
        if (*p)
            *p = c->next;
        free(c->rx.buf);
        free(c->tx.buf);
    } else if (o->kind == K_READER || o->kind == K_WRITER) {
        release_locked(&((fifo_end *)o)->chn->h);
    }
    free(o);
}

int vciInitialize(void)
{
    return VCI_OK;
}

int vciRelease(object *o)
{
    if (!o)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    release_locked(o);
    pthread_mutex_unlock(&lock);
    return VCI_OK;
}

static int open_object(void **pp, size_t size, int kind)
{
    if (!pp)
        return VCI_E_INVALIDARG;
    *pp = new_object(size, kind);
    return *pp ? VCI_OK : VCI_E_OUTOFMEMORY;
}

int vciGetDeviceManager(void **ppDevMan)
{
    return open_object(ppDevMan, sizeof(object), K_DEVMAN);
}

int vciEnumDevices(object *pDevMan, void **ppEnum)
{
    if (!pDevMan)
        return VCI_E_INVALIDARG;
    return open_object(ppEnum, sizeof(enumerator), K_ENUM);
}

int vciEnumDeviceNext(enumerator *e, VCIDEVICEINFO *info)
{
    static const GUID_ deviceClass = { 0x5A2B8C01, 0x7E41, 0x4C3D, { 0x9A, 0x10, 0x3F, 0x62, 0x0B, 0xD4, 0x11, 0x01 } };
    if (!e || !info)
        return VCI_E_INVALIDARG;
    if (e->pos > 0)
        return VCI_DONE;
    e->pos++;
    memset(info, 0, sizeof(*info));
    info->VciObjectId = 1;
    info->DeviceClass = deviceClass;
    info->UniqueHardwareId = deviceClass;
    info->UniqueHardwareId.Data4[7] = 0x02;
    info->DriverVersion[0] = info->HardwareVersion[0] = 1;
    strcpy(info->Description, "Virtual USB-to-CAN adapter");
    strcpy(info->Manufacturer, "vciapi stand-in");
    strcpy(info->dwReserved2, "HW000001");
    return VCI_OK;
}

int vciEnumDeviceReset(enumerator *e)
{
    if (!e)
        return VCI_E_INVALIDARG;
    e->pos = 0;
    return VCI_OK;
}

int vciOpenDevice(int64_t vciObjectId, void **ppDevice)
{
    if (vciObjectId != 1)
        return VCI_E_INVALIDARG;
    return open_object(ppDevice, sizeof(object), K_DEVICE);
}

int vciDeviceGetCaps(object *pDevice, VCIDEVICECAPS *caps)
{
    if (!pDevice || !caps)
        return VCI_E_INVALIDARG;
    memset(caps, 0, sizeof(*caps));
    caps->BusCtrlCount = 1;
    caps->BusCtrlTypes[0] = 0x0101; /* CAN bus, controller type 1 */
    return VCI_OK;
}

int vciDeviceOpenBal(object *pDevice, void **ppBal)
{
    if (!pDevice)
        return VCI_E_INVALIDARG;
    return open_object(ppBal, sizeof(object), K_BAL);
}

int balGetFeatures(object *pBal, BALFEATURES *features)
{
    if (!pBal || !features)
        return VCI_E_INVALIDARG;
    features->BusSocketCount = 1;
    return VCI_OK;
}

static int open_socket(object *pBal, uint8_t portNo, void **pp, int kind)
{
    if (!pBal || portNo != 0)
        return VCI_E_INVALIDARG;
    return open_object(pp, sizeof(object), kind);
}

int balOpenCanSocket(object *pBal, uint8_t portNo, void **pp) { return open_socket(pBal, portNo, pp, K_SOCKET); }
int balOpenCanControl(object *pBal, uint8_t portNo, void **pp) { return open_socket(pBal, portNo, pp, K_CONTROL); }
int balOpenCanScheduler(object *pBal, uint8_t portNo, void **pp) { return open_socket(pBal, portNo, pp, K_SCHEDULER); }

int canSocketGetCaps(object *pSocket, CANCAPABILITIES *caps)
{
    if (!pSocket || !caps)
        return VCI_E_INVALIDARG;
    memset(caps, 0, sizeof(*caps));
    caps->dwFeatures = 0x0001 | 0x0002 | 0x0004 | 0x0080; /* std/ext, mixed, remote, scheduler */
    caps->dwClockFreq = 16000000;
    caps->dwTscDivisor = 16;                              /* time stamps in microseconds */
    caps->dwCmsDivisor = 16000;                           /* scheduler ticks of 1 ms */
    caps->dwCmsMaxTicks = 0xFFFF;
    return VCI_OK;
}

int canSocketCreateChannel(object *pSocket, int exclusive, void **ppChannel)
{
    int result = VCI_OK;
    if (!pSocket || !ppChannel)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    for (channel *c = ctl.channels; c; c = c->next)
        if (exclusive || c->exclusive)
            result = VCI_E_ACCESSDENIED;
    if (result == VCI_OK) {
        channel *c = new_object(sizeof(channel), K_CHANNEL);
        if (c) {
            c->exclusive = exclusive;
            c->next = ctl.channels;
            ctl.channels = c;
            *ppChannel = c;
        } else {
            result = VCI_E_OUTOFMEMORY;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int canChannelInitialize(channel *c, uint16_t rxSize, uint16_t txSize)
{
    int result = VCI_OK;
    if (!c || rxSize == 0 || txSize == 0)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    if (c->activated)
        result = VCI_E_ACCESSDENIED;
    else if (!fifo_alloc(&c->rx, rxSize) || !fifo_alloc(&c->tx, txSize))
        result = VCI_E_OUTOFMEMORY;
    pthread_mutex_unlock(&lock);
    return result;
}

static int set_activated(channel *c, int activated)
{
    if (!c)
        return VCI_E_INVALIDARG;
    if (!c->rx.buf)
        return VCI_E_ACCESSDENIED;
    pthread_mutex_lock(&lock);
    c->activated = activated;
    pthread_mutex_unlock(&lock);
    return VCI_OK;
}

int canChannelActivate(channel *c) { return set_activated(c, 1); }
int canChannelDeactivate(channel *c) { return set_activated(c, 0); }

int canChannelGetStatus(channel *c, CANCHANSTATUS *status)
{
    if (!c || !status)
        return VCI_E_INVALIDARG;
    status->fActivated = c->activated;
    return VCI_OK;
}

static int open_fifo_end(channel *c, void **pp, int kind)
{
    if (!c || !pp)
        return VCI_E_INVALIDARG;
    if (!c->rx.buf)
        return VCI_E_ACCESSDENIED;
    fifo_end *f = new_object(sizeof(fifo_end), kind);
    if (!f)
        return VCI_E_OUTOFMEMORY;
    pthread_mutex_lock(&lock);
    c->h.refs++;
    pthread_mutex_unlock(&lock);
    f->chn = c;
    *pp = f;
    return VCI_OK;
}

int canChannelGetReader(channel *c, void **ppReader) { return open_fifo_end(c, ppReader, K_READER); }
int canChannelGetWriter(channel *c, void **ppWriter) { return open_fifo_end(c, ppWriter, K_WRITER); }

static int set_threshold(fifo_end *f, int kind, uint16_t threshold)
{
    if (!f || f->h.kind != kind)
        return VCI_E_INVALIDARG;
    f->threshold = threshold;
    return VCI_OK;
}

int fifoReaderSetThreshold(fifo_end *f, uint16_t threshold) { return set_threshold(f, K_READER, threshold); }
int fifoWriterSetThreshold(fifo_end *f, uint16_t threshold) { return set_threshold(f, K_WRITER, threshold); }

int fifoReaderAssignEvent(fifo_end *f, void *hEvent)
{
    if (!f || f->h.kind != K_READER)
        return VCI_E_INVALIDARG;
    f->event = hEvent;
    return VCI_OK;
}

int fifoReaderGetMessages(fifo_end *f, CANMSG *msgs, uint16_t maxCount, uint16_t *count)
{
    uint16_t n = 0;
    if (!f || f->h.kind != K_READER || !msgs || !count)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    while (n < maxCount && fifo_get(&f->chn->rx, &msgs[n]))
        n++;
    pthread_mutex_unlock(&lock);
    *count = n;
    return VCI_OK;
}

int fifoWriterPutMessage(fifo_end *f, const CANMSG *msg)
{
    int result = VCI_OK;
    if (!f || f->h.kind != K_WRITER || !msg || msg->uMsgInfo.bType != MSGTYPE_DATA || (msg->uMsgInfo.bFlags & 0x0F) > 8)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    if (!f->chn->activated)
        result = VCI_E_ACCESSDENIED;
    else if (!fifo_put(&f->chn->tx, msg))
        result = VCI_DONE;
    else if (ctl.started)
        flush_transmit_fifos();
    pthread_mutex_unlock(&lock);
    return result;
}

/* Initializing stops the controller and opens both acceptance filters. */
int canControlInitLine(object *pControl, uint8_t opMode, uint8_t bt0, uint8_t bt1)
{
    if (!pControl || !(opMode & (OPMODE_STANDARD | OPMODE_EXTENDED)))
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    ctl.started = 0;
    ctl.initialized = 1;
    ctl.opmode = opMode;
    ctl.bt0 = bt0;
    ctl.bt1 = bt1;
    memset(ctl.code, 0, sizeof(ctl.code));
    memset(ctl.mask, 0, sizeof(ctl.mask));
    pthread_mutex_unlock(&lock);
    return VCI_OK;
}

int canControlSetAccFilter(object *pControl, uint8_t select, uint32_t code, uint32_t mask)
{
    if (!pControl || (select != FILTER_STD && select != FILTER_EXT))
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    ctl.code[select] = code;
    ctl.mask[select] = mask;
    pthread_mutex_unlock(&lock);
    return VCI_OK;
}

int canControlStartLine(object *pControl)
{
    int result = VCI_OK;
    if (!pControl)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    if (!ctl.initialized) {
        result = VCI_E_ACCESSDENIED;
    } else {
        ctl.started = 1;
        flush_transmit_fifos();
    }
    pthread_mutex_unlock(&lock);
    return result;
}

/* Reset stops the controller, drops the frames still waiting to go out and needs a new InitLine. */
int canControlResetLine(object *pControl)
{
    if (!pControl)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    ctl.started = 0;
    ctl.initialized = 0;
    for (channel *c = ctl.channels; c; c = c->next)
        c->tx.count = 0;
    pthread_mutex_unlock(&lock);
    return VCI_OK;
}

int canSchedulerReset(object *pScheduler)
{
    if (!pScheduler)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    memset(ctl.cyclic, 0, sizeof(ctl.cyclic));
    ctl.scheduler_running = 0;
    pthread_mutex_unlock(&lock);
    return VCI_OK;
}

int canSchedulerResume(object *pScheduler)
{
    if (!pScheduler)
        return VCI_E_INVALIDARG;
    ctl.scheduler_running = 1;
    return VCI_OK;
}

int canSchedulerAddMessage(object *pScheduler, const CANCYCLICTXMSG *msg, uint16_t *handle)
{
    int result = VCI_E_OUTOFMEMORY;
    if (!pScheduler || !msg || !handle)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    for (uint16_t i = 0; i < CYCLIC_SLOTS && result != VCI_OK; i++) {
        if (!ctl.cyclic[i].used) {
            ctl.cyclic[i].used = 1;
            ctl.cyclic[i].running = 0;
            ctl.cyclic[i].msg = *msg;
            *handle = i;
            result = VCI_OK;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

static int set_cyclic(object *pScheduler, uint16_t handle, int used, int running, uint16_t count)
{
    int result = VCI_OK;
    if (!pScheduler || handle >= CYCLIC_SLOTS)
        return VCI_E_INVALIDARG;
    pthread_mutex_lock(&lock);
    if (!ctl.cyclic[handle].used) {
        result = VCI_E_INVALIDARG;
    } else {
        ctl.cyclic[handle].used = used;
        ctl.cyclic[handle].running = running;
        ctl.cyclic[handle].count = count;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

int canSchedulerRemMessage(object *s, uint16_t handle) { return set_cyclic(s, handle, 0, 0, 0); }
int canSchedulerStartMessage(object *s, uint16_t handle, uint16_t count) { return set_cyclic(s, handle, 1, 1, count); }
int canSchedulerStopMessage(object *s, uint16_t handle) { return set_cyclic(s, handle, 1, 0, 0); }
