/*
 * Stand-in for the window-menu calls of user32 (Windows' window manager), which this machine lacks.
 * Mono finds it as libuser32.so / libUser32.so on LD_LIBRARY_PATH (stubs/bin). It keeps each
 * window's system menu as a list of items in memory; nothing is drawn, as Mono's windows have no
 * system menu. Calls: GetSystemMenu, AppendMenuW, RemoveMenu, GetMenuItemCount.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MF_BYPOSITION 0x400
#define DEFAULT_ITEMS 7   /* Restore, Move, Size, Minimize, Maximize, separator, Close */

typedef struct menu {
    void *window;
    int count;
    int ids[64];
    struct menu *next;
} menu;

static menu *menus;

static menu *window_menu(void *window, int create)
{
    for (menu *m = menus; m; m = m->next)
        if (m->window == window) return m;
    if (!create) return NULL;
    menu *m = calloc(1, sizeof *m);
    m->window = window;
    m->count = DEFAULT_ITEMS;
    for (int i = 0; i < DEFAULT_ITEMS; i++) m->ids[i] = 0xF000 + 0x10 * i;
    m->next = menus;
    menus = m;
    return m;
}

/* bRevert resets the menu to the default items and returns no handle, as Windows does. */
void *GetSystemMenu(void *window, int revert)
{
    menu *m = window_menu(window, 1);
    if (revert) {
        m->count = DEFAULT_ITEMS;
        return NULL;
    }
    return m;
}

int AppendMenuW(menu *m, int flags, uintptr_t id, const uint16_t *text)
{
    if (!m || m->count >= 64) return 0;
    m->ids[m->count++] = (int)id;
    return 1;
}

int AppendMenu(menu *m, int flags, uintptr_t id, const uint16_t *text)
{
    return AppendMenuW(m, flags, id, text);
}

int GetMenuItemCount(menu *m)
{
    return m ? m->count : -1;
}

/* Removes an item by position (MF_BYPOSITION) or by command id. */
int RemoveMenu(menu *m, int item, int flags)
{
    if (!m) return 0;
    int at = -1;
    if (flags & MF_BYPOSITION) at = item;
    else for (int i = 0; i < m->count; i++) if (m->ids[i] == item) { at = i; break; }
    if (at < 0 || at >= m->count) return 0;
    memmove(&m->ids[at], &m->ids[at + 1], (m->count - at - 1) * sizeof m->ids[0]);
    m->count--;
    return 1;
}
