/*
 * Stand-in for the modem lines of a serial port: an LD_PRELOAD library for running DeviceManager
 * under Mono against a pseudo-terminal (stubs/devsim.py links one as /dev/ttyUSB0). A pty has no
 * RTS/DTR lines, so the four modem-line ioctls fail there with ENOTTY and Mono's SerialPort.Open
 * throws; here they succeed instead (TIOCMGET reports no lines set). Every other call, and every
 * call on a real serial port, goes to the real ioctl unchanged.
 *
 *     gcc -shared -fPIC -o modemshim.so modemshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result < 0 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg != NULL)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
