/* Test shim (LD_PRELOAD) standing in for the modem lines of a real serial port on a pseudo-terminal.
 * System.IO.Ports' SerialPort with DtrEnable/RtsEnable calls TIOCMGET and TIOCMSET (strace; also
 * TIOCMBIS/TIOCMBIC here), which a pty rejects with ENOTTY. When that happens, the line bits are
 * kept here and the call succeeds; every other ioctl, and these on a real tty, pass through.
 * Build: gcc -shared -fPIC -O2 -o libptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r < 0 && errno == ENOTTY &&
        (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC)) {
        if (req == TIOCMGET) *(int *)arg = lines;
        else if (req == TIOCMSET) lines = *(int *)arg;
        else if (req == TIOCMBIS) lines |= *(int *)arg;
        else lines &= ~*(int *)arg;
        errno = 0;
        return 0;
    }
    return r;
}
