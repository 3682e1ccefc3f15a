/* Stand-in for the board's Vocal SDK (libvocal.so, a device), written from its callers
 * (vocal-tellaro-gateway's VocalWrapper.Native.cs / VocalWrapper.cs and DalveFen.Infrastructure's BrivazoAdapter).
 * It keeps the board's state (config, channel parameters, controls, gains, LEDs, routes, conference ports, I2C, LCD),
 * calls the registered callbacks (10 ms timer tick, channel startup complete, control changed, connect/disconnect,
 * SIP registration) and lets a tester drive inputs and read outputs through a Unix socket ($VOCAL_STUB_SOCKET,
 * default /tmp/vocal-stub.sock) or in-process through vocal_stub_command(). Success is 0, errors are negative. */
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))
#define MAXN 512
#define MAXCH 16
#define RING 32

enum { STATUS_CONTROL_CHANGED = 1, STATUS_STARTUP_COMPLETE, STATUS_CONNECTED, STATUS_DISCONNECTED, STATUS_SIP_REGISTRATION };
enum { TYPE_STRING = 0, TYPE_UINT = 1 };
/* VocalWrapper.Symlist indexes the stand-in gives a meaning to */
enum { SYM_MAJOR = 0, SYM_MINOR = 1, SYM_SUB_STATE = 28, SYM_DEVICE_STATE = 29, SYM_PARM_DEVICE_TYPE = 30, SYM_STAT_DEVICE_TYPE = 31 };

typedef void (*print_cb)(const char *, int);
typedef void (*tick_cb)(int);
typedef void (*status_cb)(uint16_t, uint16_t, uint16_t);
typedef void (*any_cb)(void);

typedef struct { int a, b, c, v; } kv_t;
typedef struct { int n; kv_t e[MAXN]; } tab_t;
typedef struct { int sym, ch, type, len; unsigned char data[256]; } param_t;
typedef struct { char name[96], val[256]; } cfg_t;
typedef struct { char uri[128], msg[256], call_id[96]; unsigned cseq; int ch, type; } msg_t;

static struct {
    int started, nch, ticks, nparams, ncfg, nmsg, nrep, nev, audio_control, argc;
    tab_t controls, gains, leds, routes, conf, i2c, timed, notch;
    param_t params[256];
    cfg_t cfg[MAXN];
    msg_t msgs[8];
    kv_t reports[RING], events[RING];      /* reports: a=status b=value c=channel; events: a=event b=channel */
    int radio[MAXCH], tone_count[MAXCH], tone_slew[MAXCH], cpt_mask[MAXCH], reg_flags[MAXCH];
    char tone_params[MAXCH][128], ip[64], args[256];
    unsigned cseq, scope_id;
    int lcd_rows, lcd_cols, lcd_on, lcd_orient, lcd_cursor_type, lcd_r, lcd_c;
    char lcd[8][41];
    print_cb print; tick_cb tick; status_cb status;
    any_cb message_receive, message_response, new_message, new_call_id, new_call, tcp_disconnect, config_override, random_bits;
} g;
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_t tick_thread, sock_thread, startup_thread;
static volatile int running;
static int listen_fd = -1;
static char sock_path[108];

#define LOCK pthread_mutex_lock(&mu)
#define UNLOCK pthread_mutex_unlock(&mu)

/* ---- small tables ---- */
static kv_t *tfind(tab_t *t, int a, int b, int c)
{
    for (int i = 0; i < t->n; i++)
        if (t->e[i].a == a && t->e[i].b == b && t->e[i].c == c) return &t->e[i];
    return NULL;
}
static int tput(tab_t *t, int a, int b, int c, int v)
{
    kv_t *e = tfind(t, a, b, c);
    if (!e) {
        if (t->n >= MAXN) return -1;
        e = &t->e[t->n++];
        e->a = a; e->b = b; e->c = c;
    }
    e->v = v;
    return 0;
}
static void tdel(tab_t *t, int a, int b, int c)
{
    kv_t *e = tfind(t, a, b, c);
    if (e) { memmove(e, e + 1, (size_t)((t->e + t->n) - (e + 1)) * sizeof *e); t->n--; }
}
static int tget(tab_t *t, int a, int b, int c) { kv_t *e = tfind(t, a, b, c); return e ? e->v : 0; }
static void ring(kv_t *r, int *n, int a, int b, int c)
{
    if (*n == RING) { memmove(r, r + 1, (RING - 1) * sizeof *r); (*n)--; }
    r[(*n)++] = (kv_t){ a, b, c, 0 };
}

