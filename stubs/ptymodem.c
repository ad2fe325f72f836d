/*
 * Stand-in for the modem lines of a serial port, which a pseudo-terminal does not have. With
 * DtrEnable and RtsEnable, Mono's SerialPort.Open reads and sets them (TIOCMGET, TIOCMSET) and fails
 * on a pty with "Inappropriate ioctl for device". Preloaded into mono (LD_PRELOAD), this answers
 * those two on such a device as a line with no signals raised, and passes every other ioctl through.
 * Build: gcc -shared -fPIC -o ptymodem.so ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result < 0 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
