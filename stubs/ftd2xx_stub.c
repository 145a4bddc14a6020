/*
 * Stand-in for the FTDI D2XX driver (FTD2XX.DLL), the ALNORIA programmer (USB adapter) and the
 * ALNORIA devices on its bus. It is not the vendor's driver and talks to no hardware: it models the
 * bus from the callers in src/.
 *
 * Build:  gcc -shared -fPIC -o stubs/libftd2xx_stub.so stubs/ftd2xx_stub.c -ldl -lpthread
 * Use:    LD_PRELOAD=<path>/libftd2xx_stub.so ALNORIA_BUS_FILE=<bus file> mono ALNORIA.exe
 * Mono resolves kernel32.dll to its own process, so the preloaded LoadLibrary, GetProcAddress and
 * FreeLibrary below are what FTDIWrapper finds; LoadLibrary("FTD2XX.DLL") hands out this library.
 *
 * The bus file (named by ALNORIA_BUS_FILE) is re-read when the device list is made and when the
 * driver version is polled; an opened programmer that is gone from it counts as unplugged. Lines:
 *   # comment
 *   programmer <serial> <location id> <description, to the end of the line>
 *   device <product id> <revision> <firmware version> <compatible id> <mode> <accdir> <speed>
 *          <in1> <in2> <err1> <err2> <fuse1> <fuse2> <comdir> <legacy> [<flash pages>]  (one line)
 * Each device line belongs to the programmer above it, in bus order from the programmer's end.
 * legacy 1 answers the info requests in the old layout (no compatible id byte). Flash pages (1024
 * bytes each, 256 when left out) bound what may be erased: a larger image fails on that device.
 * Devices start without address, out of firmware mode; they get their state when the programmer is
 * opened and keep it until it is closed.
 *
 * FT_GetModemStatus: CTS and DSR (0x10 | 0x20) while opened, plus the line status bit break
 * interrupt (0x10 << 8) while XOUT (break) is held.
 * Every frame received, every answer and every LED change is logged to stderr.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED };
enum { SUCCESS = 0, BUSY = 1, FAILED = 2, UNKNOWN = 10 };
#define MAX_PROGRAMMERS 16
#define MAX_DEVICES 64
#define PAGES 256
#define CHUNKS 8

typedef struct {
    unsigned product, revision, firmware, compatible, mode, accdir, speed;
    unsigned in1, in2, err1, err2, fuse1, fuse2, comdir, legacy, pages;
    unsigned char address, firmware_mode, erased_any;
    unsigned short leds;
    unsigned char erased[PAGES], written[PAGES], result[256], busy[256];
} device;

typedef struct {
    char serial[16], description[64];
    unsigned location;
    int device_count;
    device devices[MAX_DEVICES];
} programmer;

typedef struct {
    programmer bus;
    int xout;
    unsigned event_mask;
    unsigned char rx[65536], tx[1024];
    int rx_length, tx_length;
} port;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static programmer list[MAX_PROGRAMMERS];
static int list_count;
static port *ports[MAX_PROGRAMMERS];

static void reset_device(device *d)
{
    d->address = 0;
    d->firmware_mode = 0;
    d->erased_any = 0;
    d->leds = 0;
    memset(d->erased, 0, sizeof d->erased);
    memset(d->written, 0, sizeof d->written);
    memset(d->result, UNKNOWN, sizeof d->result);
    memset(d->busy, 0, sizeof d->busy);
}

static void load_bus_file(void)
{
    const char *name = getenv("ALNORIA_BUS_FILE");
    FILE *f = name ? fopen(name, "r") : NULL;
    char line[512];
    list_count = 0;
    if (!f)
        return;
    while (fgets(line, sizeof line, f)) {
        programmer *p = &list[list_count];
        device d;
        int n = 0;
        line[strcspn(line, "\r\n")] = 0;
        if (list_count < MAX_PROGRAMMERS && sscanf(line, "programmer %15s %i %n", p->serial, &p->location, &n) == 2 && n) {
            snprintf(p->description, sizeof p->description, "%s", line + n);
            p->device_count = 0;
            list_count++;
        } else if (list_count && (d.pages = PAGES) && sscanf(line, "device %i %i %i %i %i %i %i %i %i %i %i %i %i %i %i %i",
                       &d.product, &d.revision, &d.firmware, &d.compatible, &d.mode, &d.accdir, &d.speed,
                       &d.in1, &d.in2, &d.err1, &d.err2, &d.fuse1, &d.fuse2, &d.comdir, &d.legacy, &d.pages) >= 15
                   && list[list_count - 1].device_count < MAX_DEVICES) {
            reset_device(&d);
            d.pages = d.pages < PAGES ? d.pages : PAGES;
            list[list_count - 1].devices[list[list_count - 1].device_count++] = d;
        }
    }
    fclose(f);
}

static port *find_port(void *handle)
{
    for (int i = 0; i < MAX_PROGRAMMERS; i++)
        if (ports[i] && ports[i] == handle)
            return ports[i];
    return NULL;
}

static port *find_port_at(unsigned location)
{
    for (int i = 0; i < MAX_PROGRAMMERS; i++)
        if (ports[i] && ports[i]->bus.location == location)
            return ports[i];
    return NULL;
}

static unsigned char crc8(const unsigned char *data, int length)
{
    unsigned char crc = 0;
    for (int i = 0; i < length; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 0x80) ? (unsigned char)((crc << 1) ^ 0x07) : (unsigned char)(crc << 1);
    }
    return crc;
}

static void log_bytes(const char *what, const unsigned char *data, int length)
{
    fprintf(stderr, "[ftd2xx stub] %s", what);
    for (int i = 0; i < length; i++)
        fprintf(stderr, " %02x", data[i]);
    fprintf(stderr, "\n");
}

static void queue(port *p, const unsigned char *data, int length)
{
    if (p->rx_length + length > (int)sizeof p->rx)
        return;
    memcpy(p->rx + p->rx_length, data, length);
    p->rx_length += length;
}

static void answer(port *p, unsigned char sender, unsigned char command, const unsigned char *payload, int length)
{
    unsigned char frame[260] = { sender, command, (unsigned char)length };
    memcpy(frame + 3, payload, length);
    frame[3 + length] = crc8(frame, 3 + length);
    log_bytes("answer:", frame, 4 + length);
    queue(p, frame, 4 + length);
}

static device *at_address(port *p, int address)
{
    for (int i = 0; i < p->bus.device_count; i++)
        if (address != 0 && p->bus.devices[i].address == address)
            return &p->bus.devices[i];
    return NULL;
}

static void enumerate(port *p, unsigned char address, unsigned char new_address)
{
    unsigned char result;
    int next = 0;
    if (address != 0) {
        device *last = at_address(p, address);
        if (!last)
            return;
        next = (int)(last - p->bus.devices) + 1;
        if (next == p->bus.device_count) {
            result = 1;
            answer(p, address, 'a', &result, 1);
            return;
        }
    }
    if (next >= p->bus.device_count)
        return;
    p->bus.devices[next].address = new_address;
    result = SUCCESS;
    answer(p, new_address, 'a', &result, 1);
}

static void send_info(port *p, device *d, int extended)
{
    unsigned char info[8] = {
        (unsigned char)d->product, (unsigned char)(d->product >> 8),
        (unsigned char)(((d->product >> 16) & 0x0f) | d->fuse1 << 4 | d->fuse2 << 5 | d->comdir << 6),
        (unsigned char)d->revision, (unsigned char)d->compatible, (unsigned char)d->firmware,
        (unsigned char)((d->mode & 0x0f) | d->accdir << 4),
        (unsigned char)((d->speed & 0x0f) | d->in1 << 4 | d->in2 << 5 | d->err1 << 6 | d->err2 << 7) };
    if (d->legacy) {
        memmove(info + 4, info + 5, 3);
        answer(p, d->address, extended ? 'D' : 'C', info, extended ? 7 : 5);
    } else {
        answer(p, d->address, extended ? 'F' : 'E', info, extended ? 8 : 6);
    }
}

static unsigned char validate(device *d)
{
    if (!d->erased_any)
        return FAILED;
    for (int page = 0; page < PAGES; page++)
        if (d->erased[page] && d->written[page] != (1 << CHUNKS) - 1)
            return FAILED;
    return SUCCESS;
}

static void broadcast(port *p, device *d, unsigned char command, const unsigned char *payload, int length)
{
    unsigned char operation = length > 1 ? payload[1] : 0, result;
    switch (command) {
    case 'C': case 'D':
        send_info(p, d, command == 'D');
        break;
    case 0x89:
        result = d->firmware_mode && length == 4 && payload[2] + payload[3] <= (int)d->pages ? SUCCESS : FAILED;
        for (int page = payload[2]; result == SUCCESS && page < payload[2] + payload[3]; page++) {
            d->erased[page] = 1;
            d->written[page] = 0;
            d->erased_any = 1;
        }
        d->result[operation] = result;
        d->busy[operation] = 1; /* erasing takes a while: the first question answers Busy */
        break;
    case 0x87:
        result = d->firmware_mode && length == 132 && d->erased[payload[2]] && payload[3] < CHUNKS ? SUCCESS : FAILED;
        if (result == SUCCESS)
            d->written[payload[2]] |= 1 << payload[3];
        d->result[operation] = result;
        break;
    case 0x86:
        d->leds = length == 4 ? (unsigned short)(payload[2] | payload[3] << 8) : 0;
        fprintf(stderr, "[ftd2xx stub] LEDs of device %d: %s, mask 0x%03x\n", d->address,
                (d->leds >> 14) == 2 ? "flashing" : (d->leds >> 14) == 1 ? "on" : "off", d->leds & 0x3ff);
        d->result[operation] = SUCCESS;
        break;
    case 0x40:
        result = d->busy[operation] ? BUSY : d->result[operation];
        d->busy[operation] = 0;
        answer(p, d->address, '@', &result, 1);
        break;
    case 0x85:
        result = d->result[operation] = validate(d);
        answer(p, d->address, '=', &result, 1);
        break;
    case 0x65:
        d->firmware_mode = 0;
        break;
    }
}

