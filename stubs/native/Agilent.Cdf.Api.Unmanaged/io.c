/* Stand-in for the device's SCPI I/O driver in Agilent.Cdf.Api.Unmanaged.dll (the IEEE 488 byte
 * API of LdsIoAdapter and its subclasses, and the socket/telnet servers).
 * - SocketOpen/TelnetOpen listen on the TCP port asked for (the settings CDF_SOCKET_PORT and
 *   CDF_TELNET_PORT, when set, replace it) and call the connect callback with 1 for each client
 *   and 0 when it leaves. Socket: raw bytes, a newline ends a message. Telnet: option negotiation
 *   (WILL ECHO, WILL SGA), echo and line editing, CR/LF, and the prompt after each reply.
 * - The GPIB card (GpibOpen), the USB-TMC device port (UsbOpen) and the VXI-11 protocol (LanOpen)
 *   are not rebuilt: each opens one device handle that carries the same byte API over a TCP port
 *   on 127.0.0.1 named by CDF_GPIB_PORT (default 5030), CDF_USB_PORT (5031) or CDF_VXI11_PORT
 *   (5032); a newline from the client ends a message (END), and the reply goes back to the client
 *   that sent it.
 * Reads block until data, a marker (256-262) or TerminateParsing; the serial-poll byte computes
 * its request-service bit from the enable register and reports changes by the SRQC notify. */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <sys/mman.h>
#include <sys/socket.h>
#include <unistd.h>
#include "cdf_stub.h"

#define MAX_HANDLES 256
#define MAX_PEERS 32
#define LINE_MAX_BYTES 4096
#define STRING_SIZE 256

/* Input markers and the output-only "newline sent with END" marker. */
enum { END = 256, NEWLINE_END = 257, END_OF_FILE = 262, SENT_END = 263 };
/* The kinds of handle. */
enum { KIND_VXI11 = 1, KIND_SOCKET = 2, KIND_TELNET = 3, KIND_GPIB = 4, KIND_USB = 6 };
/* Notify kinds, in the order of s_notify_names. */
enum { N_DCAS, N_DEADLOCK, N_GET, N_INTERR, N_MAC, N_RLC, N_SRQC, N_UNTERM, N_ERROR, N_COUNT };
static const char *const s_notify_names[N_COUNT] = { "DCASNotify", "DeadlockNotify", "GETNotify",
    "InterrNotify", "MACNotify", "RLCNotify", "SRQCNotify", "UntermNotify", "ErrorNotify" };

enum { IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240,
    OPT_ECHO = 1, OPT_SGA = 3 };

typedef int32_t (*connect_fn)(int32_t handle, uint8_t flag, int32_t user);
typedef void (*notify_fn)(int32_t user);
typedef void (*notify2_fn)(int32_t value, int32_t user);

struct server;

/* One driver handle: a socket or telnet client, or a bus device that TCP clients talk to. */
struct conn {
    int handle, kind, slot, refs, closed, terminated, eof;
    pthread_mutex_t lock;              /* queue, state, peers */
    pthread_cond_t cond;
    int32_t *queue;                    /* item (byte or marker) | peer index << 16 */
    int qcap, qhead, qcount;
    int fds[MAX_PEERS], npeers, peer;  /* peer: who the reply goes to */
    struct server *device_server;      /* the listener of a bus device */
    connect_fn cb;                     /* socket/telnet: the server's connect callback */
    int32_t cb_user, accepted;
    pthread_mutex_t out_lock;          /* output buffer and socket writes */
    unsigned char *out;
    int out_len, out_cap;
    int user_pointer, address, stb, sre, rsv, rx_count, tx_count;
    void *notify[N_COUNT];
    int32_t notify_user[N_COUNT];
    /* telnet */
    int echo, wrote, input_pending, data_in_line;
    char prompt[64];
};

/* A TCP listener: socket/telnet servers and the bus devices' channels. */
struct server {
    int handle, fd, kind, keepalive, maxbuf, closing, fd_closed, in_callback, refs;
    connect_fn cb;
    int32_t user;
    struct conn *device;
    pthread_mutex_t lock;
    pthread_cond_t cond;
};

struct peer_arg {
    struct conn *c;
    int fd, index;
};

static pthread_mutex_t s_table_lock = PTHREAD_MUTEX_INITIALIZER;
static struct conn *s_conns[MAX_HANDLES];
static struct server *s_servers[MAX_HANDLES];
static int s_next_handle = 1;
static pthread_once_t s_strings_once = PTHREAD_ONCE_INIT;
static char *s_strings;