static param_t *pfind(int sym, int ch, int create)
{
    for (int i = 0; i < g.nparams; i++)
        if (g.params[i].sym == sym && g.params[i].ch == ch) return &g.params[i];
    if (!create || g.nparams >= 256) return NULL;
    param_t *p = &g.params[g.nparams++];
    memset(p, 0, sizeof *p);
    p->sym = sym; p->ch = ch;
    return p;
}
static void pset_uint(int sym, int ch, unsigned v)
{
    param_t *p = pfind(sym, ch, 1);
    if (p) { p->type = TYPE_UINT; p->len = 2; p->data[0] = v & 0xff; p->data[1] = (v >> 8) & 0xff; }
}
static unsigned pget_uint(int sym, int ch)
{
    param_t *p = pfind(sym, ch, 0);
    return p ? (unsigned)(p->data[0] | p->data[1] << 8) : 0;
}

static cfg_t *cfind(const char *name, int create)
{
    for (int i = 0; i < g.ncfg; i++)
        if (!strcmp(g.cfg[i].name, name)) return &g.cfg[i];
    if (!create || g.ncfg >= MAXN) return NULL;
    cfg_t *c = &g.cfg[g.ncfg++];
    snprintf(c->name, sizeof c->name, "%s", name);
    c->val[0] = 0;
    return c;
}
/* Sample recordings: samples are taken while "<kind>_sample_record_enable" is 1, then written (8 kHz 16-bit, silence) when it
 * goes to 0: ATA to the file "ata_record_sample_filename" names (up to "ata_record_sample_limit" samples when not 0), VoIP AGC
 * and LEC to the SDK's fixed names in the working folder (agc_rx.pcm; lec_rx.pcm and lec_tx.pcm) */
static const char *const record_enable[] = { "ata_record_sample_enable", "voip_agc_sample_record_enable", "voip_lec_sample_record_enable" };
static int record_start[3];
static void write_samples(const char *name, long n)
{
    FILE *out = fopen(name, "wb");
    if (!out) return;
    static const short silence[80];
    for (; n > 0; n -= 80) fwrite(silence, sizeof silence[0], (size_t)(n < 80 ? n : 80), out);
    fclose(out);
}
static void sample_record(int kind, int was_on, int on)
{
    if (!was_on && on) record_start[kind] = g.ticks;
    if (!was_on || on) return;
    long n = (g.ticks - record_start[kind] + 1) * 80L;
    cfg_t *f = cfind("ata_record_sample_filename", 0), *l = cfind("ata_record_sample_limit", 0);
    long limit = l ? atol(l->val) : 0;
    if (kind == 1) write_samples("agc_rx.pcm", n);
    else if (kind == 2) { write_samples("lec_rx.pcm", n); write_samples("lec_tx.pcm", n); }
    else if (f && f->val[0]) write_samples(f->val, limit > 0 && n > limit ? limit : n);
}
static void cset(const char *name, const char *val)
{
    cfg_t *c = cfind(name, 1);
    int kind = 0;
    while (kind < 3 && strcmp(name, record_enable[kind])) kind++;
    int was_on = kind < 3 && c && !strcmp(c->val, "1");
    if (c) snprintf(c->val, sizeof c->val, "%s", val ? val : "");
    if (kind < 3) sample_record(kind, was_on, val && !strcmp(val, "1"));
}

static void lcd_clear(void)
{
    for (int r = 0; r < g.lcd_rows; r++) { memset(g.lcd[r], ' ', (size_t)g.lcd_cols); g.lcd[r][g.lcd_cols] = 0; }
    g.lcd_r = g.lcd_c = 0;
}

/* the device as it comes out of the box */
static void reset_state(void)
{
    memset(&g.controls, 0, (char *)&g.print - (char *)&g.controls);   /* state, not the callbacks */
    g.ticks = g.nparams = g.ncfg = g.nmsg = g.nrep = g.nev = g.audio_control = 0;
    const char *e = getenv("VOCAL_STUB_CHANNELS");
    g.nch = e ? atoi(e) : 8;
    if (g.nch < 1 || g.nch > MAXCH) g.nch = 8;
    e = getenv("VOCAL_STUB_LCD");
    if (!e || sscanf(e, "%dx%d", &g.lcd_rows, &g.lcd_cols) != 2 || g.lcd_rows < 1 || g.lcd_rows > 8 || g.lcd_cols < 1 || g.lcd_cols > 40)
        g.lcd_rows = 2, g.lcd_cols = 16;
    lcd_clear();
    for (int i = 0; i < MAXCH; i++) g.radio[i] = -1;
    e = getenv("VOCAL_STUB_BOARD_ID");
    cset("system_board_id", e ? e : "2");
    pset_uint(SYM_MAJOR, 0, 1);
    pset_uint(SYM_MINOR, 0, 0);
}

static void ensure_init(void) { if (!g.nch) reset_state(); }

static void stub_print(const char *fmt, ...)
{
    char buf[256];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    LOCK; print_cb cb = g.print; UNLOCK;
    if (cb) cb(buf, n < (int)sizeof buf ? n : (int)sizeof buf - 1);
}

