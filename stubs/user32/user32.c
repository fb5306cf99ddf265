/*
 * Stand-in for the Windows desktop (user32.dll), for running PushAndPullSwitching where there is
 * no Windows. It is not Windows: it keeps a small desktop in memory, a list of top-level windows
 * in z-order and a foreground window, answers the calls that Common.User32 declares from it, and
 * is driven by commands, one a line, from standard input or StubCommand:
 *   window HANDLE LEFT TOP WIDTH HEIGHT TITLE   adds a window below all others
 *   activate HANDLE                             makes it foreground and on top, tells the shell hook;
 *                                               0 leaves no foreground window
 *   keydown VK / keyup VK                       calls the low-level keyboard hook
 *   wheel DELTA                                 calls the low-level mouse hook
 *   reset                                       forgets all windows
 * After each command it prints the titles in z-order, top first, and the foreground window's.
 * Build: gcc -shared -fPIC -o stubs/user32/libuser32.so stubs/user32/user32.c -lX11 -lpthread
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <X11/Xlib.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef struct { int32_t x, y; uint32_t mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;
typedef int (*WNDENUMPROC)(intptr_t hwnd, intptr_t lParam);
typedef intptr_t (*HOOKPROC)(int nCode, uintptr_t wParam, intptr_t lParam);

enum { WH_KEYBOARD_LL = 13, WH_MOUSE_LL = 14, HSHELL_WINDOWACTIVATED = 4, MAX_WINDOWS = 64 };
enum { WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105, WM_MOUSEWHEEL = 0x20A };

struct window { intptr_t handle; RECT rect; char title[128]; };

static struct window windows[MAX_WINDOWS]; /* z-order, top first */
static int count;
static intptr_t foreground;
static HOOKPROC keyboard_hook, mouse_hook;
static intptr_t shell_window;
static char messages[16][64]; /* registered message names; id 0xC000 + index */
static int message_count;
static int alt_down;

static int find(intptr_t hwnd)
{
    for (int i = 0; i < count; i++)
        if (windows[i].handle == hwnd)
            return i;
    return -1;
}

/* Takes window i out of the list and puts it at place to (counted after the removal). */
static void move_to(int i, int to)
{
    struct window w = windows[i];
    memmove(&windows[i], &windows[i + 1], (count - i - 1) * sizeof w);
    memmove(&windows[to + 1], &windows[to], (count - 1 - to) * sizeof w);
    windows[to] = w;
}

int EnumWindows(WNDENUMPROC proc, intptr_t lParam)
{
    for (int i = 0; i < count && proc(windows[i].handle, lParam); i++)
        ;
    return 1;
}

int IsWindowVisible(intptr_t hwnd) { return find(hwnd) >= 0; }
int IsIconic(intptr_t hwnd) { (void)hwnd; return 0; }
intptr_t GetForegroundWindow(void) { return foreground; }

int GetWindowTextLength(intptr_t hwnd)
{
    int i = find(hwnd);
    return i < 0 ? 0 : (int)strlen(windows[i].title);
}

int GetWindowRect(intptr_t hwnd, RECT *rect)
{
    int i = find(hwnd);
    if (i < 0)
        return 0;
    *rect = windows[i].rect;
    return 1;
}

int SetWindowPos(intptr_t hwnd, intptr_t after, int x, int y, int cx, int cy, unsigned flags)
{
    (void)flags;
    int i = find(hwnd);
    if (i < 0)
        return 0;
    windows[i].rect = (RECT){ x, y, x + cx, y + cy };
    if (after == 0) {
        move_to(i, 0);
    } else if (after != hwnd) {
        int a = find(after);
        if (a < 0)
            return 0;
        move_to(i, a < i ? a + 1 : a);
    }
    return 1;
}

int SetForegroundWindow(intptr_t hwnd)
{
    int i = find(hwnd);
    if (i < 0)
        return 0;
    foreground = hwnd;
    move_to(i, 0);
    return 1;
}

void SwitchToThisWindow(intptr_t hwnd, int altTab) { (void)altTab; SetForegroundWindow(hwnd); }
int AllowSetForegroundWindow(int processId) { (void)processId; return 1; }
int RegisterShellHookWindow(intptr_t hwnd) { shell_window = hwnd; return 1; }
int DeregisterShellHookWindow(intptr_t hwnd) { if (shell_window == hwnd) shell_window = 0; return 1; }