static void receive(port *p, const unsigned char *frame, int length)
{
    unsigned char receiver = frame[0], command = frame[1];
    const unsigned char *payload = frame + 3;
    log_bytes("received:", frame, length);
    if (crc8(frame, length) != 0) {
        fprintf(stderr, "[ftd2xx stub] bad CRC, frame ignored\n");
        return;
    }
    if (command == 'f') {
        for (int i = 0; i < p->bus.device_count && !p->xout; i++)
            p->bus.devices[i].firmware_mode = 1;
        queue(p, (const unsigned char *)"f", 1);
        return;
    }
    if (p->xout)
        return;
    if (command == 'a') {
        if (frame[2] >= 1)
            enumerate(p, receiver, payload[0]);
        return;
    }
    for (int address = frame[2] ? payload[0] : receiver; address <= receiver; address++) {
        device *d = at_address(p, address);
        if (d)
            broadcast(p, d, command, payload, frame[2]);
    }
}

void *LoadLibrary(const char *name)
{
    const char *file = name ? name + strlen(name) : NULL;
    while (file && file > name && file[-1] != '\\' && file[-1] != '/')
        file--;
    if (file && strcasecmp(file, "FTD2XX.DLL") == 0)
        return dlopen(NULL, RTLD_NOW);
    return name ? dlopen(name, RTLD_NOW) : NULL;
}

