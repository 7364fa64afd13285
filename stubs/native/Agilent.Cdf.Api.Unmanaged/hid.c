/* Stand-in for the USB HID front panel reached through Agilent.Cdf.Api.Unmanaged.dll
 * (OpenHidDevice, CloseHidDevice, CloseHubDevice, GetInputReport, SetOutputReport,
 * GetLastFpWinError). It is a simulated panel, not a driver: it enumerates as vendor 0x0957,
 * product 0x210A, HID interface 2, answers the DataIO commands of src/UI/Gui/FrontPanelObject.cs
 * from its own 32 KiB memory (firmware version 3), and sends key, RPG and unique-key input reports
 * that arrive as text lines on a local channel, a FIFO:
 *   key ROW COL      a key of the row/column matrix (a raw key report while raw input is on)
 *   rpg COUNT        a knob turn, COUNT steps (negative: counterclockwise)
 *   unique LSB MSB   a unique key
 * Each gives a 65-byte report: [1] the reason, [2] and [3] the two numbers. While keys are locked out
 * (opcode 6: 1 all but local, 2 all), key and rpg lines give none, and unique keys (the local key)
 * none under 2.
 * Settings: CDF_FRONTPANEL_INPUT, the FIFO (default FrontPanelInput beside the program, made when
 * missing); CDF_FRONTPANEL_ATTACHED=0 attaches no panel, so OpenHidDevice finds none. The panel
 * serves one session at a time: it can be opened again once the session is closed. */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <sys/stat.h>
#include <unistd.h>
#include "cdf_stub.h"

#define REPORT_SIZE 65
#define PANEL_VID 0x0957
#define PANEL_PID 0x210A
#define PANEL_INTERFACE 2
#define MEMORY_SIZE 32768                                  /* version 3, size code 0 */
#define XML_CONTENT_ADDRESS 0x7000                         /* key map 13 bytes after it */
#define ID_ADDRESS (MEMORY_SIZE - 576 - 64)
#define MAX_READ 60                                        /* data bytes that fit one reply */

/* Report byte 1, as InReportReason (src/UI/Gui/InReportReason.cs) numbers it. */
enum { COMMAND_RESPONSE = 1, ROW_COLUMN_KEY = 2, RPG_SPIN = 3, UNIQUE_KEY = 4, RAW_KEY = 5 };

typedef struct hid_session {
    int replies[2];       /* command replies and simulated reports, REPORT_SIZE bytes each */
    int channel;          /* the input FIFO */
    char line[256];
    size_t used;
} hid_session;

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static hid_session *s_session;          /* the open session, if any */
static uint8_t s_memory[MEMORY_SIZE];
static uint8_t s_registers[2][65536];   /* write/read cycles, by IOSpace */
static volatile int s_raw_input, s_lockout;
static uint8_t s_rpg_period = 10;
static int s_last_error, s_last_line;

static int fail(int error, int line)
{
    s_last_error = error;
    s_last_line = line;
    return 0;
}

int32_t OpenHidDevice(int32_t vid, int32_t pid, int32_t iface, uint64_t *handle)
{
    char path[PATH_MAX];
    struct stat st;
    hid_session *s;
    int busy;

    *handle = 0;
    if (!cdf_setting_int("CDF_FRONTPANEL_ATTACHED", 1) || vid != PANEL_VID || pid != PANEL_PID ||
        iface != PANEL_INTERFACE)
        return fail(ENODEV, __LINE__);
    cdf_setting_path("CDF_FRONTPANEL_INPUT", "FrontPanelInput", path, sizeof path);
    if (mkfifo(path, 0666) != 0 && errno != EEXIST)
        return fail(errno, __LINE__);
    s = calloc(1, sizeof *s);
    /* Opened for reading and writing, so the panel never sees the end of the channel. */
    s->channel = open(path, O_RDWR | O_NONBLOCK | O_CLOEXEC);
    if (s->channel < 0 || fstat(s->channel, &st) != 0 || !S_ISFIFO(st.st_mode) || pipe(s->replies) != 0) {
        fail(errno, __LINE__);
        if (s->channel >= 0)
            close(s->channel);
        free(s);
        return 0;
    }
    pthread_mutex_lock(&s_lock);
    busy = s_session != NULL;
    if (!busy)
        s_session = s;
    pthread_mutex_unlock(&s_lock);
    if (busy) {
        close(s->channel);
        close(s->replies[0]);
        close(s->replies[1]);
        free(s);
        return fail(EBUSY, __LINE__);
    }
    *handle = (uint64_t)(uintptr_t)s;
    return 1;
}

