/* Stand-in for the LXI web COM server (Agilent.Cdf.Core.Lxi.Web.ComServer.dll), a host program that
 * is not rebuilt: RegisterCOMObjects takes the page-data objects (it serves no web pages, so it uses
 * none of them) and runs the calling thread's message loop (coredll's GetMessage, from the coredll
 * stand-in beside this library) until PostThreadMessage posts the quit message to that thread.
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
    (void)lxi_required;
    (void)lxi_precision_time;
    (void)lxi_event_log;
    (void)lxi_offset_log;

    cdf_library_dir(dir, sizeof dir);
    snprintf(path, sizeof path, "%s/libcoredll.so", dir);
    coredll = dlopen(path, RTLD_NOW);
    if (coredll == NULL || (get_message = (get_message_fn)dlsym(coredll, "GetMessage")) == NULL)
        return 1;
    while (get_message(&msg, NULL, 0, 0) > 0)
        ;
    dlclose(coredll);
    return 0;
}