/* called with the mutex NOT held */
static void fire(int ch, int status, int val)
{
    LOCK; status_cb cb = g.status; UNLOCK;
    if (cb) cb((uint16_t)ch, (uint16_t)status, (uint16_t)val);
}

/* ---- callbacks setters ---- */
API void vocal_set_formatted_print_routine_callback(print_cb cb) { LOCK; g.print = cb; UNLOCK; }
API void vocal_set_timer_tick_callback(tick_cb cb) { LOCK; g.tick = cb; UNLOCK; }
API void vocal_set_report_status_callback(status_cb cb) { LOCK; g.status = cb; UNLOCK; }
API void vocal_set_message_receive_callback(any_cb cb) { LOCK; g.message_receive = cb; UNLOCK; }
API void vocal_set_message_response_callback(any_cb cb) { LOCK; g.message_response = cb; UNLOCK; }
API void vocal_set_sip_new_message_callback(any_cb cb) { LOCK; g.new_message = cb; UNLOCK; }
API void vocal_set_sip_new_call_id_callback(any_cb cb) { LOCK; g.new_call_id = cb; UNLOCK; }
API void vocal_set_sip_new_call_callback(any_cb cb) { LOCK; g.new_call = cb; UNLOCK; }
API void vocal_set_sip_tcp_disconnect_callback(any_cb cb) { LOCK; g.tcp_disconnect = cb; UNLOCK; }
API void vocal_set_config_override_callback(any_cb cb) { LOCK; g.config_override = cb; UNLOCK; }
API void vocal_set_random_bits_callback(any_cb cb) { LOCK; g.random_bits = cb; UNLOCK; }

API int vocal_get_channel_count(void) { LOCK; ensure_init(); int n = g.nch; UNLOCK; return n; }

/* ---- events ---- */
static void apply_event(int ev, int ch)   /* called locked: the channel takes its configured device type and hook state */
{
    ring(g.events, &g.nev, ev, ch, 0);
    param_t *p = pfind(SYM_PARM_DEVICE_TYPE, ch, 0);
    if (p) pset_uint(SYM_STAT_DEVICE_TYPE, ch, pget_uint(SYM_PARM_DEVICE_TYPE, ch));
    if (ev == 3) pset_uint(SYM_DEVICE_STATE, ch, pget_uint(SYM_DEVICE_STATE, ch) | 0x10);   /* DEV_CMD_OFF_HOOK: off hook */
    if (ev == 4) pset_uint(SYM_DEVICE_STATE, ch, pget_uint(SYM_DEVICE_STATE, ch) & ~0x10u); /* DEV_CMD_ON_HOOK: on hook */
}
API int vocal_set_event(uint16_t ev, uint16_t ch) { LOCK; ensure_init(); apply_event(ev, ch); UNLOCK; return 0; }
API int vocal_set_event_on_timeout(uint16_t ev, uint16_t ch, uint16_t timeout)
{
    LOCK; int r = tput(&g.timed, ev, ch, 0, g.ticks + (timeout + 9) / 10); UNLOCK;   /* timeout in ms, 10 ms ticks */
    return r;
}
API int vocal_cancel_timed_event(uint16_t ev, uint16_t ch) { LOCK; tdel(&g.timed, ev, ch, 0); UNLOCK; return 0; }
API int vocal_report_status(uint16_t status, uint16_t value, uint16_t ch) { LOCK; ring(g.reports, &g.nrep, status, value, ch); UNLOCK; return 0; }

/* ---- threads ---- */
static void *tick_main(void *arg)
{
    (void)arg;
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    while (running) {
        next.tv_nsec += 10000000;
        if (next.tv_nsec >= 1000000000) { next.tv_nsec -= 1000000000; next.tv_sec++; }
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
        if (!running) break;
        LOCK;
        int t = ++g.ticks;
        for (int i = 0; i < g.timed.n;)
            if (g.timed.e[i].v <= t) { apply_event(g.timed.e[i].a, g.timed.e[i].b); tdel(&g.timed, g.timed.e[i].a, g.timed.e[i].b, 0); }
            else i++;
        tick_cb cb = g.tick;
        UNLOCK;
        if (cb) cb(t);
    }
    return NULL;
}

static void *startup_main(void *arg)
{
    (void)arg;
    usleep(100000);   /* the channels come up a little after the system */
    int n = vocal_get_channel_count();
    stub_print("vocal stub: system started, %d channels\n", n);
    for (int ch = 0; ch < n && running; ch++) fire(ch, STATUS_STARTUP_COMPLETE, 0);
    return NULL;
}

static int command(const char *cmd, char *out, size_t outsz);