/* The managed side reads the Hostname, IPAddress and TelnetPrompt strings from a pointer returned
 * in an int, so they live in one region mapped below 2 GB. */
static void map_strings(void)
{
    size_t size = (size_t)MAX_HANDLES * 3 * STRING_SIZE;
    void *p = MAP_FAILED;
    uintptr_t hint;
#ifdef MAP_32BIT
    p = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
#endif
    for (hint = 0x10000000; (p == MAP_FAILED || (uintptr_t)p + size > 0x80000000u) && hint < 0x80000000u;
         hint += 0x08000000) {
        if (p != MAP_FAILED)
            munmap(p, size);
        p = mmap((void *)hint, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    }
    if (p != MAP_FAILED && (uintptr_t)p + size <= 0x80000000u)
        s_strings = p;
    else if (p != MAP_FAILED)
        munmap(p, size);
}

static int32_t low_string(int slot, int which, const char *text)
{
    char *s;
    pthread_once(&s_strings_once, map_strings);
    if (s_strings == NULL)
        return 0;
    s = s_strings + ((size_t)slot * 3 + which) * STRING_SIZE;
    snprintf(s, STRING_SIZE, "%s", text);
    return (int32_t)(uintptr_t)s;
}

/* Looks a handle up and takes a reference; NULL if it is not open. */
static struct conn *conn_get(int handle)
{
    struct conn *c = NULL;
    int i;
    pthread_mutex_lock(&s_table_lock);
    for (i = 0; i < MAX_HANDLES; i++)
        if (s_conns[i] != NULL && s_conns[i]->handle == handle && !s_conns[i]->closed) {
            c = s_conns[i];
            c->refs++;
            break;
        }
    pthread_mutex_unlock(&s_table_lock);
    return c;
}

static void conn_put(struct conn *c)
{
    int last, i;
    pthread_mutex_lock(&s_table_lock);
    last = --c->refs == 0;
    if (last)
        s_conns[c->slot] = NULL;
    pthread_mutex_unlock(&s_table_lock);
    if (!last)
        return;
    for (i = 0; i < c->npeers; i++)
        if (c->fds[i] >= 0)
            close(c->fds[i]);
    pthread_mutex_destroy(&c->lock);
    pthread_cond_destroy(&c->cond);
    pthread_mutex_destroy(&c->out_lock);
    free(c->queue);
    free(c->out);
    free(c);
}

static struct conn *conn_new(int kind, int in_size, int out_size)
{
    struct conn *c = calloc(1, sizeof *c);
    int i;
    if (c == NULL)
        return NULL;
    c->kind = kind;
    c->qcap = in_size > 1024 ? in_size : 1024;
    c->out_cap = out_size > 256 ? out_size : 256;
    c->queue = malloc(sizeof(int32_t) * c->qcap);
    c->out = malloc(2 * c->out_cap + 2);
    c->refs = 1;
    for (i = 0; i < MAX_PEERS; i++)
        c->fds[i] = -1;
    snprintf(c->prompt, sizeof c->prompt, "SCPI> ");
    pthread_mutex_init(&c->lock, NULL);
    pthread_cond_init(&c->cond, NULL);
    pthread_mutex_init(&c->out_lock, NULL);
    pthread_mutex_lock(&s_table_lock);
    for (i = 0; i < MAX_HANDLES && s_conns[i] != NULL; i++)
        ;
    if (i < MAX_HANDLES && c->queue != NULL && c->out != NULL) {
        c->slot = i;
        c->handle = s_next_handle++;
        s_conns[i] = c;
    }
    pthread_mutex_unlock(&s_table_lock);
    if (c->handle == 0) {
        c->refs = 0;
        free(c->queue);
        free(c->out);
        free(c);
        return NULL;
    }
    return c;
}

static void send_all(int fd, const unsigned char *data, int length)
{
    ssize_t n;
    while (fd >= 0 && length > 0 && ((n = send(fd, data, length, MSG_NOSIGNAL)) > 0 || errno == EINTR))
        if (n > 0) {
            data += n;
            length -= n;
        }
}

/* Sends the buffered reply to the peer whose message is being answered. Holds out_lock. */
static void flush_locked(struct conn *c)
{
    int fd;
    if (c->out_len == 0)
        return;
    pthread_mutex_lock(&c->lock);
    fd = c->peer >= 0 && c->peer < MAX_PEERS ? c->fds[c->peer] : -1;
    c->tx_count++;
    pthread_mutex_unlock(&c->lock);
    send_all(fd, c->out, c->out_len);
    c->out_len = 0;
}

/* Appends one reply byte; telnet turns LF into CR LF and doubles IAC. Holds out_lock. */
static void put_byte_locked(struct conn *c, unsigned char b)
{
    if (c->out_len >= c->out_cap)
        flush_locked(c);
    if (c->kind == KIND_TELNET && b == '\n')
        c->out[c->out_len++] = '\r';
    else if (c->kind == KIND_TELNET && b == IAC)
        c->out[c->out_len++] = IAC;
    c->out[c->out_len++] = b;
    c->wrote = 1;
}

static void prompt_locked(struct conn *c)
{
    int i;
    for (i = 0; c->prompt[i]; i++)
        put_byte_locked(c, (unsigned char)c->prompt[i]);
    flush_locked(c);
    c->wrote = 0;
    c->input_pending = 0;
}

/* Queues one input item from a peer, waiting while the input buffer is full. Holds c->lock. */
static int push_locked(struct conn *c, int item, int index)
{
    while (c->qcount == c->qcap && !c->closed)
        pthread_cond_wait(&c->cond, &c->lock);
    if (c->closed)
        return 0;
    c->queue[(c->qhead + c->qcount++) % c->qcap] = item | (index << 16);
    pthread_cond_broadcast(&c->cond);
    return 1;
}

/* Hands a line (or a full line buffer) to the reader as one message. */
static void push_line(struct conn *c, const unsigned char *line, int length, int newline, int index)
{
    int i;
    pthread_mutex_lock(&c->lock);
    for (i = 0; i < length && push_locked(c, line[i], index); i++)
        ;
    if (newline) {
        push_locked(c, NEWLINE_END, index);
        c->rx_count++;
    }
    pthread_mutex_unlock(&c->lock);
}

static void telnet_reply(struct conn *c, int fd, int verb, int option)
{
    unsigned char r[3] = { IAC, (unsigned char)verb, (unsigned char)option };
    pthread_mutex_lock(&c->out_lock);
    send_all(fd, r, 3);
    pthread_mutex_unlock(&c->out_lock);
}

static void telnet_echo(struct conn *c, int fd, const char *text, int length)
{
    if (!c->echo)
        return;
    pthread_mutex_lock(&c->out_lock);
    send_all(fd, (const unsigned char *)text, length);
    pthread_mutex_unlock(&c->out_lock);
}

static void conn_ref(struct conn *c)
{
    pthread_mutex_lock(&s_table_lock);
    c->refs++;
    pthread_mutex_unlock(&s_table_lock);
}

static void start_thread(void *(*fn)(void *), void *arg)
{
    pthread_t t;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    pthread_create(&t, &attr, fn, arg);
    pthread_attr_destroy(&attr);
}

/* Reads one client: bytes become input items and a newline ends a message. For telnet it also
 * answers option negotiation, edits the line and echoes it. */
static void *peer_thread(void *arg)
{
    struct peer_arg *p = arg;
    struct conn *c = p->c;
    unsigned char buf[1024], line[LINE_MAX_BYTES];
    int fd = p->fd, index = p->index, length = 0, state = 0, verb = 0, skip_lf = 0, leave = 0, i;
    ssize_t n;
    free(p);

    while ((n = recv(fd, buf, sizeof buf, 0)) > 0 || (n < 0 && errno == EINTR)) {
        for (i = 0; i < n; i++) {
            unsigned char b = buf[i];
            if (c->kind == KIND_TELNET) {
                /* state: 0 data, 1 after IAC, 2 after WILL/WONT/DO/DONT, 3 in SB, 4 IAC in SB */
                if (state == 1 && b != IAC) {
                    state = b == SB ? 3 : (b >= WILL ? 2 : 0);
                    verb = b;
                    continue;
                } else if (state == 2) {
                    state = 0;
                    if (b == OPT_ECHO && (verb == DO || verb == DONT))
                        c->echo = verb == DO;
                    else if (verb == DO && b != OPT_SGA)
                        telnet_reply(c, fd, WONT, b);
                    else if (verb == WILL && b != OPT_SGA)
                        telnet_reply(c, fd, DONT, b);
                    continue;
                } else if (state >= 3) {
                    state = b == IAC ? 4 : (state == 4 && b == SE ? 0 : 3);
                    continue;
                } else if (state == 0 && b == IAC) {
                    state = 1;
                    continue;
                }
                state = 0;
                if (skip_lf && (b == '\n' || b == 0)) {
                    skip_lf = 0;
                    continue;
                }
                skip_lf = b == '\r';
                if (b == '\r' || b == '\n') {
                    telnet_echo(c, fd, "\r\n", 2);
                    push_line(c, line, length, 1, index);
                    length = 0;
                } else if (b == 8 || b == 127) {
                    if (length > 0) {
                        length--;
                        telnet_echo(c, fd, "\b \b", 3);
                    }
                } else if (b != 0) {
                    telnet_echo(c, fd, (const char *)&b, 1);
                    line[length++] = b;
                }
            } else if (b == '\n') {
                push_line(c, line, length, 1, index);
                length = 0;
            } else
                line[length++] = b;
            if (length == LINE_MAX_BYTES) {
                push_line(c, line, length, 0, index);
                length = 0;
            }
        }
        if (c->kind == KIND_SOCKET && length > 0) {
            push_line(c, line, length, 0, index);
            length = 0;
        }
    }

    pthread_mutex_lock(&c->lock);
    if (c->device_server != NULL) {
        /* A bus device outlives its clients: the channel is free again. */
        close(c->fds[index]);
        c->fds[index] = -1;
    }
    leave = c->device_server == NULL && !c->closed && c->accepted;
    pthread_mutex_unlock(&c->lock);
    /* The server hears that the client left before a read returns EndOfFile. */
    if (leave)
        c->cb(c->handle, 0, c->cb_user);
    pthread_mutex_lock(&c->lock);
    c->eof = c->device_server == NULL;
    pthread_cond_broadcast(&c->cond);
    pthread_mutex_unlock(&c->lock);
    conn_put(c);
    return NULL;
}

static void start_peer(struct conn *c, int fd, int index)
{
    struct peer_arg *p = malloc(sizeof *p);
    p->c = c;
    p->fd = fd;
    p->index = index;
    conn_ref(c);
    start_thread(peer_thread, p);
}

static void server_put(struct server *s)
{
    int last;
    pthread_mutex_lock(&s_table_lock);
    last = --s->refs == 0;
    pthread_mutex_unlock(&s_table_lock);
    if (last) {
        pthread_mutex_destroy(&s->lock);
        pthread_cond_destroy(&s->cond);
        free(s);
    }
}

/* A client reached a listener: a bus device takes it as one more peer; a socket or telnet server
 * opens a connection handle for it and asks the program whether to serve it. */
static void accept_client(struct server *s, int fd)
{
    static const unsigned char negotiation[] = { IAC, WILL, OPT_ECHO, IAC, WILL, OPT_SGA };
    struct conn *c = s->device;
    int one = 1, i;

    if (c != NULL) {
        pthread_mutex_lock(&c->lock);
        for (i = 0; i < c->npeers && c->fds[i] >= 0; i++)
            ;
        if (i < c->npeers && !c->closed)
            c->fds[i] = fd;
        pthread_mutex_unlock(&c->lock);
        if (i < c->npeers && c->fds[i] == fd)
            start_peer(c, fd, i);
        else
            close(fd);
        return;
    }
    if (s->keepalive)
        setsockopt(fd, SOL_SOCKET, SO_KEEPALIVE, &one, sizeof one);
    if ((c = conn_new(s->kind, s->maxbuf, s->maxbuf)) == NULL) {
        close(fd);
        return;
    }
    c->fds[0] = fd;
    c->npeers = 1;
    c->cb = s->cb;
    c->cb_user = s->user;
    if (c->kind == KIND_TELNET)
        send_all(fd, negotiation, sizeof negotiation);
    if (s->cb(c->handle, 1, s->user) == 0) {
        c->accepted = 1;
        start_peer(c, fd, 0);
    } else {
        c->closed = 1;
        conn_put(c);
    }
}

static void *accept_thread(void *arg)
{
    struct server *s = arg;
    int fd;
    for (;;) {
        fd = accept4(s->fd, NULL, NULL, SOCK_CLOEXEC);
        pthread_mutex_lock(&s->lock);
        if (s->closing)
            break;
        if (fd < 0) {
            pthread_mutex_unlock(&s->lock);
            if (errno != EINTR && errno != ECONNABORTED)
                usleep(100000);
            continue;
        }
        s->in_callback = 1;
        pthread_mutex_unlock(&s->lock);
        accept_client(s, fd);
        pthread_mutex_lock(&s->lock);
        s->in_callback = 0;
        pthread_cond_broadcast(&s->cond);
        pthread_mutex_unlock(&s->lock);
    }
    if (fd >= 0)
        close(fd);
    close(s->fd);
    s->fd_closed = 1;
    pthread_cond_broadcast(&s->cond);
    pthread_mutex_unlock(&s->lock);
    server_put(s);
    return NULL;
}

/* Listens on the port (a setting may replace it); tcp_server_open and device_open start the accept thread. */
static struct server *server_open(int kind, const char *setting, int port, int loopback)
{
    struct server *s;
    struct sockaddr_in a;
    int one = 1, fd, i;

    memset(&a, 0, sizeof a);
    a.sin_family = AF_INET;
    a.sin_port = htons((uint16_t)cdf_setting_int(setting, port));
    a.sin_addr.s_addr = htonl(loopback ? INADDR_LOOPBACK : INADDR_ANY);
    if ((fd = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0)) < 0)
        return NULL;
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(fd, (struct sockaddr *)&a, sizeof a) != 0 || listen(fd, 16) != 0 ||
        (s = calloc(1, sizeof *s)) == NULL) {
        close(fd);
        return NULL;
    }
    s->fd = fd;
    s->kind = kind;
    s->refs = 2; /* the accept thread and the open handle */
    pthread_mutex_init(&s->lock, NULL);
    pthread_cond_init(&s->cond, NULL);
    pthread_mutex_lock(&s_table_lock);
    for (i = 0; i < MAX_HANDLES && s_servers[i] != NULL; i++)
        ;
    if (i < MAX_HANDLES) {
        s->handle = s_next_handle++;
        s_servers[i] = s;
    }
    pthread_mutex_unlock(&s_table_lock);
    if (s->handle == 0) {
        close(fd);
        free(s);
        return NULL;
    }
    return s;
}

