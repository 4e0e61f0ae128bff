/* Stand-in for the modem lines of a serial port, for a pseudo-terminal (e.g. one end of a socat pty
 * pair) opened by Mono's SerialPort. Mono opens a port only when its modem-line ioctls succeed,
 * and a pty has no modem lines. Loaded with LD_PRELOAD, this library answers TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC on a pty the way a port with nothing on its input lines would: DTR and RTS
 * keep what was set, CTS, DSR, CD and RI read as off. Every other call goes to the C library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

enum { MAX_FD = 4096 };
static int lines[MAX_FD];

/* Unix98 pty slaves (/dev/pts/N) have the majors 136..143. */
static int is_pty(int fd)
{
    struct stat st;
    if (fd < 0 || fd >= MAX_FD || fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode)) return 0;
    return major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) && is_pty(fd)) {
        int *v = arg, out = TIOCM_DTR | TIOCM_RTS;
        if (request == TIOCMGET) *v = lines[fd];
        else if (request == TIOCMSET) lines[fd] = *v & out;
        else if (request == TIOCMBIS) lines[fd] |= *v & out;
        else lines[fd] &= ~*v;
        return 0;
    }
    return real(fd, request, arg);
}