/* Ends the session's reports: the reader sees the hang-up, returns 0 and closes the rest. */
static void hang_up(hid_session *s)
{
    pthread_mutex_lock(&s_lock);
    if (s_session == s)
        s_session = NULL;
    pthread_mutex_unlock(&s_lock);
    if (s->replies[1] >= 0) {
        close(s->replies[1]);
        s->replies[1] = -1;
    }
}

int32_t CloseHidDevice(uint64_t handle)
{
    if (handle == 0)
        return fail(EBADF, __LINE__);
    hang_up((hid_session *)(uintptr_t)handle);
    return 1;
}

int32_t CloseHubDevice(uint64_t handle)
{
    return handle != 0 ? 1 : fail(EBADF, __LINE__);
}

int32_t GetLastFpWinError(int32_t *error, int32_t *line)
{
    *error = s_last_error;
    *line = s_last_line;
    return 1;
}

static void send_report(hid_session *s, const uint8_t *report)
{
    if (s->replies[1] >= 0 && write(s->replies[1], report, REPORT_SIZE) != REPORT_SIZE)
        fail(errno, __LINE__);
}

/* A memory read (opcode 4, or 19 in the identification area): count, then the data. */
static void read_memory(uint8_t *reply, int base, int size, uint32_t address)
{
    int count = address < (uint32_t)size ? size - (int)address : 0;
    if (count > MAX_READ)
        count = MAX_READ;
    reply[3] = (uint8_t)count;
    memcpy(reply + 4, s_memory + base + address, (size_t)count);
}

static void write_memory(uint8_t *reply, int base, int size, uint32_t address, const uint8_t *data, int count)
{
    if (count < 0 || address > (uint32_t)size)
        count = 0;
    if ((uint32_t)count > size - address)
        count = size - (int)address;
    memcpy(s_memory + base + address, data, (size_t)count);
    reply[3] = (uint8_t)count;
}

/* Command layout (report bytes): [1]=1, [2]=opcode, [3..4]=payload length, [5..]=payload.
 * Reply: [1]=COMMAND_RESPONSE, [2]=opcode, [3..]=reply payload. */
int32_t SetOutputReport(uint64_t handle, const uint8_t *buffer, int32_t length)
{
    hid_session *s = (hid_session *)(uintptr_t)handle;
    uint8_t reply[REPORT_SIZE] = {0}, simulated[REPORT_SIZE] = {0};
    const uint8_t *cmd = buffer + 1, *payload = buffer + 5;
    int payload_length, address, drop = 0;

    /* The report is its ID byte and the 63 command bytes that length counts. */
    if (s == NULL || s->replies[1] < 0 || length < 63)
        return fail(ENODEV, __LINE__);
    payload_length = cmd[2] | (cmd[3] << 8);
    if (payload_length > length - 5)    /* no more than the report carries */
        payload_length = length - 5;
    address = payload[0] | (payload[1] << 8) | (payload[2] << 16) | (payload[3] << 24);
    reply[1] = COMMAND_RESPONSE;
    reply[2] = cmd[1];
    switch (cmd[1]) {
    case 1:     /* firmware information: count, version 3.0.1, XML content address, size code */
        reply[3] = 8;
        reply[4] = 3;
        reply[6] = 1;
        reply[8] = XML_CONTENT_ADDRESS & 0xff;
        reply[9] = XML_CONTENT_ADDRESS >> 8;
        reply[10] = 0 << 5;
        break;
    case 2:     /* capabilities: count, rows, columns, RPGs, memory in KiB */
        reply[3] = 4;
        reply[4] = 10;
        reply[5] = 8;
        reply[6] = 1;
        reply[7] = MEMORY_SIZE / 1024;
        break;
    case 3:
        write_memory(reply, 0, MEMORY_SIZE, (uint32_t)address, payload + 4, payload_length - 4);
        break;
    case 4:
        read_memory(reply, 0, MEMORY_SIZE, (uint32_t)address);
        break;
    case 18:
        write_memory(reply, ID_ADDRESS, 64, (uint32_t)address, payload + 4, payload_length - 4);
        break;
    case 19:
        read_memory(reply, ID_ADDRESS, 64, (uint32_t)address);
        break;
    case 5:     /* reset and the firmware downloader: the panel leaves the bus after its reply */
    case 23:
        drop = 1;
        break;
    case 6:
        s_lockout = payload[0];
        break;
    case 7:     /* simulated activity: the payload comes back as an input report */
        if (payload_length > REPORT_SIZE - 1)
            payload_length = REPORT_SIZE - 1;
        memcpy(simulated + 1, payload, (size_t)payload_length);
        break;
    case 8:     /* write cycle: address, space, value */
        s_registers[payload[2] & 1][payload[0] | (payload[1] << 8)] = payload[3];
        break;
    case 9:
        reply[3] = s_registers[payload[2] & 1][payload[0] | (payload[1] << 8)];
        break;
    case 12:
        s_raw_input = payload[0];
        break;
    case 16:
        reply[3] = s_rpg_period;
        break;
    case 21:
        s_rpg_period = payload[0];
        break;
    default:    /* backlight, intensity, display, rotation, history, audio, normal operation,
                   key-map reload: acknowledged */
        break;
    }
    send_report(s, reply);
    if (simulated[1] != 0)
        send_report(s, simulated);
    if (drop)
        hang_up(s);
    return 1;
}

