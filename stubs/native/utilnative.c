/*
 * Stand-in for the Windows APIs that Util.Common calls through P/Invoke, for Linux under Mono.
 * Mapped in by Util.Common.dll.config (dllmap) for kernel32, user32 and wininet.dll.
 *  - SetConsoleCtrlHandler: a SIGINT calls the registered handlers with CTRL_C_EVENT (0), last
 *    registered first, on a thread of its own; when none returns true the process exits.
 *  - FindWindow / ShowWindow: X11 top-level windows found by title; shown by mapping, hidden by
 *    unmapping (DISPLAY names the server, such as Xvfb).
 *  - InternetSetOption: records the proxy setting it is given in the environment variables
 *    WININET_PROXY ("direct" or the proxy server) and WININET_PROXY_BYPASS, where a caller can
 *    read it back.
 * Build: gcc -shared -fPIC -o libutilnative.so utilnative.c -lX11
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int (*ctrl_handler)(int ctrl_type);

static ctrl_handler handlers[32];
static int handler_count;
static int signal_pipe[2] = { -1, -1 };
static pthread_mutex_t handler_lock = PTHREAD_MUTEX_INITIALIZER;

static void on_sigint(int sig)
{
    char c = (char)sig;
    (void)!write(signal_pipe[1], &c, 1);
}

/* Managed handlers are not safe to call inside a signal handler, so a thread calls them. */
static void *dispatch_signals(void *unused)
{
    char c;
    (void)unused;
    while (read(signal_pipe[0], &c, 1) == 1) {
        int handled = 0;
        pthread_mutex_lock(&handler_lock);
        for (int i = handler_count - 1; i >= 0 && !handled; i--)
            handled = handlers[i](0);
        pthread_mutex_unlock(&handler_lock);
        if (!handled)
            _exit(128 + SIGINT);
    }
    return NULL;
}

int SetConsoleCtrlHandler(ctrl_handler handler, int add)
{
    int ok = 0;
    pthread_mutex_lock(&handler_lock);
    if (signal_pipe[0] < 0) {
        pthread_t thread;
        struct sigaction action;
        if (pipe(signal_pipe) != 0 || pthread_create(&thread, NULL, dispatch_signals, NULL) != 0) {
            pthread_mutex_unlock(&handler_lock);
            return 0;
        }
        memset(&action, 0, sizeof action);
        action.sa_handler = on_sigint;
        sigaction(SIGINT, &action, NULL);
    }
    if (add && handler && handler_count < 32) {
        handlers[handler_count++] = handler;
        ok = 1;
    } else if (!add) {
        for (int i = 0; i < handler_count; i++)
            if (handlers[i] == handler) {
                memmove(&handlers[i], &handlers[i + 1], (size_t)(handler_count - i - 1) * sizeof handlers[0]);
                handler_count--;
                ok = 1;
                break;
            }
    }
    pthread_mutex_unlock(&handler_lock);
    return ok;
}

static Display *display(void)
{
    static Display *shared;
    if (!shared)
        shared = XOpenDisplay(NULL);
    return shared;
}

void *FindWindow(const char *class_name, const char *window_name)
{
    Display *dpy = display();
    Window root, parent, *children = NULL, found = 0;
    unsigned int count = 0;
    if (!dpy || !XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent, &children, &count))
        return NULL;
    for (unsigned int i = 0; i < count && !found; i++) {
        char *name = NULL;
        XClassHint hint = { NULL, NULL };
        int name_ok = !window_name || (XFetchName(dpy, children[i], &name) && name && strcmp(name, window_name) == 0);
        int class_ok = !class_name || (XGetClassHint(dpy, children[i], &hint) && hint.res_class && strcmp(hint.res_class, class_name) == 0);
        if (name_ok && class_ok)
            found = children[i];
        if (name) XFree(name);
        if (hint.res_name) XFree(hint.res_name);
        if (hint.res_class) XFree(hint.res_class);
    }
    if (children)
        XFree(children);
    return (void *)(uintptr_t)found;
}

/* Returns whether the window was visible before, as Windows does. */
int ShowWindow(void *hwnd, int cmd_show)
{
    Display *dpy = display();
    XWindowAttributes attributes;
    Window window = (Window)(uintptr_t)hwnd;
    if (!dpy || !XGetWindowAttributes(dpy, window, &attributes))
        return 0;
    if (cmd_show == 0)
        XUnmapWindow(dpy, window);
    else
        XMapWindow(dpy, window);
    XSync(dpy, False);
    return attributes.map_state == IsViewable;
}

#define INTERNET_OPTION_REFRESH 37
#define INTERNET_OPTION_PROXY 38
#define INTERNET_OPTION_SETTINGS_CHANGED 39
#define INTERNET_OPEN_TYPE_DIRECT 1

struct proxy_info {
    int access_type;
    const char *proxy;
    const char *proxy_bypass;
};

int InternetSetOption(void *internet, int option, void *buffer, int length)
{
    (void)internet;
    switch (option) {
    case INTERNET_OPTION_PROXY: {
        const struct proxy_info *info = buffer;
        if (!info || length < (int)sizeof *info)
            return 0;
        if (setenv("WININET_PROXY_BYPASS", info->proxy_bypass ? info->proxy_bypass : "", 1) != 0)
            return 0;
        return setenv("WININET_PROXY", info->access_type == INTERNET_OPEN_TYPE_DIRECT ? "direct" : (info->proxy ? info->proxy : ""), 1) == 0;
    }
    case INTERNET_OPTION_SETTINGS_CHANGED:
    case INTERNET_OPTION_REFRESH:
        return 1;
    default:
        return 0;
    }
}