static void *sock_main(void *arg)
{
    (void)arg;
    size_t outsz = 1 << 20;
    char *out = malloc(outsz), line[4096];
    while (running && out) {
        struct pollfd p = { listen_fd, POLLIN, 0 };
        if (poll(&p, 1, 100) <= 0) continue;
        int fd = accept(listen_fd, NULL, NULL);
        if (fd < 0) continue;
        size_t len = 0;
        while (running) {
            struct pollfd q = { fd, POLLIN, 0 };
            if (poll(&q, 1, 100) == 0) continue;
            ssize_t r = read(fd, line + len, sizeof line - 1 - len);
            if (r <= 0) break;
            len += (size_t)r;
            line[len] = 0;
            char *nl;
            while ((nl = strchr(line, '\n'))) {
                *nl = 0;
                if (nl > line && nl[-1] == '\r') nl[-1] = 0;
                command(line, out, outsz);
                size_t n = strlen(out);
                out[n++] = '\n';
                if (write(fd, out, n) < 0) break;
                len -= (size_t)(nl + 1 - line);
                memmove(line, nl + 1, len + 1);
            }
            if (len == sizeof line - 1) len = 0;   /* overlong line: drop it */
        }
        close(fd);
    }
    free(out);
    return NULL;
}

static void join(pthread_t *t)
{
    if (!*t) return;
    if (pthread_equal(*t, pthread_self())) pthread_detach(*t);   /* shutdown from inside our own callback */
    else pthread_join(*t, NULL);
    *t = 0;
}

API void vocal_system_shutdown(void)
{
    LOCK; int was = g.started; g.started = 0; UNLOCK;
    if (!was) return;
    running = 0;
    join(&tick_thread);
    join(&startup_thread);
    join(&sock_thread);
    if (listen_fd >= 0) { close(listen_fd); unlink(sock_path); listen_fd = -1; }
}

API int vocal_reload_config_file(void);

API int vocal_system_startup(int argc, char **argv)
{
    vocal_system_shutdown();   /* a second start-up restarts the device */
    LOCK;
    ensure_init();
    g.argc = argc;
    g.args[0] = 0;
    for (int i = 0; i < argc && argv && argv[i]; i++)
        snprintf(g.args + strlen(g.args), sizeof g.args - strlen(g.args), "%s%s", i ? " " : "", argv[i]);
    g.started = 1;
    UNLOCK;
    vocal_reload_config_file();
    const char *e = getenv("VOCAL_STUB_SOCKET");
    snprintf(sock_path, sizeof sock_path, "%s", e && *e ? e : "/tmp/vocal-stub.sock");
    struct sockaddr_un a = { .sun_family = AF_UNIX };
    snprintf(a.sun_path, sizeof a.sun_path, "%s", sock_path);
    int probe = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    int live = probe >= 0 && connect(probe, (struct sockaddr *)&a, sizeof a) == 0;   /* another board serves it: leave it */
    if (probe >= 0) close(probe);
    if (!live) unlink(sock_path);
    listen_fd = live ? -1 : socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (live) fprintf(stderr, "vocal stub: %s is served by another process\n", sock_path);
    else if (listen_fd < 0 || bind(listen_fd, (struct sockaddr *)&a, sizeof a) < 0 || listen(listen_fd, 4) < 0) {
        fprintf(stderr, "vocal stub: cannot serve %s: %s\n", sock_path, strerror(errno));
        if (listen_fd >= 0) close(listen_fd);
        listen_fd = -1;
    }
    running = 1;
    pthread_create(&tick_thread, NULL, tick_main, NULL);
    pthread_create(&startup_thread, NULL, startup_main, NULL);
    if (listen_fd >= 0) pthread_create(&sock_thread, NULL, sock_main, NULL);
    return 0;
}

/* ---- configuration ---- */
API void vocal_set_cfg_parameter(const char *name, const char *val) { if (!name) return; LOCK; ensure_init(); cset(name, val); UNLOCK; }
API void vocal_get_cfg_parameter(const char *name, char *result, int size)
{
    if (!result || size <= 0) return;
    LOCK; ensure_init();
    cfg_t *c = name ? cfind(name, 0) : NULL;
    snprintf(result, (size_t)size, "%s", c ? c->val : "");
    UNLOCK;
}
static int cfg_path(char *p, size_t n)
{
    const char *d = getenv("VOCAL_STUB_DIR");
    if (!d || !*d) return 0;
    snprintf(p, n, "%s/vocal.cfg", d);
    return 1;
}
API int vocal_save_config_file(void)
{
    char p[512];
    if (!cfg_path(p, sizeof p)) return 0;
    FILE *f = fopen(p, "w");
    if (!f) return -1;
    LOCK;
    for (int i = 0; i < g.ncfg; i++) fprintf(f, "%s=%s\n", g.cfg[i].name, g.cfg[i].val);
    UNLOCK;
    return fclose(f) ? -1 : 0;
}
API int vocal_reload_config_file(void)
{
    char p[512], l[400];
    if (!cfg_path(p, sizeof p)) return 0;
    FILE *f = fopen(p, "r");
    if (!f) return errno == ENOENT ? 0 : -1;
    LOCK; ensure_init();
    while (fgets(l, sizeof l, f)) {
        char *eq = strchr(l, '=');
        if (!eq) continue;
        *eq = 0;
        eq[strcspn(eq + 1, "\r\n") + 1] = 0;
        cset(l, eq + 1);
    }
    UNLOCK;
    fclose(f);
    return 0;
}