/* Stops listening and frees the port, unless the accept thread is inside the program's connect
 * callback (which may wait for a lock the caller holds): then the port goes when it returns. */
static void server_close(struct server *s)
{
    int i;
    pthread_mutex_lock(&s_table_lock);
    for (i = 0; i < MAX_HANDLES; i++)
        if (s_servers[i] == s)
            s_servers[i] = NULL;
    pthread_mutex_unlock(&s_table_lock);
    pthread_mutex_lock(&s->lock);
    s->closing = 1;
    shutdown(s->fd, SHUT_RDWR);
    while (!s->fd_closed && !s->in_callback)
        pthread_cond_wait(&s->cond, &s->lock);
    pthread_mutex_unlock(&s->lock);
    server_put(s);
}

static struct server *server_find(int handle)
{
    struct server *s = NULL;
    int i;
    pthread_mutex_lock(&s_table_lock);
    for (i = 0; i < MAX_HANDLES; i++)
        if (s_servers[i] != NULL && s_servers[i]->handle == handle)
            s = s_servers[i];
    pthread_mutex_unlock(&s_table_lock);
    return s;
}

static int32_t tcp_server_open(int kind, const char *setting, int32_t port, int32_t max_buffer,
    int32_t keep_alive, connect_fn cb, int32_t user, int32_t *status)
{
    struct server *s = server_open(kind, setting, port, 0);
    if (s == NULL) {
        *status = 9;
        return 0;
    }
    s->maxbuf = max_buffer;
    s->keepalive = keep_alive;
    s->cb = cb;
    s->user = user;
    start_thread(accept_thread, s);
    *status = 0;
    return s->handle;
}

