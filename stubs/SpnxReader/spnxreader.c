/* Stand-in for spnxreader.dll, the Sphinx Wiegand-26 card reader library (SphinxReaderManager).
 * Not the vendor's library: only SpnxReaderOpen/Close/ReceiveW26/ReceiveW26T. The reader's wire is
 * a file or FIFO named by $SPNXREADER_INPUT; a run writes one frame per line there, the 26 bits as
 * the reader sends them ('0'/'1': even parity, facility byte, 16-bit card number, odd parity).
 * A frame whose parity is wrong is dropped, as the reader does. A receive hands back the three
 * data bytes: facility, number high, number low. */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdbool.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef struct {
    int fd;
    int fifo;
    char buf[512];
    int len;
} SPNXREADER_HANDLE;

bool SpnxReaderOpen(SPNXREADER_HANDLE **h)
{
    const char *path = getenv("SPNXREADER_INPUT");
    struct stat st;
    if (!h || !path || stat(path, &st) != 0) return 0;
    /* A FIFO is held open for writing too, so it never reads as ended between writers. */
    int fifo = S_ISFIFO(st.st_mode);
    int fd = open(path, fifo ? O_RDWR : O_RDONLY);
    if (fd < 0) return 0;
    *h = calloc(1, sizeof **h);
    (*h)->fd = fd;
    (*h)->fifo = fifo;
    return 1;
}

void SpnxReaderClose(SPNXREADER_HANDLE **h)
{
    if (!h || !*h) return;
    close((*h)->fd);
    free(*h);
    *h = NULL;
}

/* Decodes one line; returns 1 and the data bytes for a good frame, 0 otherwise. */
static int decode(const char *line, unsigned char *out)
{
    unsigned long bits = 0;
    int n = 0;
    for (; *line && *line != '\n'; line++) {
        if (*line == '0' || *line == '1') bits = bits << 1 | (unsigned long)(*line - '0'), n++;
        else if (*line != '\r' && *line != ' ') return 0;
    }
    if (n != 26) return 0;
    int even = 0, odd = 0;
    for (int i = 13; i < 26; i++) even += bits >> i & 1;
    for (int i = 0; i < 13; i++) odd += bits >> i & 1;
    if (even % 2 != 0 || odd % 2 != 1) return 0;
    unsigned long data = bits >> 1 & 0xFFFFFF;
    out[0] = data >> 16;
    out[1] = data >> 8;
    out[2] = data;
    return 1;
}

static long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000;
}

/* Waits up to timeout ms (-1: no limit) for a good frame: 1 when one came, 0 when none, -1 on a
 * wire or buffer error. */
int SpnxReaderReceiveW26T(SPNXREADER_HANDLE *h, unsigned char *sbuf, int size, int timeout)
{
    if (!h || !sbuf || size < 3) return -1;
    long end = now_ms() + timeout;
    for (;;) {
        char *nl = memchr(h->buf, '\n', h->len);
        if (nl) {
            *nl = 0;
            int good = decode(h->buf, sbuf);
            h->len -= (int)(nl + 1 - h->buf);
            memmove(h->buf, nl + 1, h->len);
            if (good) return 1;
            continue;
        }
        if (h->len == sizeof h->buf) h->len = 0;
        long left = timeout < 0 ? -1 : end - now_ms();
        if (timeout >= 0 && left <= 0) return 0;
        struct pollfd p = { h->fd, POLLIN, 0 };
        int r = poll(&p, 1, (int)left);
        /* A signal (Mono's garbage collector sends them) breaks the wait; it is no wire error. */
        if (r < 0 && errno == EINTR) continue;
        if (r < 0) return -1;
        if (r == 0) return 0;
        ssize_t got = read(h->fd, h->buf + h->len, sizeof h->buf - h->len);
        if (got < 0 && errno == EINTR) continue;
        if (got < 0) return -1;
        if (got == 0) {
            /* The end of a plain file: wait for more lines to be appended. */
            usleep(timeout < 0 || left > 50 ? 50000 : (useconds_t)left * 1000);
            continue;
        }
        h->len += (int)got;
    }
}

bool SpnxReaderReceiveW26(SPNXREADER_HANDLE *h, unsigned char *sbuf, int size)
{
    return SpnxReaderReceiveW26T(h, sbuf, size, -1) == 1;
}
