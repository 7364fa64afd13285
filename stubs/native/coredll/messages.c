/* Stand-in for the Windows CE kernel (coredll.dll): thread message queues. PostThreadMessage
 * queues a message for a thread (by the id the stand-ins hand out: the Linux thread id);
 * GetMessage takes the calling thread's next message, waiting for one, and returns 0 for the
 * quit message (WM_QUIT), as a message loop expects. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/syscall.h>
#include <unistd.h>

#define WM_QUIT 0x0012u

typedef struct cdf_msg {
    void *hwnd;
    uint32_t message;
    uintptr_t wParam;
    intptr_t lParam;
    uint32_t time;
    int32_t x, y;
} cdf_msg;

typedef struct queued_msg {
    int32_t thread;
    cdf_msg msg;
    struct queued_msg *next;
} queued_msg;

static pthread_mutex_t s_queue_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t s_queue_changed = PTHREAD_COND_INITIALIZER;
static queued_msg *s_first, *s_last;

int32_t PostThreadMessage(int32_t thread, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
    queued_msg *q;
    if (thread == 0 || (q = calloc(1, sizeof *q)) == NULL)
        return 0;
    q->thread = thread;
    q->msg.message = message;
    q->msg.wParam = wParam;
    q->msg.lParam = lParam;
    pthread_mutex_lock(&s_queue_lock);
    if (s_last != NULL)
        s_last->next = q;
    else
        s_first = q;
    s_last = q;
    pthread_cond_broadcast(&s_queue_changed);
    pthread_mutex_unlock(&s_queue_lock);
    return 1;
}

int32_t GetMessage(cdf_msg *msg, void *hwnd, uint32_t first, uint32_t last)
{
    int32_t self = (int32_t)syscall(SYS_gettid);
    queued_msg *q, *previous;
    (void)hwnd;
    (void)first;
    (void)last;
    if (msg == NULL)
        return -1;
    pthread_mutex_lock(&s_queue_lock);
    for (;;) {
        for (previous = NULL, q = s_first; q != NULL && q->thread != self; previous = q, q = q->next)
            ;
        if (q != NULL)
            break;
        pthread_cond_wait(&s_queue_changed, &s_queue_lock);
    }
    if (previous != NULL)
        previous->next = q->next;
    else
        s_first = q->next;
    if (s_last == q)
        s_last = previous;
    pthread_mutex_unlock(&s_queue_lock);
    *msg = q->msg;
    free(q);
    return msg->message != WM_QUIT;
}
