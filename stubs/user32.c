/* Stand-in for Windows' user32.dll under Mono: a plain table of windows, each with its parent and whether it is
   disabled, and the foreground window. The package's P/Invokes read it; a host sets it up through the same calls. */
#include <stdint.h>

static struct window { intptr_t hwnd, parent; int disabled; } windows[256];
static int window_count;
static intptr_t foreground;

static struct window *find(intptr_t hwnd)
{
    for (int i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd)
            return &windows[i];
    if (window_count == sizeof windows / sizeof windows[0])
        return 0;
    windows[window_count].hwnd = hwnd;
    return &windows[window_count++];
}

intptr_t GetForegroundWindow(void) { return foreground; }
int SetForegroundWindow(intptr_t hwnd) { foreground = hwnd; return 1; }
intptr_t GetParent(intptr_t hwnd) { struct window *w = find(hwnd); return w ? w->parent : 0; }

intptr_t SetParent(intptr_t hwnd, intptr_t parent)
{
    struct window *w = find(hwnd);
    intptr_t previous = w ? w->parent : 0;
    if (w)
        w->parent = parent;
    return previous;
}

/* Returns nonzero when the window was disabled before. */
int EnableWindow(int hwnd, int enable)
{
    struct window *w = find(hwnd);
    int was_disabled = w ? w->disabled : 0;
    if (w)
        w->disabled = !enable;
    return was_disabled;
}

int IsWindowEnabled(intptr_t hwnd) { struct window *w = find(hwnd); return !(w && w->disabled); }
