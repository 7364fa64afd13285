/* Stand-in for the Windows CE kernel (coredll.dll): GetModuleFileName, the path of the
 * running program. Under Mono the process is the runtime, so the program is the first
 * argument after the runtime's own options. */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

int32_t GetModuleFileName(void *module, char *buffer, int32_t size)
{
    char cmdline[8192], path[PATH_MAX];
    const char *program = NULL;
    size_t length = 0, at;
    FILE *f;
    (void)module;

    if (buffer == NULL || size <= 0)
        return 0;
    f = fopen("/proc/self/cmdline", "rb");
    if (f != NULL) {
        length = fread(cmdline, 1, sizeof cmdline - 1, f);
        fclose(f);
    }
    cmdline[length] = '\0';
    /* Skip argv[0] (the runtime) and its options. */
    for (at = strlen(cmdline) + 1; at < length; at += strlen(cmdline + at) + 1) {
        if (cmdline[at] != '-') {
            program = cmdline + at;
            break;
        }
    }
    if (program == NULL || realpath(program, path) == NULL) {
        ssize_t n = readlink("/proc/self/exe", path, sizeof path - 1);
        path[n > 0 ? n : 0] = '\0';
    }
    snprintf(buffer, (size_t)size, "%s", path);
    return (int32_t)strlen(buffer);
}
