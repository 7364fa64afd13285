/* Stand-in for the LXI web COM server (Agilent.Cdf.Core.Lxi.Web.ComServer.dll), a host program that
 * is not rebuilt: RegisterCOMObjects holds the page-data objects handed to it and runs the calling
 * thread's message loop (coredll's GetMessage, from the coredll stand-in beside this library) until
 * PostThreadMessage posts the quit message to that thread. It serves no web pages.
 * CurrentThreadId gives the id PostThreadMessage addresses: the Linux thread id. */
#include <stdint.h>
#include <sys/syscall.h>
#include <unistd.h>
#include "cdf_stub.h"

typedef struct cdf_msg {
    void *hwnd;
    uint32_t message;
    uintptr_t wParam;
    intptr_t lParam;
    uint32_t time;
    int32_t x, y;
} cdf_msg;

typedef int32_t (*get_message_fn)(cdf_msg *, void *, uint32_t, uint32_t);

/* The objects of the registered server: ILxiRequired, ILxiPrecisionTime, ILxiEventLog, ILxiOffsetLog. */
static void *s_objects[4];

int32_t CurrentThreadId(void)
{
    return (int32_t)syscall(SYS_gettid);
}

int32_t RegisterCOMObjects(void *lxi_required, void *lxi_precision_time, void *lxi_event_log, void *lxi_offset_log)
{
    char dir[PATH_MAX / 2], path[PATH_MAX];
    get_message_fn get_message;
    void *coredll;
    cdf_msg msg;

    cdf_library_dir(dir, sizeof dir);
    snprintf(path, sizeof path, "%s/libcoredll.so", dir);
    coredll = dlopen(path, RTLD_NOW);
    if (coredll == NULL || (get_message = (get_message_fn)dlsym(coredll, "GetMessage")) == NULL)
        return 1;
    s_objects[0] = lxi_required;
    s_objects[1] = lxi_precision_time;
    s_objects[2] = lxi_event_log;
    s_objects[3] = lxi_offset_log;
    while (get_message(&msg, NULL, 0, 0) > 0)
        ;
    memset(s_objects, 0, sizeof s_objects);
    dlclose(coredll);
    return 0;
}
