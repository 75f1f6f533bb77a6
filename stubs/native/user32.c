/* Stand-in for user32 GetWindowLong/SetWindowLong: keeps the value per window handle and index. */
#include <pthread.h>
#include <stdint.h>

static struct { void *hwnd; int index, value; } slots[256];
static int used;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int find(void *hwnd, int index, int add)
{
    for (int i = 0; i < used; i++)
        if (slots[i].hwnd == hwnd && slots[i].index == index) return i;
    if (!add || used == 256) return -1;
    slots[used].hwnd = hwnd; slots[used].index = index; slots[used].value = 0;
    return used++;
}

int GetWindowLong(void *hwnd, int index)
{
    pthread_mutex_lock(&lock);
    int i = find(hwnd, index, 0), v = i < 0 ? 0 : slots[i].value;
    pthread_mutex_unlock(&lock);
    return v;
}

int SetWindowLong(void *hwnd, int index, int value)
{
    pthread_mutex_lock(&lock);
    int i = find(hwnd, index, 1), old = 0;
    if (i >= 0) { old = slots[i].value; slots[i].value = value; }
    pthread_mutex_unlock(&lock);
    return old;
}