static int32_t tcp_server_close(int32_t handle)
{
    struct server *s = server_find(handle);
    if (s == NULL || s->device != NULL)
        return 7;
    server_close(s);
    return 0;
}

/* A bus device: one handle for all its peers, reached over a TCP port on 127.0.0.1. */
static int32_t device_open(int kind, const char *setting, int port, int in_size, int out_size,
    int peers, int32_t *status, int error)
{
    struct conn *c = conn_new(kind, in_size, out_size);
    struct server *s = c != NULL ? server_open(kind, setting, port, 1) : NULL;
    if (s == NULL) {
        if (c != NULL) {
            c->closed = 1;
            conn_put(c);
        }
        *status = error;
        return 0;
    }
    c->npeers = peers < 1 ? 1 : (peers > MAX_PEERS ? MAX_PEERS : peers);
    c->device_server = s;
    s->device = c;
    start_thread(accept_thread, s);
    *status = 0;
    return c->handle;
}

int32_t SocketOpen(int32_t port, int32_t max_buffer, int32_t keep_alive, connect_fn cb, int32_t user,
    int32_t *status)
{
    return tcp_server_open(KIND_SOCKET, "CDF_SOCKET_PORT", port, max_buffer, keep_alive, cb, user, status);
}

int32_t TelnetOpen(int32_t port, int32_t max_buffer, int32_t keep_alive, connect_fn cb, int32_t user,
    int32_t *status)
{
    return tcp_server_open(KIND_TELNET, "CDF_TELNET_PORT", port, max_buffer, keep_alive, cb, user, status);
}

