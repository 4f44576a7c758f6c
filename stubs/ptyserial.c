/* Stand-in for the modem lines of the hub's serial port, loaded into mono with LD_PRELOAD.
 * Mono's SerialPort.Open() asks the port for its modem lines, which a pseudo-terminal
 * (stubs/hub_device.py) refuses with ENOTTY. Where the real ioctl fails so for TIOCMGET,
 * TIOCMSET, TIOCMBIS or TIOCMBIC, this answers from one int of lines that it keeps.
 * Build: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == 0 || errno != ENOTTY)
        return result;

    int *lines = arg;
    switch (request) {
    case TIOCMGET: *lines = modem_lines; break;
    case TIOCMSET: modem_lines = *lines; break;
    case TIOCMBIS: modem_lines |= *lines; break;
    case TIOCMBIC: modem_lines &= ~*lines; break;
    default: return result;
    }
    return 0;
}