void *GetProcAddress(void *library, const char *name)
{
    return dlsym(library, name);
}

int FreeLibrary(void *library)
{
    return dlclose(library) == 0;
}

unsigned FT_CreateDeviceInfoList(unsigned *count)
{
    pthread_mutex_lock(&lock);
    load_bus_file();
    *count = list_count;
    pthread_mutex_unlock(&lock);
    return FT_OK;
}

unsigned FT_GetDeviceInfoDetail(unsigned index, unsigned *flags, unsigned *type, unsigned *id, unsigned *location,
                                char *serial, char *description, void **handle)
{
    unsigned status = FT_DEVICE_NOT_FOUND;
    pthread_mutex_lock(&lock);
    if (index < (unsigned)list_count) {
        port *p = find_port_at(list[index].location);
        *flags = p ? 1 : 0;
        *type = 5;
        *id = 0x04036001;
        *location = list[index].location;
        strcpy(serial, list[index].serial);
        strcpy(description, list[index].description);
        *handle = p;
        status = FT_OK;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

unsigned FT_OpenEx(void *argument, unsigned flags, void **handle)
{
    unsigned status = FT_DEVICE_NOT_FOUND;
    pthread_mutex_lock(&lock);
    load_bus_file();
    for (int i = 0; i < list_count; i++) {
        if (flags == 4 ? list[i].location != (unsigned)(size_t)argument
                       : flags != 1 || strcmp(list[i].serial, (const char *)argument) != 0)
            continue;
        status = FT_DEVICE_NOT_OPENED;
        for (int slot = 0; slot < MAX_PROGRAMMERS && !find_port_at(list[i].location); slot++) {
            if (!ports[slot]) {
                ports[slot] = calloc(1, sizeof(port));
                ports[slot]->bus = list[i];
                *handle = ports[slot];
                status = FT_OK;
                fprintf(stderr, "[ftd2xx stub] opened %s\n", list[i].serial);
            }
        }
        break;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

unsigned FT_Close(void *handle)
{
    unsigned status = FT_INVALID_HANDLE;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_PROGRAMMERS; i++) {
        if (ports[i] && ports[i] == handle) {
            fprintf(stderr, "[ftd2xx stub] closed %s\n", ports[i]->bus.serial);
            free(ports[i]);
            ports[i] = NULL;
            status = FT_OK;
        }
    }
    pthread_mutex_unlock(&lock);
    return status;
}

unsigned FT_Write(void *handle, const unsigned char *data, unsigned length, unsigned *written)
{
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    if (p) {
        for (unsigned i = 0; i < length; i++) {
            if (p->tx_length < (int)sizeof p->tx)
                p->tx[p->tx_length++] = data[i];
            if (p->tx_length >= 3 && p->tx_length == 4 + p->tx[2]) {
                receive(p, p->tx, p->tx_length);
                p->tx_length = 0;
            }
        }
        *written = length;
    }
    pthread_mutex_unlock(&lock);
    return p ? FT_OK : FT_INVALID_HANDLE;
}

unsigned FT_Read(void *handle, unsigned char *data, unsigned length, unsigned *read)
{
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    if (p) {
        *read = length < (unsigned)p->rx_length ? length : (unsigned)p->rx_length;
        memcpy(data, p->rx, *read);
        memmove(p->rx, p->rx + *read, p->rx_length - *read);
        p->rx_length -= *read;
    }
    pthread_mutex_unlock(&lock);
    return p ? FT_OK : FT_INVALID_HANDLE;
}

unsigned FT_Purge(void *handle, unsigned mask)
{
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    if (p && (mask & 1))
        p->rx_length = 0;
    if (p && (mask & 2))
        p->tx_length = 0;
    pthread_mutex_unlock(&lock);
    return p ? FT_OK : FT_INVALID_HANDLE;
}

unsigned FT_GetStatus(void *handle, unsigned *rx, unsigned *tx, unsigned *events)
{
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    if (p) {
        *rx = p->rx_length;
        *tx = 0;
        *events = 0;
    }
    pthread_mutex_unlock(&lock);
    return p ? FT_OK : FT_INVALID_HANDLE;
}

static unsigned set_xout(void *handle, int held)
{
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    if (p && p->xout && !held) {
        for (int i = 0; i < p->bus.device_count; i++)
            reset_device(&p->bus.devices[i]);
        fprintf(stderr, "[ftd2xx stub] XOUT released: devices restart\n");
    }
    if (p)
        p->xout = held;
    pthread_mutex_unlock(&lock);
    return p ? FT_OK : FT_INVALID_HANDLE;
}

unsigned FT_SetBreakOn(void *handle) { return set_xout(handle, 1); }

unsigned FT_SetBreakOff(void *handle) { return set_xout(handle, 0); }

unsigned FT_GetModemStatus(void *handle, unsigned *status)
{
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    if (p)
        *status = 0x10 | 0x20 | (p->xout ? 0x10 << 8 : 0);
    pthread_mutex_unlock(&lock);
    return p ? FT_OK : FT_INVALID_HANDLE;
}

unsigned FT_SetEventNotification(void *handle, unsigned mask, void *event)
{
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    if (p)
        p->event_mask = mask;
    pthread_mutex_unlock(&lock);
    return p ? FT_OK : FT_INVALID_HANDLE;
}

unsigned FT_GetDriverVersion(void *handle, unsigned *version)
{
    unsigned status = FT_INVALID_HANDLE;
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    if (p) {
        load_bus_file();
        status = FT_DEVICE_NOT_FOUND;
        for (int i = 0; i < list_count; i++)
            if (list[i].location == p->bus.location && strcmp(list[i].serial, p->bus.serial) == 0)
                status = FT_OK;
        *version = 0x00021200;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

static unsigned check_handle(void *handle)
{
    pthread_mutex_lock(&lock);
    port *p = find_port(handle);
    pthread_mutex_unlock(&lock);
    return p ? FT_OK : FT_INVALID_HANDLE;
}

unsigned FT_SetDataCharacteristics(void *handle, unsigned char bits, unsigned char stop, unsigned char parity) { return check_handle(handle); }

unsigned FT_SetFlowControl(void *handle, unsigned short flow, unsigned char xon, unsigned char xoff) { return check_handle(handle); }

unsigned FT_SetBaudRate(void *handle, unsigned baud) { return check_handle(handle); }

unsigned FT_SetTimeouts(void *handle, unsigned read, unsigned write) { return check_handle(handle); }

unsigned FT_ResetDevice(void *handle) { return check_handle(handle); }

unsigned FT_GetComPortNumber(void *handle, int *number) { return check_handle(handle); }