int RegisterWindowMessage(const char *name)
{
    int i = 0;
    while (i < message_count && strcmp(messages[i], name) != 0)
        i++;
    if (i == message_count)
        snprintf(messages[message_count++], sizeof messages[0], "%s", name);
    return 0xC000 + i;
}

/* Mono's WinForms on X11 turns this ClientMessage, sent to a window, into a message to its WndProc. */
static void post_message(intptr_t hwnd, int message, intptr_t wParam, intptr_t lParam)
{
    static Display *display;
    if (!display && !(display = XOpenDisplay(NULL)))
        return;
    XEvent event = { 0 };
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)hwnd;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = hwnd;
    event.xclient.data.l[1] = message;
    event.xclient.data.l[2] = wParam;
    event.xclient.data.l[3] = lParam;
    XSendEvent(display, (Window)hwnd, False, NoEventMask, &event);
    XFlush(display);
}

static void *read_commands(void *unused);

intptr_t SetWindowsHookEx(int type, HOOKPROC proc, intptr_t module, unsigned thread)
{
    (void)module; (void)thread;
    static int reading;
    if (type == WH_KEYBOARD_LL)
        keyboard_hook = proc;
    else if (type == WH_MOUSE_LL)
        mouse_hook = proc;
    else
        return 0;
    if (keyboard_hook && mouse_hook && !reading) {
        pthread_t reader;
        reading = pthread_create(&reader, NULL, read_commands, NULL) == 0;
    }
    return type;
}

int UnhookWindowsHookEx(intptr_t hook)
{
    if (hook == WH_KEYBOARD_LL)
        keyboard_hook = NULL;
    else if (hook == WH_MOUSE_LL)
        mouse_hook = NULL;
    return 1;
}

intptr_t CallNextHookEx(intptr_t hook, int nCode, uintptr_t wParam, intptr_t lParam)
{
    (void)hook; (void)nCode; (void)wParam; (void)lParam;
    return 0;
}

static void key(unsigned vk, int down)
{
    int alt = vk == 0x12 || vk == 0xA4 || vk == 0xA5;
    int sys = alt || alt_down;
    if (alt)
        alt_down = down;
    KBDLLHOOKSTRUCT data = { vk, 0, 0, 0, 0 };
    if (keyboard_hook)
        keyboard_hook(0, down ? (sys ? WM_SYSKEYDOWN : WM_KEYDOWN) : (sys ? WM_SYSKEYUP : WM_KEYUP), (intptr_t)&data);
}

void StubCommand(const char *line)
{
    char title[128] = "";
    long a, b, c, d, e;
    if (sscanf(line, "window %li %li %li %li %li %127[^\n]", &a, &b, &c, &d, &e, title) == 6 && count < MAX_WINDOWS) {
        windows[count] = (struct window){ a, { b, c, b + d, c + e } };
        strcpy(windows[count].title, title);
        if (count++ == 0)
            foreground = a;
    } else if (sscanf(line, "activate %li", &a) == 1) {
        if (a == 0)
            foreground = 0;
        SetForegroundWindow(a);
        if (shell_window)
            post_message(shell_window, RegisterWindowMessage("SHELLHOOK"), HSHELL_WINDOWACTIVATED, a);
    } else if (sscanf(line, "keydown %li", &a) == 1) {
        key(a, 1);
    } else if (sscanf(line, "keyup %li", &a) == 1) {
        key(a, 0);
    } else if (sscanf(line, "wheel %li", &a) == 1) {
        MSLLHOOKSTRUCT data = { 0, 0, (uint32_t)a << 16, 0, 0, 0 };
        if (mouse_hook)
            mouse_hook(0, WM_MOUSEWHEEL, (intptr_t)&data);
    } else if (strncmp(line, "reset", 5) == 0) {
        count = 0;
        foreground = 0;
    }
    printf("z-order:");
    for (int i = 0; i < count; i++)
        printf(" %s%s", windows[i].title, i + 1 < count ? "," : "");
    int f = find(foreground);
    printf(" | foreground: %s\n", f < 0 ? "" : windows[f].title);
    fflush(stdout);
}

static void *read_commands(void *unused)
{
    (void)unused;
    char line[256];
    while (fgets(line, sizeof line, stdin)) {
        StubCommand(line);
        usleep(100 * 1000);
    }
    return NULL;
}
