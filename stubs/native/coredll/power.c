/* Stand-in for the Windows CE kernel (coredll.dll): SetSystemPowerState. The stand-in device only
 * records the requested power state and its options (the force flag) in the stand-in event log,
 * the file the setting CDF_EVENT_LOG names (default: EventLog.txt beside the program); it never
 * powers off or restarts this machine. */
#include <fcntl.h>
#include <stdint.h>
#include <time.h>
#include <unistd.h>
#include "cdf_stub.h"

#define POWER_FORCE 0x00001000u

static const char *state_name(uint32_t flags)
{
    switch (flags) {
    case 0x00010000u: return "On";
    case 0x00020000u: return "Off";
    case 0x00040000u: return "Critical";
    case 0x00080000u: return "Boot";
    case 0x00100000u: return "Idle";
    case 0x00200000u: return "Suspend";
    case 0x00800000u: return "Reset";
    default: return "Unknown";
    }
}

uint32_t SetSystemPowerState(const uint16_t *state, uint32_t flags, uint32_t options)
{
    char path[PATH_MAX], stamp[32], name[64] = "", line[512];
    time_t now = time(NULL);
    size_t i;
    int fd, length;

    for (i = 0; state != NULL && state[i] != 0 && i < sizeof name - 1; i++)
        name[i] = state[i] < 0x80 ? (char)state[i] : '?';
    name[i] = '\0';
    cdf_setting_path("CDF_EVENT_LOG", "EventLog.txt", path, sizeof path);
    strftime(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%S", localtime(&now));
    length = snprintf(line, sizeof line,
                      "%s Information 0 coredll: SetSystemPowerState state=%s flags=0x%08X (%s) options=0x%08X force=%d"
                      " (stand-in: this machine keeps running)\n",
                      stamp, name[0] ? name : "(none)", flags, state_name(flags), options, (options & POWER_FORCE) != 0);
    fd = open(path, O_WRONLY | O_APPEND | O_CREAT, 0644);
    if (fd < 0)
        return 1;
    if (write(fd, line, (size_t)length) != length) {
        close(fd);
        return 1;
    }
    close(fd);
    return 0;
}
