/*
 * Stand-in for the modem lines of a serial port, for the fake board of stubs/fake_board.py.
 * Mono's SerialPort.Open asks a port for its modem lines (TIOCMGET, TIOCMSET, TIOCMBIS,
 * TIOCMBIC); a pseudo-terminal has none and answers ENOTTY, so the open fails. Loaded with
 * LD_PRELOAD, this answers those requests on a terminal as a line with no modem signals and
 * passes every other ioctl on unchanged.
 * Build: gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY && isatty(fd)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg) *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return r;
}
