/* Stand-in for the Windows CE kernel (coredll.dll): event objects and the waits on them,
 * as src/Portability/UIUtility.cs calls them, over pthreads. */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

#define WAIT_OBJECT_0 0x00000000u
#define WAIT_TIMEOUT 0x00000102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu

enum { EVENT_PULSE = 1, EVENT_RESET = 2, EVENT_SET = 3 };

typedef struct cdf_event {
    int manual_reset;
    int signaled;
    unsigned pulses;   /* a pulse releases the waiters present when it happens */
} cdf_event;

/* One lock and condition for all events, so a wait on several events is a plain loop. */
static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t s_changed = PTHREAD_COND_INITIALIZER;

void *CreateEvent(void *attributes, int32_t manual_reset, int32_t initial_state, const char *name)
{
    cdf_event *e = calloc(1, sizeof *e);
    (void)attributes;
    (void)name;
    if (e == NULL)
        return NULL;
    e->manual_reset = manual_reset != 0;
    e->signaled = initial_state != 0;
    return e;
}

int32_t EventModify(void *handle, uint32_t function)
{
    cdf_event *e = handle;
    if (e == NULL)
        return 0;
    pthread_mutex_lock(&s_lock);
    switch (function) {
    case EVENT_SET:
        e->signaled = 1;
        break;
    case EVENT_RESET:
        e->signaled = 0;
        break;
    case EVENT_PULSE:
        e->pulses++;
        e->signaled = 0;
        break;
    default:
        pthread_mutex_unlock(&s_lock);
        return 0;
    }
    pthread_cond_broadcast(&s_changed);
    pthread_mutex_unlock(&s_lock);
    return 1;
}

int32_t CloseHandle(void *handle)
{
    if (handle == NULL)
        return 0;
    free(handle);
    return 1;
}

static void deadline_after(uint32_t milliseconds, struct timespec *deadline)
{
    clock_gettime(CLOCK_REALTIME, deadline);
    deadline->tv_sec += milliseconds / 1000;
    deadline->tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (deadline->tv_nsec >= 1000000000L) {
        deadline->tv_sec++;
        deadline->tv_nsec -= 1000000000L;
    }
}

/* Waits until one (or, with wait_all, every) event is signaled; an auto-reset event that
 * satisfies the wait is reset by it. */
static uint32_t wait_events(uint32_t count, cdf_event **events, int wait_all, uint32_t milliseconds)
{
    struct timespec deadline;
    unsigned pulses[64];
    uint32_t i, result = WAIT_TIMEOUT;

    if (count == 0 || count > 64)
        return WAIT_FAILED;
    for (i = 0; i < count; i++)
        if (events[i] == NULL)
            return WAIT_FAILED;
    if (milliseconds != INFINITE)
        deadline_after(milliseconds, &deadline);

    pthread_mutex_lock(&s_lock);
    for (i = 0; i < count; i++)
        pulses[i] = events[i]->pulses;
    for (;;) {
        uint32_t ready = 0, first = count;
        for (i = 0; i < count; i++) {
            if (events[i]->signaled || events[i]->pulses != pulses[i]) {
                ready++;
                if (first == count)
                    first = i;
            }
        }
        if ((wait_all && ready == count) || (!wait_all && ready > 0)) {
            for (i = 0; i < count; i++)
                if ((wait_all || i == first) && !events[i]->manual_reset)
                    events[i]->signaled = 0;
            result = WAIT_OBJECT_0 + (wait_all ? 0 : first);
            break;
        }
        if (milliseconds == 0)
            break;
        if (milliseconds == INFINITE)
            pthread_cond_wait(&s_changed, &s_lock);
        else if (pthread_cond_timedwait(&s_changed, &s_lock, &deadline) == ETIMEDOUT)
            milliseconds = 0; /* look once more, then time out */
    }
    pthread_mutex_unlock(&s_lock);
    return result;
}

uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
    cdf_event *e = handle;
    return wait_events(1, &e, 0, milliseconds);
}

int32_t WaitForMultipleObjects(uint32_t count, void **handles, int32_t wait_all, uint32_t milliseconds)
{
    return (int32_t)wait_events(count, (cdf_event **)handles, wait_all != 0, milliseconds);
}