/* ---- channel parameters: strings (count = bytes) or uint16 (count = values) ---- */
API void vocal_set_parameter(int sym, void *val, int count, uint16_t ch, int type)
{
    if (!val || count <= 0) return;
    LOCK; ensure_init();
    param_t *p = pfind(sym, ch, 1);
    if (p) {
        int n = type == TYPE_STRING ? count : count * 2;
        if (n > 255) n = 255;
        memset(p->data, 0, sizeof p->data);
        memcpy(p->data, val, (size_t)n);
        p->type = type; p->len = n;
    }
    UNLOCK;
}
API void vocal_get_parameter(int sym, void *val, int count, uint16_t ch, int type)
{
    if (!val || count <= 0) return;
    LOCK; ensure_init();
    param_t *p = pfind(sym, ch, 0);
    static const unsigned char zero[256];
    const unsigned char *d = p ? p->data : zero;
    if (type == TYPE_STRING) snprintf(val, (size_t)count, "%s", (const char *)d);
    else memcpy(val, d, (size_t)(count * 2 > 256 ? 256 : count * 2));
    UNLOCK;
}

/* ---- sound, SIP, radio ---- */
API int vocal_snd_set_audio_device_control(uint16_t control) { LOCK; g.audio_control = control; UNLOCK; return 0; }
API int vocal_snd_get_audio_state(void) { LOCK; int s = g.audio_control; UNLOCK; return s; }

API int vocal_voipapi_message_send(const char *uri, const char *message, uint16_t in_dialog, uint16_t ch, char *call_id, uint32_t *cseq, int type)
{
    (void)in_dialog;
    LOCK;
    if (g.nmsg == 8) { memmove(g.msgs, g.msgs + 1, 7 * sizeof *g.msgs); g.nmsg--; }
    msg_t *m = &g.msgs[g.nmsg++];
    m->cseq = ++g.cseq;
    snprintf(m->call_id, sizeof m->call_id, "stub-%u-%d@127.0.0.1", m->cseq, ch);
    snprintf(m->uri, sizeof m->uri, "%s", uri ? uri : "");
    snprintf(m->msg, sizeof m->msg, "%s", message ? message : "");
    m->ch = ch; m->type = type;
    if (call_id) snprintf(call_id, 96, "%s", m->call_id);
    if (cseq) *cseq = m->cseq;
    UNLOCK;
    return 0;
}
API int vocal_voipapi_ip_address_changed(const char *ip, uint32_t scope_id, uint16_t force)
{
    (void)force;
    LOCK; snprintf(g.ip, sizeof g.ip, "%s", ip ? ip : ""); g.scope_id = scope_id; UNLOCK;
    return 0;
}
#define CHK(ch) if ((ch) >= g.nch) { UNLOCK; return -1; }
API int vocal_voipapi_start_radio_control(uint16_t ch, uint16_t mode) { LOCK; ensure_init(); CHK(ch); g.radio[ch] = mode; UNLOCK; return 0; }
API int vocal_voipapi_stop_radio_control(uint16_t ch) { LOCK; ensure_init(); CHK(ch); g.radio[ch] = -1; UNLOCK; return 0; }

/* ---- I2C: one byte per (bus, addr, reg); a transfer of n bytes covers reg .. reg+n-1 ---- */
API int vocal_voipapi_i2c_read8(int bus, int addr, int reg, unsigned char *buf, int len)
{
    if (!buf || len < 0) return -1;
    LOCK;
    for (int i = 0; i < len; i++) buf[i] = (unsigned char)tget(&g.i2c, bus, addr, reg + i);
    UNLOCK;
    return 0;
}
API int vocal_voipapi_i2c_write8(int bus, int addr, int reg, const unsigned char *buf, int len)
{
    if (!buf || len < 0) return -1;
    int r = 0;
    LOCK;
    for (int i = 0; i < len; i++) r |= tput(&g.i2c, bus, addr, reg + i, buf[i]);
    UNLOCK;
    return r;
}