int32_t SocketServerClose(int32_t handle)
{
    return tcp_server_close(handle);
}

int32_t TelnetServerClose(int32_t handle)
{
    return tcp_server_close(handle);
}

int32_t GpibOpen(int32_t card, int16_t address, int16_t in_size, int16_t out_size, int32_t *status)
{
    int32_t h = device_open(KIND_GPIB, "CDF_GPIB_PORT", 5030, in_size, out_size, MAX_PEERS, status, -1);
    struct conn *c = conn_get(h);
    (void)card;
    if (c != NULL) {
        c->address = address;
        conn_put(c);
    }
    return h;
}

int32_t UsbOpen(int32_t in_size, int32_t out_size, int16_t usb_bcd, int16_t vid, int16_t pid,
    int16_t release_bcd, const char *manufacturer, const char *product, const char *serial,
    int32_t self_powered, int32_t remote_wakeup, uint8_t configuration, uint8_t max_power,
    uint8_t if_class, uint8_t if_subclass, uint8_t if_protocol, int32_t dma_direction,
    int16_t tmc_bcd, uint8_t indicator_pulse, uint8_t talk_only, uint8_t listen_only,
    uint8_t term_char, int16_t usb488_bcd, uint8_t is4882, uint8_t accept_rl, uint8_t accept_trigger,
    uint8_t is_scpi, uint8_t sr1, uint8_t rl1, uint8_t dt1, int32_t *status)
{
    /* The descriptors would go to the host on enumeration; over TCP there is none. */
    return device_open(KIND_USB, "CDF_USB_PORT", 5031, in_size, out_size, MAX_PEERS, status, 9);
}

