/*
 * Stand-in for user32.dll on this machine (built as libuser32.so): a table of the windows that
 * the player stand-ins open. FindWindow searches it, PostMessage with WM_CLOSE closes a window in
 * it, ShowWindowAsync records the show state, keybd_event prints the key and keeps it.
 */
#include <stdio.h>
#include <stdint.h>
#include <string.h>

#define MAX_WINDOWS 256
#define MAX_KEYS 256

static struct { char cls[64]; char title[64]; int open; int show; } windows[MAX_WINDOWS];
static int window_count;
static int keys[MAX_KEYS];
static int key_count;

intptr_t OpenWindow(const char *cls, const char *title)
{
	if (window_count == MAX_WINDOWS)
		return 0;
	snprintf(windows[window_count].cls, 64, "%s", cls ? cls : "");
	snprintf(windows[window_count].title, 64, "%s", title ? title : "");
	windows[window_count].open = 1;
	return ++window_count;
}

static int held(intptr_t hwnd)
{
	return hwnd > 0 && hwnd <= window_count && windows[hwnd - 1].open;
}

intptr_t FindWindow(const char *cls, const char *title)
{
	for (int i = 0; i < window_count; i++)
		if (windows[i].open && (!cls || !strcmp(cls, windows[i].cls)) && (!title || !strcmp(title, windows[i].title)))
			return i + 1;
	return 0;
}

int PostMessage(intptr_t hwnd, unsigned msg, uintptr_t wparam, intptr_t lparam)
{
	if (!held(hwnd))
		return 0;
	if (msg == 16)
		windows[hwnd - 1].open = 0;
	return 1;
}

int ShowWindowAsync(intptr_t hwnd, int cmd)
{
	if (!held(hwnd))
		return 0;
	windows[hwnd - 1].show = cmd;
	return 1;
}

int GetShowState(intptr_t hwnd)
{
	return held(hwnd) ? windows[hwnd - 1].show : -1;
}

void keybd_event(unsigned char vk, unsigned char scan, unsigned flags, uintptr_t extra)
{
	printf("keybd_event %u%s\n", vk, (flags & 2) ? " up" : "");
	fflush(stdout);
	if (!(flags & 2) && key_count < MAX_KEYS)
		keys[key_count++] = vk;
}

/* The keys pressed so far, in order; returns how many. */
int GetKeys(int *out, int max)
{
	int n = key_count < max ? key_count : max;
	memcpy(out, keys, n * sizeof(int));
	return n;
}