/* ---- hardware: routes, gains, controls, LEDs, conference ---- */
API int vocal_voipapi_clear_all_hw_audio_routes(void) { LOCK; g.routes.n = 0; UNLOCK; return 0; }
API int vocal_voipapi_add_hw_audio_route(int in, int out) { LOCK; int r = tput(&g.routes, in, out, 0, 1); UNLOCK; return r; }
API int vocal_voipapi_set_hw_gain(int id, int val) { LOCK; int r = tput(&g.gains, id, 0, 0, val); UNLOCK; return r; }
API int vocal_voipapi_set_hw_control(int id, int val) { LOCK; int r = tput(&g.controls, id, 0, 0, val); UNLOCK; return r; }
API int vocal_voipapi_get_hw_control(int id, int *val)
{
    if (!val) return -1;
    LOCK; *val = tget(&g.controls, id, 0, 0); UNLOCK;
    return 0;
}
API int vocal_voipapi_set_led(int id, int index, int val) { LOCK; int r = tput(&g.leds, id, index, 0, val); UNLOCK; return r; }
API int vocal_voipapi_conference_clear_all(void) { LOCK; g.conf.n = 0; UNLOCK; return 0; }
API int vocal_voipapi_conference_add_port(uint16_t a, uint16_t b) { LOCK; int r = tput(&g.conf, a, b, 0, 1); UNLOCK; return r; }
API int vocal_voipapi_conference_remove_port(uint16_t a, uint16_t b) { LOCK; tdel(&g.conf, a, b, 0); UNLOCK; return 0; }

/* ---- LCD ---- */
API int vocal_voipapi_lcd_startup(int orientation, int cursor)
{
    LOCK; ensure_init(); g.lcd_on = 1; g.lcd_orient = orientation; g.lcd_cursor_type = cursor; lcd_clear(); UNLOCK;
    return 0;
}
API void vocal_voipapi_lcd_get_size(int *rows, int *cols)
{
    LOCK; ensure_init();
    if (rows) *rows = g.lcd_rows;
    if (cols) *cols = g.lcd_cols;
    UNLOCK;
}
API int vocal_voipapi_lcd_clear(void) { LOCK; ensure_init(); lcd_clear(); UNLOCK; return 0; }
API int vocal_voipapi_lcd_set_cursor_pos(int row, int col)
{
    LOCK; ensure_init();
    int ok = row >= 0 && row < g.lcd_rows && col >= 0 && col < g.lcd_cols;
    if (ok) g.lcd_r = row, g.lcd_c = col;
    UNLOCK;
    return ok ? 0 : -1;
}
API int vocal_voipapi_lcd_print(const char *msg)
{
    if (!msg) return -1;
    LOCK; ensure_init();
    for (; *msg && g.lcd_c < g.lcd_cols; msg++) g.lcd[g.lcd_r][g.lcd_c++] = *msg;
    UNLOCK;
    return 0;
}
API int vocal_voipapi_lcd_shutdown(void) { LOCK; ensure_init(); g.lcd_on = 0; lcd_clear(); UNLOCK; return 0; }

/* ---- tone detectors and filters ---- */
API int vocal_voipapi_set_tone_parameters(uint16_t ch, const char *p)
{
    LOCK; ensure_init(); CHK(ch); snprintf(g.tone_params[ch], sizeof g.tone_params[ch], "%s", p ? p : ""); UNLOCK;
    return 0;
}
API int vocal_voipapi_start_tone_detector(uint16_t ch, uint16_t count, int16_t slew, const void *coef)
{
    if (count && !coef) return -1;
    LOCK; ensure_init(); CHK(ch); g.tone_count[ch] = count; g.tone_slew[ch] = slew; UNLOCK;
    return 0;
}
API int vocal_voipapi_stop_tone_detector(uint16_t ch) { LOCK; ensure_init(); CHK(ch); g.tone_count[ch] = 0; UNLOCK; return 0; }
API int vocal_voipapi_start_notch_filter(uint16_t ch, int stages, int freq, int q, int dir)
{
    LOCK; ensure_init(); CHK(ch); int r = tput(&g.notch, ch, dir, stages, freq * 1000 + q); UNLOCK;   /* v = freq*1000 + q */
    return r;
}
API int vocal_voipapi_stop_notch_filter(uint16_t ch, int dir)
{
    LOCK; ensure_init(); CHK(ch);
    for (int i = 0; i < g.notch.n;)
        if (g.notch.e[i].a == ch && g.notch.e[i].b == dir) tdel(&g.notch, ch, dir, g.notch.e[i].c); else i++;
    UNLOCK;
    return 0;
}
API int vocal_voipapi_start_call_progress_tone_detector(uint16_t ch, uint16_t mask) { LOCK; ensure_init(); CHK(ch); g.cpt_mask[ch] = mask; UNLOCK; return 0; }
API int vocal_voipapi_stop_call_progress_tone_detector(uint16_t ch) { LOCK; ensure_init(); CHK(ch); g.cpt_mask[ch] = 0; UNLOCK; return 0; }