int32_t LanOpen(const char *instrument_name, int32_t instrument_lu, const char *gpib_name,
    int32_t gpib_lu, int16_t address, int16_t in_size, int16_t out_size, int16_t max_connections,
    int32_t *status)
{
    /* The links "inst0" and "gpib0,<address>" share one session, as VXI-11 links do. */
    int32_t h = device_open(KIND_VXI11, "CDF_VXI11_PORT", 5032, in_size, out_size, max_connections,
        status, 9);
    struct conn *c = conn_get(h);
    if (c != NULL) {
        c->address = address;
        conn_put(c);
    }
    return h;
}

void GpibClose(int32_t handle)
{
    struct conn *c = conn_get(handle);
    int i;
    if (c == NULL)
        return;
    pthread_mutex_lock(&c->lock);
    c->closed = 1;
    for (i = 0; i < c->npeers; i++)
        if (c->fds[i] >= 0)
            shutdown(c->fds[i], SHUT_RDWR);
    pthread_cond_broadcast(&c->cond);
    pthread_mutex_unlock(&c->lock);
    if (c->device_server != NULL)
        server_close(c->device_server);
    conn_put(c);
    conn_put(c);
}

/* Blocks for the next input item: a data byte, or a marker; EndOfFile once the client is gone,
 * the handle closed or parsing terminated. */
int16_t GpibGetChar(int32_t handle)
{
    struct conn *c = conn_get(handle);
    int item, value, empty_line = 0;
    if (c == NULL)
        return END_OF_FILE;
    pthread_mutex_lock(&c->lock);
    for (;;) {
        if (c->terminated || c->closed) {
            item = END_OF_FILE;
            break;
        }
        if (c->qcount > 0) {
            value = c->queue[c->qhead];
            c->qhead = (c->qhead + 1) % c->qcap;
            c->qcount--;
            pthread_cond_broadcast(&c->cond);
            item = value & 0xFFFF;
            c->peer = value >> 16;
            break;
        }
        if (c->eof) {
            item = END_OF_FILE;
            break;
        }
        pthread_cond_wait(&c->cond, &c->lock);
    }
    if (item == NEWLINE_END) {
        empty_line = !c->data_in_line;
        c->data_in_line = 0;
    } else if (item < 256)
        c->data_in_line = 1;
    pthread_mutex_unlock(&c->lock);
    if (c->kind == KIND_TELNET && item == NEWLINE_END) {
        /* An empty line gets its prompt at once; a message gets it after its reply. */
        pthread_mutex_lock(&c->out_lock);
        if (empty_line)
            prompt_locked(c);
        else
            c->input_pending = 1;
        pthread_mutex_unlock(&c->out_lock);
    }
    conn_put(c);
    return (int16_t)item;
}

