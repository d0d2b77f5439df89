/* Stand-in for Windows' user32.dll: GetLastInputInfo from the X display's idle time (XScreenSaver
   extension), on the clock of Mono's Environment.TickCount (CLOCK_MONOTONIC, milliseconds). */
#include <stdint.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct {
    uint32_t cbSize;
    uint32_t dwTime;
} LASTINPUTINFO;

int GetLastInputInfo(LASTINPUTINFO *info)
{
    struct timespec now;
    XScreenSaverInfo *saver;
    Display *display;
    clock_gettime(CLOCK_MONOTONIC, &now);
    display = XOpenDisplay(NULL);
    if (display == NULL)
        return 0;
    saver = XScreenSaverAllocInfo();
    XScreenSaverQueryInfo(display, DefaultRootWindow(display), saver);
    info->dwTime = (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000 - saver->idle);
    XFree(saver);
    XCloseDisplay(display);
    return 1;
}