/* ---- tester interface ---- */
typedef struct { char *p; size_t n, at; } out_t;
static void op(out_t *o, const char *fmt, ...)
{
    if (o->at >= o->n) return;
    va_list ap;
    va_start(ap, fmt);
    int k = vsnprintf(o->p + o->at, o->n - o->at, fmt, ap);
    va_end(ap);
    o->at += k > 0 ? (size_t)k : 0;
    if (o->at >= o->n) o->at = o->n - 1;
}
static void ostr(out_t *o, const char *s)   /* JSON string */
{
    op(o, "\"");
    for (; *s; s++) {
        unsigned char c = (unsigned char)*s;
        if (c == '"' || c == '\\') op(o, "\\%c", c);
        else if (c < 0x20) op(o, "\\u%04x", c);
        else op(o, "%c", c);
    }
    op(o, "\"");
}
static void otab(out_t *o, const char *name, tab_t *t, int keys)
{
    op(o, ",\"%s\":{", name);
    for (int i = 0; i < t->n; i++) {
        kv_t *e = &t->e[i];
        if (keys == 1) op(o, "%s\"%d\":%d", i ? "," : "", e->a, e->v);
        else if (keys == 2) op(o, "%s\"%d/%d\":%d", i ? "," : "", e->a, e->b, e->v);
        else op(o, "%s\"%d/0x%x/%d\":%d", i ? "," : "", e->a, e->b, e->c, e->v);
    }
    op(o, "}");
}
static void opairs(out_t *o, tab_t *t, const char *sep)
{
    for (int i = 0; i < t->n; i++) op(o, "%s%d%s%d", i ? " " : "", t->e[i].a, sep, t->e[i].b);
}
static void oparam(out_t *o, param_t *p)
{
    if (p && p->type == TYPE_STRING) ostr(o, (const char *)p->data);
    else op(o, "%u", p ? (unsigned)(p->data[0] | p->data[1] << 8) : 0u);
}
static void state_json(out_t *o)
{
    op(o, "{\"started\":%d,\"channels\":%d,\"ticks\":%d,\"args\":", g.started, g.nch, g.ticks);
    ostr(o, g.args);
    op(o, ",\"cfg\":{");
    for (int i = 0; i < g.ncfg; i++) { op(o, i ? "," : ""); ostr(o, g.cfg[i].name); op(o, ":"); ostr(o, g.cfg[i].val); }
    op(o, "},\"params\":[");
    for (int i = 0; i < g.nparams; i++) {
        param_t *p = &g.params[i];
        op(o, "%s{\"sym\":%d,\"ch\":%d,\"type\":\"%s\",\"value\":", i ? "," : "", p->sym, p->ch, p->type == TYPE_STRING ? "string" : "uint");
        oparam(o, p);
        op(o, "}");
    }
    op(o, "]");
    otab(o, "controls", &g.controls, 1);
    otab(o, "gains", &g.gains, 1);
    otab(o, "leds", &g.leds, 2);
    otab(o, "i2c", &g.i2c, 3);
    op(o, ",\"routes\":\""); opairs(o, &g.routes, ">");
    op(o, "\",\"conference\":\""); opairs(o, &g.conf, "-");
    op(o, "\",\"lcd\":{\"on\":%d,\"rows\":%d,\"cols\":%d,\"orientation\":%d,\"cursor_type\":%d,\"cursor\":[%d,%d],\"text\":[",
       g.lcd_on, g.lcd_rows, g.lcd_cols, g.lcd_orient, g.lcd_cursor_type, g.lcd_r, g.lcd_c);
    for (int r = 0; r < g.lcd_rows; r++) { op(o, r ? "," : ""); ostr(o, g.lcd[r]); }
    op(o, "]},\"channel\":[");
    for (int c = 0; c < g.nch; c++) {
        op(o, "%s{\"radio_mode\":%d,\"tone_detector\":%d,\"tone_slew\":%d,\"cpt_mask\":%d,\"registration\":%d,\"sub_state\":%u,\"device_state\":%u,\"tone_params\":",
           c ? "," : "", g.radio[c], g.tone_count[c], g.tone_slew[c], g.cpt_mask[c], g.reg_flags[c], pget_uint(SYM_SUB_STATE, c), pget_uint(SYM_DEVICE_STATE, c));
        ostr(o, g.tone_params[c]);
        op(o, "}");
    }
    op(o, "],\"notch\":[");
    for (int i = 0; i < g.notch.n; i++) { kv_t *e = &g.notch.e[i]; op(o, "%s{\"ch\":%d,\"dir\":%d,\"stages\":%d,\"freq\":%d,\"q\":%d}", i ? "," : "", e->a, e->b, e->c, e->v / 1000, e->v % 1000); }
    op(o, "],\"events\":[");
    for (int i = 0; i < g.nev; i++) op(o, "%s[%d,%d]", i ? "," : "", g.events[i].a, g.events[i].b);
    op(o, "],\"timed_events\":[");
    for (int i = 0; i < g.timed.n; i++) op(o, "%s[%d,%d]", i ? "," : "", g.timed.e[i].a, g.timed.e[i].b);
    op(o, "],\"reported\":[");
    for (int i = 0; i < g.nrep; i++) op(o, "%s{\"status\":%d,\"value\":%d,\"ch\":%d}", i ? "," : "", g.reports[i].a, g.reports[i].b, g.reports[i].c);
    op(o, "],\"messages\":[");
    for (int i = 0; i < g.nmsg; i++) {
        msg_t *m = &g.msgs[i];
        op(o, "%s{\"ch\":%d,\"type\":%d,\"cseq\":%u,\"call_id\":", i ? "," : "", m->ch, m->type, m->cseq);
        ostr(o, m->call_id); op(o, ",\"uri\":"); ostr(o, m->uri); op(o, ",\"body\":"); ostr(o, m->msg); op(o, "}");
    }
    op(o, "],\"audio_control\":%d,\"ip\":", g.audio_control);
    ostr(o, g.ip);
    op(o, "}");
}

