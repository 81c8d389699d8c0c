/*
 * Stand-in for the DorvoRix Bluetooth plugin ("plugin", see DorvoRixBluetooth
 * in Utils.cs) and the launch monitor behind it, used where the real ones are
 * not available.  The device is described by the text file named in
 * $DORVORIX_DEVICE (format: see sample-device.txt), read at _open.
 * Strings cross as UTF-16 (LPWStr); notified values are hex strings.
 *
 * Build: gcc -shared -fPIC -O2 -o libplugin.so plugin.c -lpthread
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

typedef void (*scan_handler)(const uint16_t *addr, int addrLength,
                             const uint16_t *name, int nameLength,
                             const uint16_t *manufacturerData,
                             int manufacturerDataLength, int rssi);
typedef void (*state_handler)(int state);
typedef void (*value_handler)(const uint16_t *uuid, int uuidLength,
                              const uint16_t *value, int valueLength);

static scan_handler on_scan;
static state_handler on_state;
static value_handler on_value;

static char **lines;            /* device file, without blank and # lines */
static int nlines;
static char **writes;           /* hex of every write since connect */
static int nwrites, cursor;     /* cursor: first write not yet waited for */
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
static pthread_t script;
static int running, stopping;

/* ASCII text to a NUL-terminated UTF-16 copy; caller frees. */
static uint16_t *widen(const char *s, int *len)
{
    int n = strlen(s);
    uint16_t *w = malloc((n + 1) * sizeof *w);

    for (int i = 0; i <= n; i++)
        w[i] = (unsigned char)s[i];
    *len = n;
    return w;
}

/* UTF-16 from C# to ASCII in buf. */
static char *narrow(const uint16_t *w, int len, char *buf, size_t size)
{
    size_t i = 0;

    for (; w && (int)i < len && w[i] && i + 1 < size; i++)
        buf[i] = w[i] < 128 ? (char)w[i] : '?';
    buf[i] = '\0';
    return buf;
}

static char *hex(const uint8_t *b, int n)
{
    char *s = malloc(2 * n + 1);

    for (int i = 0; i < n; i++)
        sprintf(s + 2 * i, "%02X", b[i]);
    s[2 * n] = '\0';
    return s;
}

static void report_state(int state)
{
    state_handler h = on_state;

    if (h)
        h(state);
}

static void notify(const char *uuid, const char *value)
{
    value_handler h = on_value;
    int nu, nv;
    uint16_t *wu = widen(uuid, &nu), *wv = widen(value, &nv);

    if (h)
        h(wu, nu, wv, nv);
    free(wu);
    free(wv);
}

/* Call with mu held. */
static void clear_writes(void)
{
    for (int i = 0; i < nwrites; i++)
        free(writes[i]);
    free(writes);
    writes = NULL;
    nwrites = cursor = 0;
}

static int is_stopping(void)
{
    pthread_mutex_lock(&mu);
    int s = stopping;
    pthread_mutex_unlock(&mu);
    return s;
}

/* Sleeps ms milliseconds or until the script is stopped. */
static void sleep_ms(long ms)
{
    struct timespec t;

    clock_gettime(CLOCK_REALTIME, &t);
    long ns = t.tv_nsec + ms % 1000 * 1000000L;
    t.tv_sec += ms / 1000 + ns / 1000000000L;
    t.tv_nsec = ns % 1000000000L;
    pthread_mutex_lock(&mu);
    while (!stopping && pthread_cond_timedwait(&cv, &mu, &t) != ETIMEDOUT)
        ;
    pthread_mutex_unlock(&mu);
}

/* Waits for a write (since the last match) whose hex begins with prefix. */
static void wait_write(const char *prefix)
{
    size_t n = strlen(prefix);

    pthread_mutex_lock(&mu);
    for (;;) {
        while (cursor < nwrites && strncasecmp(writes[cursor], prefix, n))
            cursor++;
        if (stopping || cursor < nwrites)
            break;
        pthread_cond_wait(&cv, &mu);
    }
    if (cursor < nwrites)
        cursor++;
    pthread_mutex_unlock(&mu);
}

static void *run_script(void *arg)
{
    (void)arg;
    for (int i = 0; i < nlines && !is_stopping(); i++) {
        char cmd[16], *a = NULL, *b = NULL;
        int n = sscanf(lines[i], "%15s %ms %ms", cmd, &a, &b);

        if (n == 3 && !strcmp(cmd, "notify"))
            notify(a, b);
        else if (n >= 2 && !strcmp(cmd, "wait"))
            wait_write(a);
        else if (n >= 2 && !strcmp(cmd, "sleep"))
            sleep_ms(atol(a));
        else if (n >= 2 && !strcmp(cmd, "state"))
            report_state(atoi(a));
        free(a);
        free(b);
    }
    return NULL;
}