/* Turns one channel line into an input report; 0 when it gives none. */
static int line_report(const char *line, uint8_t *report)
{
    char word[16];
    int a = 0, b = 0;

    memset(report, 0, REPORT_SIZE);
    if (sscanf(line, "%15s %d %d", word, &a, &b) < 2)
        return 0;
    if (strcmp(word, "key") == 0 && s_lockout == 0) {
        report[1] = s_raw_input ? RAW_KEY : ROW_COLUMN_KEY;
    } else if (strcmp(word, "rpg") == 0 && s_lockout == 0) {
        report[1] = RPG_SPIN;
        a = a < -128 ? -128 : a > 127 ? 127 : a;
    } else if (strcmp(word, "unique") == 0 && s_lockout != 2) {
        report[1] = UNIQUE_KEY;
    } else {
        return 0;
    }
    report[2] = (uint8_t)a;
    report[3] = (uint8_t)b;
    return 1;
}

/* Blocks until a report comes; 0 once the session is closed or the panel has left. */
int32_t GetInputReport(uint64_t handle, uint8_t *buffer, int32_t length)
{
    hid_session *s = (hid_session *)(uintptr_t)handle;
    uint8_t report[REPORT_SIZE];
    struct pollfd fds[2];
    char *end;
    ssize_t n;

    if (s == NULL || s->channel < 0)
        return fail(ENODEV, __LINE__);
    for (;;) {
        fds[0].fd = s->replies[0];
        fds[1].fd = s->channel;
        fds[0].events = fds[1].events = POLLIN;
        /* Lines already read are handled first, replies before further channel input. */
        end = memchr(s->line, '\n', s->used);
        if (poll(fds, 2, end != NULL ? 0 : -1) < 0) {
            if (errno == EINTR)
                continue;
            return fail(errno, __LINE__);
        }
        if (fds[0].revents & POLLIN) {
            if (read(s->replies[0], report, REPORT_SIZE) == REPORT_SIZE)
                break;
        } else if (fds[0].revents & (POLLHUP | POLLERR)) {
            close(s->replies[0]);
            close(s->channel);
            s->channel = -1;
            return fail(ENODEV, __LINE__);
        } else if (end != NULL) {
            *end = '\0';
            n = line_report(s->line, report);
            s->used -= (size_t)(end + 1 - s->line);
            memmove(s->line, end + 1, s->used);
            if (n)
                break;
        } else if (fds[1].revents & POLLIN) {
            if (s->used == sizeof s->line)
                s->used = 0;    /* a line too long for any report */
            n = read(s->channel, s->line + s->used, sizeof s->line - s->used);
            if (n > 0)
                s->used += (size_t)n;
        }
    }
    memcpy(buffer, report, (size_t)(length < REPORT_SIZE ? length : REPORT_SIZE));
    return length < REPORT_SIZE ? length : REPORT_SIZE;
}
