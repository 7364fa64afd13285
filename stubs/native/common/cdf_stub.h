/* Shared helpers of the stand-ins for the device's native DLLs (not a device library itself). */
#ifndef CDF_STUB_H
#define CDF_STUB_H

#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Directory of the shared library holding this code: the stand-ins live beside the program. */
static inline void cdf_library_dir(char *out, size_t size)
{
    Dl_info info;
    const char *slash;
    if (dladdr((void *)cdf_library_dir, &info) == 0 || info.dli_fname == NULL ||
        (slash = strrchr(info.dli_fname, '/')) == NULL) {
        snprintf(out, size, ".");
        return;
    }
    snprintf(out, size, "%.*s", (int)(slash - info.dli_fname), info.dli_fname);
}

/* The path a setting (an environment variable) names, else the default name beside the program. */
static inline void cdf_setting_path(const char *variable, const char *default_name, char *out, size_t size)
{
    const char *value = getenv(variable);
    char dir[PATH_MAX / 2];
    if (value != NULL && value[0] != '\0') {
        snprintf(out, size, "%s", value);
        return;
    }
    cdf_library_dir(dir, sizeof dir);
    snprintf(out, size, "%s/%s", dir, default_name);
}

/* An integer setting, or its default. */
static inline int cdf_setting_int(const char *variable, int default_value)
{
    const char *value = getenv(variable);
    return (value != NULL && value[0] != '\0') ? atoi(value) : default_value;
}

#endif
