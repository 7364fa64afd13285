/* Stand-in for the device's event log in Agilent.Cdf.Api.Unmanaged.dll: WriteEvent appends
 * one line per entry to the file the setting CDF_EVENT_LOG names (default: EventLog.txt
 * beside the program). */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <time.h>
#include "cdf_stub.h"

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;

static const char *type_name(int type)
{
    switch (type) {
    case 1: return "Error";
    case 2: return "Warning";
    case 4: return "Information";
    default: return "Unknown";
    }
}

int32_t WriteEvent(const char *message, const char *source, int32_t type, int32_t event_id)
{
    char path[PATH_MAX], stamp[32];
    time_t now = time(NULL);
    const char *c;
    FILE *f;

    cdf_setting_path("CDF_EVENT_LOG", "EventLog.txt", path, sizeof path);
    strftime(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%S", localtime(&now));
    pthread_mutex_lock(&s_lock);
    f = fopen(path, "a");
    if (f == NULL) {
        pthread_mutex_unlock(&s_lock);
        return 1;
    }
    fprintf(f, "%s %s %d %s: ", stamp, type_name(type), event_id, source ? source : "");
    for (c = message ? message : ""; *c; c++)
        fputc(*c == '\n' || *c == '\r' ? ' ' : *c, f);
    fputc('\n', f);
    fclose(f);
    pthread_mutex_unlock(&s_lock);
    return 0;
}