static int num(const char *s, int *v)
{
    char *end;
    long x = strtol(s, &end, strncmp(s, "0x", 2) && strncmp(s, "0X", 2) ? 10 : 16);
    if (end == s || *end) return 0;
    *v = (int)x;
    return 1;
}

/* one tester command; reply written to out; callbacks (inputs) are fired from the calling thread */
static int command(const char *cmd, char *outp, size_t outsz)
{
    out_t o = { outp, outsz, 0 };
    char verb[32] = "", s1[128] = "", s2[64] = "", s3[64] = "";
    int a = 0, b = 0, c = 0, n = sscanf(cmd, "%31s %127s %63s %63s", verb, s1, s2, s3);
    int na = n >= 2 && num(s1, &a), nb = n >= 3 && num(s2, &b), nc = n >= 4 && num(s3, &c);
    int status = 0, ch = 0, val = 0, err = 0;
    if (outsz) outp[0] = 0;
    LOCK; ensure_init();
    if (!strcmp(verb, "control") && na && nb) {
        tput(&g.controls, a, 0, 0, b);
        status = STATUS_CONTROL_CHANGED, ch = 0, val = a;
    } else if (!strcmp(verb, "startup") && na && nb) {
        status = STATUS_STARTUP_COMPLETE, ch = a, val = b;
    } else if (!strcmp(verb, "connect") && na && nb) {
        pset_uint(SYM_SUB_STATE, a, 0x0400);
        pset_uint(SYM_DEVICE_STATE, a, pget_uint(SYM_DEVICE_STATE, a) | 0x10);
        status = STATUS_CONNECTED, ch = a, val = b;
    } else if (!strcmp(verb, "disconnect") && na && nb) {
        pset_uint(SYM_SUB_STATE, a, 0);
        pset_uint(SYM_DEVICE_STATE, a, pget_uint(SYM_DEVICE_STATE, a) & ~0x10u);
        status = STATUS_DISCONNECTED, ch = a, val = b;
    } else if (!strcmp(verb, "register") && na && nb) {
        if (a < MAXCH) g.reg_flags[a] = b;
        status = STATUS_SIP_REGISTRATION, ch = a, val = b;
    } else if (!strcmp(verb, "set-param") && na && nb && nc) {   /* a measured status, e.g. audio level dBm * 256 */
        pset_uint(a, b, (unsigned)c);
        op(&o, "OK");
    } else if (!strcmp(verb, "get-control") && na) op(&o, "%d", tget(&g.controls, a, 0, 0));
    else if (!strcmp(verb, "get-gain") && na) op(&o, "%d", tget(&g.gains, a, 0, 0));
    else if (!strcmp(verb, "get-led") && na && nb) op(&o, "%d", tget(&g.leds, a, b, 0));
    else if (!strcmp(verb, "get-cfg") && n >= 2) { cfg_t *e = cfind(s1, 0); op(&o, "%s", e ? e->val : ""); }
    else if (!strcmp(verb, "get-param") && na && nb) { param_t *p = pfind(a, b, 0); if (p && p->type == TYPE_STRING) op(&o, "%s", (char *)p->data); else oparam(&o, p); }
    else if (!strcmp(verb, "lcd")) for (int r = 0; r < g.lcd_rows; r++) op(&o, "%s%s", r ? "|" : "", g.lcd[r]);
    else if (!strcmp(verb, "routes")) opairs(&o, &g.routes, ">");
    else if (!strcmp(verb, "conference")) opairs(&o, &g.conf, "-");
    else if (!strcmp(verb, "i2c") && na && nb && nc) op(&o, "%d", tget(&g.i2c, a, b, c));
    else if (!strcmp(verb, "state")) state_json(&o);
    else if (!strcmp(verb, "reset")) { reset_state(); op(&o, "OK"); }
    else { err = 1; op(&o, "ERR unknown or malformed command: %s", cmd); }
    UNLOCK;
    if (status) { fire(ch, status, val); op(&o, "OK"); }
    return err ? -1 : 0;
}

API int vocal_stub_command(const char *cmd, char *reply, int reply_size)
{
    static char dummy[1];
    if (!cmd) return -1;
    return command(cmd, reply && reply_size > 0 ? reply : dummy, reply && reply_size > 0 ? (size_t)reply_size : 1);
}