static void stop_script(void)
{
    pthread_mutex_lock(&mu);
    int was_running = running;
    running = 0;
    stopping = 1;
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
    if (!was_running)
        return;
    if (pthread_equal(script, pthread_self()))  /* called from a handler */
        pthread_detach(script);
    else
        pthread_join(script, NULL);
}

/* Is id the address or name of a scanned device? */
static int known(const char *id)
{
    char addr[64], name[128];

    for (int i = 0; i < nlines; i++)
        if (sscanf(lines[i], "scan %63s %127s", addr, name) == 2 &&
            (!strcasecmp(id, addr) || !strcasecmp(id, name)))
            return 1;
    return 0;
}

/* The value of a "read UUID VALUE" line, or NULL. */
static const char *read_value(const char *uuid)
{
    size_t n = strlen(uuid);

    for (int i = 0; i < nlines; i++)
        if (!strncmp(lines[i], "read ", 5) &&
            !strncasecmp(lines[i] + 5, uuid, n) && lines[i][5 + n] == ' ')
            return lines[i] + 6 + n;
    return NULL;
}

/* Handlers are kept; everything else is reset and the device file reread. */
int _open(void)
{
    const char *path = getenv("DORVORIX_DEVICE");
    FILE *f = path ? fopen(path, "r") : NULL;
    char *l = NULL;
    size_t size = 0;
    ssize_t n;

    stop_script();
    pthread_mutex_lock(&mu);
    clear_writes();
    pthread_mutex_unlock(&mu);
    for (int i = 0; i < nlines; i++)
        free(lines[i]);
    free(lines);
    lines = NULL;
    nlines = 0;
    if (!f)
        return 0;
    while ((n = getline(&l, &size, f)) >= 0) {
        while (n > 0 && (l[n - 1] == '\n' || l[n - 1] == '\r'))
            l[--n] = '\0';
        const char *p = l + strspn(l, " \t");
        if (!*p || *p == '#')
            continue;
        lines = realloc(lines, (nlines + 1) * sizeof *lines);
        lines[nlines++] = strdup(p);
    }
    free(l);
    fclose(f);
    return 0;
}

int _close(void)
{
    stop_script();
    return 0;
}

int _setScanResultHandler(scan_handler h) { on_scan = h; return 0; }
int _setConnectionStateChangedHandler(state_handler h) { on_state = h; return 0; }
int _setCharacteristicValueChangedHandler(value_handler h) { on_value = h; return 0; }

int _startScan(int enableFilter)
{
    char addr[64], name[128], data[256];
    int rssi;

    (void)enableFilter;
    for (int i = 0; i < nlines; i++) {
        scan_handler h = on_scan;
        int na, nn, nd;

        if (!h || sscanf(lines[i], "scan %63s %127s %255s %d",
                         addr, name, data, &rssi) != 4)
            continue;
        uint16_t *wa = widen(addr, &na), *wn = widen(name, &nn);
        uint16_t *wd = widen(data, &nd);
        h(wa, na, wn, nn, wd, nd, rssi);
        free(wa);
        free(wn);
        free(wd);
    }
    return 0;
}

int _stopScan(void) { return 0; }
int _discoverServices(void) { return 0; }

int _connect(const uint16_t *addr, int addrLength)
{
    char id[128];

    stop_script();
    if (!known(narrow(addr, addrLength, id, sizeof id))) {
        report_state(0);
        return 0;
    }
    pthread_mutex_lock(&mu);
    clear_writes();
    pthread_mutex_unlock(&mu);
    report_state(2);
    pthread_mutex_lock(&mu);
    stopping = 0;
    running = pthread_create(&script, NULL, run_script, NULL) == 0;
    pthread_mutex_unlock(&mu);
    return 0;
}

/* Like a real link, the disconnection takes a moment to complete. */
int _disconnect(void)
{
    stop_script();
    usleep(200 * 1000);
    report_state(0);
    return 0;
}

/* First call (*value == NULL) gives the length, the second copies the bytes
 * into the caller's buffer of at least that length. */
int _read(const uint16_t *uuid, int uuidLength, uint8_t **value, int *valueLength)
{
    char id[128];
    const char *v = read_value(narrow(uuid, uuidLength, id, sizeof id));
    int n = v ? (int)strlen(v) : 0;

    if (n && value && *value)
        memcpy(*value, v, n);
    if (valueLength)
        *valueLength = n;
    return n;
}

int _write(const uint16_t *uuid, int uuidLength, const uint8_t *value, int valueLength)
{
    char id[128];
    char *h = hex(value, value && valueLength > 0 ? valueLength : 0);

    printf("write %s %s\n", narrow(uuid, uuidLength, id, sizeof id), h);
    fflush(stdout);
    pthread_mutex_lock(&mu);
    writes = realloc(writes, (nwrites + 1) * sizeof *writes);
    writes[nwrites++] = h;
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
    return 0;
}