/* Blocks until input is there, then copies the data bytes up to the next marker. */
int32_t GpibGetBlock(int32_t handle, uint8_t *buffer, int32_t size)
{
    struct conn *c = conn_get(handle);
    int count = 0, value;
    if (c == NULL)
        return 0;
    pthread_mutex_lock(&c->lock);
    while (!c->terminated && !c->closed && c->qcount == 0 && !c->eof)
        pthread_cond_wait(&c->cond, &c->lock);
    while (!c->terminated && !c->closed && count < size && c->qcount > 0 &&
           ((value = c->queue[c->qhead]) & 0xFFFF) < 256) {
        buffer[count++] = (uint8_t)value;
        c->peer = value >> 16;
        c->qhead = (c->qhead + 1) % c->qcap;
        c->qcount--;
    }
    if (count > 0) {
        c->data_in_line = 1;
        pthread_cond_broadcast(&c->cond);
    }
    pthread_mutex_unlock(&c->lock);
    conn_put(c);
    return count;
}

void GpibPutBlock(int32_t handle, const uint8_t *buffer, int32_t length)
{
    struct conn *c = conn_get(handle);
    int i;
    if (c == NULL)
        return;
    pthread_mutex_lock(&c->out_lock);
    for (i = 0; i < length; i++)
        put_byte_locked(c, buffer[i]);
    pthread_mutex_unlock(&c->out_lock);
    conn_put(c);
}

/* A byte, or a marker: End sends the reply; NewlineEnd and SentEnd add the newline first
 * (telnet then shows the prompt). */
void GpibPutChar(int32_t handle, int16_t data)
{
    struct conn *c = conn_get(handle);
    if (c == NULL)
        return;
    pthread_mutex_lock(&c->out_lock);
    if (data >= 0 && data < 256)
        put_byte_locked(c, (unsigned char)data);
    else {
        if (data == NEWLINE_END || data == SENT_END)
            put_byte_locked(c, '\n');
        flush_locked(c);
        if (c->kind == KIND_TELNET && (data == NEWLINE_END || data == SENT_END))
            prompt_locked(c);
    }
    pthread_mutex_unlock(&c->out_lock);
    conn_put(c);
}

void GpibPutWait(int32_t handle)
{
    struct conn *c = conn_get(handle);
    if (c == NULL)
        return;
    pthread_mutex_lock(&c->out_lock);
    flush_locked(c);
    pthread_mutex_unlock(&c->out_lock);
    conn_put(c);
}

/* op[0] is the ControlCodes value, op[1] its argument. */
int32_t GpibControl(int32_t handle, const int32_t *op)
{
    struct conn *c = conn_get(handle);
    if (c == NULL)
        return 7;
    switch (op[0]) {
    case 3: /* SetAddress */
        c->address = op[1];
        break;
    case 7: /* EndOfMessageParsed: a message without a reply still gets its telnet prompt */
        pthread_mutex_lock(&c->out_lock);
        if (c->kind == KIND_TELNET && c->input_pending && !c->wrote)
            prompt_locked(c);
        pthread_mutex_unlock(&c->out_lock);
        break;
    case 10: /* TerminateParsing: a pending read returns EndOfFile */
        pthread_mutex_lock(&c->lock);
        c->terminated = 1;
        pthread_cond_broadcast(&c->cond);
        pthread_mutex_unlock(&c->lock);
        break;
    case 11: /* SetUserPointer */
        c->user_pointer = op[1];
        break;
    default: /* ReturnToLocal, ReleaseError and ValidQueryParsed need nothing here */
        break;
    }
    conn_put(c);
    return 0;
}

static int32_t address_string(struct conn *c, int slot_string)
{
    struct sockaddr_in a;
    socklen_t length = sizeof a;
    char text[INET_ADDRSTRLEN] = "127.0.0.1";
    int fd;
    pthread_mutex_lock(&c->lock);
    fd = c->peer >= 0 && c->peer < MAX_PEERS ? c->fds[c->peer] : -1;
    if (fd >= 0 && getsockname(fd, (struct sockaddr *)&a, &length) == 0)
        inet_ntop(AF_INET, &a.sin_addr, text, sizeof text);
    pthread_mutex_unlock(&c->lock);
    return low_string(c->slot, slot_string, text);
}

/* *code is the StatusCodes value; Hostname, IPAddress and TelnetPrompt return a string's address. */
int32_t GpibStatus(int32_t handle, const int32_t *code)
{
    struct conn *c = conn_get(handle);
    char host[STRING_SIZE];
    int32_t result = 0;
    int i;
    if (c == NULL)
        return 0;
    switch (*code) {
    case 3: /* GpibAddress */
        result = c->address;
        break;
    case 6: /* GetUserPointer */
        result = c->user_pointer;
        break;
    case 8: /* Hostname */
        if (gethostname(host, sizeof host) != 0)
            host[0] = '\0';
        host[sizeof host - 1] = '\0';
        result = low_string(c->slot, 0, host);
        break;
    case 9: /* IPAddress */
        result = address_string(c, 1);
        break;
    case 11: /* TelnetPrompt */
        result = low_string(c->slot, 2, c->prompt);
        break;
    case 30: /* UsbConnect: a host is attached */
        pthread_mutex_lock(&c->lock);
        for (i = 0; i < c->npeers; i++)
            result |= c->fds[i] >= 0;
        pthread_mutex_unlock(&c->lock);
        break;
    case 31: /* UsbReceivedPacketCount */
        result = c->rx_count;
        break;
    case 32: /* UsbTransmittedPacketCount */
        result = c->tx_count;
        break;
    case 33: /* UsbSpeedStatus: high speed */
        result = 1;
        break;
    default: /* UsbSuspendStatus: not suspended */
        break;
    }
    conn_put(c);
    return result;
}

/* The serial-poll byte: bit 6 (RQS/MSS) is set while an enabled bit is; a change of it is
 * reported through the SRQC notify. */
static void spoll_change(int32_t handle, int set, int clear, int enable)
{
    struct conn *c = conn_get(handle);
    notify2_fn srqc = NULL;
    int rsv;
    if (c == NULL)
        return;
    pthread_mutex_lock(&c->lock);
    c->stb = ((c->stb | set) & ~clear) & 0xBF;
    if (enable >= 0)
        c->sre = enable & 0xBF;
    rsv = (c->stb & c->sre) != 0;
    if (rsv != c->rsv) {
        c->rsv = rsv;
        srqc = (notify2_fn)c->notify[N_SRQC];
    }
    pthread_mutex_unlock(&c->lock);
    if (srqc != NULL)
        srqc(rsv, c->notify_user[N_SRQC]);
    conn_put(c);
}

void GpibSpollSet(int32_t handle, uint8_t bits)
{
    spoll_change(handle, bits, 0, -1);
}

void GpibSpollClear(int32_t handle, uint8_t bits)
{
    spoll_change(handle, 0, bits, -1);
}

void GpibSpollEnSet(int32_t handle, uint8_t enable)
{
    spoll_change(handle, 0, 0, enable);
}

uint8_t GpibSpollRead(int32_t handle)
{
    struct conn *c = conn_get(handle);
    uint8_t stb = 0;
    if (c != NULL) {
        stb = (uint8_t)(c->stb | (c->rsv ? 0x40 : 0));
        conn_put(c);
    }
    return stb;
}

uint8_t GpibSpollEnRead(int32_t handle)
{
    struct conn *c = conn_get(handle);
    uint8_t sre = 0;
    if (c != NULL) {
        sre = (uint8_t)c->sre;
        conn_put(c);
    }
    return sre;
}

/* The name picks the notify; it may come without a terminator. */
int16_t GpibRegisterFunction(int32_t handle, const void *name, void *fn, int32_t user)
{
    const unsigned char *bytes = name;
    struct conn *c = conn_get(handle);
    char text[20];
    int i;
    if (c == NULL || bytes == NULL) {
        if (c != NULL)
            conn_put(c);
        return -1;
    }
    for (i = 0; i < (int)sizeof text - 1 && bytes[i] != 0; i++)
        text[i] = (char)bytes[i];
    text[i] = '\0';
    for (i = 0; i < N_COUNT && strcmp(text, s_notify_names[i]) != 0; i++)
        ;
    if (i < N_COUNT) {
        pthread_mutex_lock(&c->lock);
        c->notify[i] = fn;
        c->notify_user[i] = user;
        pthread_mutex_unlock(&c->lock);
    }
    conn_put(c);
    return i < N_COUNT ? 0 : -1;
}
