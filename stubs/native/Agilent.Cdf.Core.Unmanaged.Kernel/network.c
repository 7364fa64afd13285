/* Stand-in for the network functions of the device kernel (Agilent.Cdf.Core.Unmanaged.Kernel.dll):
 * GetNetworkSettings, PutNetworkSettings, GetHostName, ChangeHostName,
 * FindNicAddrFromAdapterDescriptionSubstring and SetTargetMacAddr.
 * The stand-in device keeps its network settings in the file the setting CDF_NETWORK_FILE names
 * (default: NetworkSettings.txt beside the program), one "Name=value" line each. The file starts
 * from this machine's own host name and interface values; this machine's network is never changed.
 * Strings handed to the caller are UTF-16, allocated with malloc (the caller frees them). */
#include <ctype.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <netpacket/packet.h>
#include <arpa/inet.h>
#include <pthread.h>
#include <stdint.h>
#include <unistd.h>
#include "cdf_stub.h"

enum { F_IP, F_MAC, F_SUBNET, F_GATEWAY, F_DNS1, F_DNS2, F_WINS1, F_WINS2, F_DHCP, F_DOMAIN, F_HOST, F_COUNT };

static const char *const s_names[F_COUNT] = {
    "IPAddress", "MacAddress", "Subnet", "Gateway", "DnsServer1", "DnsServer2",
    "WinsServer1", "WinsServer2", "Dhcp", "DomainName", "HostName"
};

typedef struct net_settings {
    char value[F_COUNT][256];
} net_settings;

static pthread_mutex_t s_net_lock = PTHREAD_MUTEX_INITIALIZER;
static char s_target_mac[32];   /* set by SetTargetMacAddr: the NIC the settings are for */

static void net_file(char *out, size_t size)
{
    cdf_setting_path("CDF_NETWORK_FILE", "NetworkSettings.txt", out, size);
}

static void set_value(net_settings *s, int field, const char *value)
{
    char *d = s->value[field];
    size_t i;
    for (i = 0; value[i] != '\0' && i < sizeof s->value[field] - 1; i++)
        d[i] = value[i] == '\n' || value[i] == '\r' ? ' ' : value[i];
    d[i] = '\0';
}

static uint16_t *utf16_dup(const char *text)
{
    size_t n = strlen(text), i;
    uint16_t *out = malloc((n + 1) * sizeof *out);
    if (out == NULL)
        return NULL;
    for (i = 0; i <= n; i++)
        out[i] = (unsigned char)text[i];
    return out;
}

static void from_utf16(const uint16_t *text, char *out, size_t size)
{
    size_t i = 0;
    for (; text != NULL && text[i] != 0 && i < size - 1; i++)
        out[i] = text[i] < 0x80 ? (char)text[i] : '?';
    out[i] = '\0';
}

/* The MAC address of an interface as 12 upper-case hex digits. */
static void format_mac(const struct sockaddr_ll *ll, char *out)
{
    int i;
    out[0] = '\0';
    for (i = 0; i < 6 && i < ll->sll_halen; i++)
        sprintf(out + 2 * i, "%02X", ll->sll_addr[i]);
}

/* The name of the interface's driver, as the adapter description names it. */
static void driver_name(const char *interface_name, char *out, size_t size)
{
    char link[PATH_MAX], target[PATH_MAX];
    const char *base;
    ssize_t length;
    size_t n;
    snprintf(link, sizeof link, "/sys/class/net/%s/device/driver", interface_name);
    length = readlink(link, target, sizeof target - 1);
    target[length > 0 ? length : 0] = '\0';
    base = strrchr(target, '/') ? strrchr(target, '/') + 1 : target;
    n = strlen(base) < size ? strlen(base) : size - 1;
    memcpy(out, base, n);
    out[n] = '\0';
}

static int contains_ignore_case(const char *text, const char *part)
{
    size_t i, j;
    for (i = 0; text[i] != '\0'; i++) {
        for (j = 0; part[j] != '\0' && tolower((unsigned char)text[i + j]) == tolower((unsigned char)part[j]); j++)
            ;
        if (part[j] == '\0')
            return 1;
    }
    return part[0] == '\0';
}

/* The first non-loopback interface whose name or driver holds the substring, or whose MAC is the
 * given one (either may be NULL). Returns 1 and fills name and MAC when found. */
static int find_nic(const char *substring, const char *mac, char *name, char *mac_out)
{
    struct ifaddrs *list, *a;
    int found = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (a = list; a != NULL && !found; a = a->ifa_next) {
        char this_mac[16], driver[64];
        if (a->ifa_addr == NULL || a->ifa_addr->sa_family != AF_PACKET || (a->ifa_flags & IFF_LOOPBACK))
            continue;
        format_mac((const struct sockaddr_ll *)a->ifa_addr, this_mac);
        driver_name(a->ifa_name, driver, sizeof driver);
        if ((substring != NULL && (contains_ignore_case(a->ifa_name, substring) || contains_ignore_case(driver, substring))) ||
            (mac != NULL && strcasecmp(mac, this_mac) == 0)) {
            snprintf(name, IF_NAMESIZE, "%s", a->ifa_name);
            strcpy(mac_out, this_mac);
            found = 1;
        }
    }
    freeifaddrs(list);
    return found;
}

/* The MAC, address and mask of the named interface; with no name, of the first non-loopback
 * interface that has an IPv4 address. */
static void nic_values(char *name, net_settings *s)
{
    struct ifaddrs *list, *a;
    set_value(s, F_MAC, "000000000000");
    if (getifaddrs(&list) != 0)
        return;
    for (a = list; a != NULL && name[0] == '\0'; a = a->ifa_next)
        if (a->ifa_addr != NULL && a->ifa_addr->sa_family == AF_INET && !(a->ifa_flags & IFF_LOOPBACK))
            snprintf(name, IF_NAMESIZE, "%s", a->ifa_name);
    for (a = list; a != NULL; a = a->ifa_next) {
        if (a->ifa_addr == NULL || strcmp(a->ifa_name, name) != 0)
            continue;
        if (a->ifa_addr->sa_family == AF_PACKET) {
            format_mac((const struct sockaddr_ll *)a->ifa_addr, s->value[F_MAC]);
        } else if (a->ifa_addr->sa_family == AF_INET && s->value[F_IP][0] == '\0') {
            set_value(s, F_IP, inet_ntoa(((struct sockaddr_in *)a->ifa_addr)->sin_addr));
            if (a->ifa_netmask != NULL)
                set_value(s, F_SUBNET, inet_ntoa(((struct sockaddr_in *)a->ifa_netmask)->sin_addr));
        }
    }
    freeifaddrs(list);
}

/* This machine's settings for the target NIC (else the first one with an IPv4 address). */
static void machine_settings(net_settings *s)
{
    char name[IF_NAMESIZE] = "", mac[16], line[512];
    FILE *f;
    int dns = F_DNS1;

    memset(s, 0, sizeof *s);
    if (s_target_mac[0] == '\0' || !find_nic(NULL, s_target_mac, name, mac))
        name[0] = '\0';
    nic_values(name, s);
    /* The default route of that interface. */
    f = fopen("/proc/net/route", "r");
    while (f != NULL && fgets(line, sizeof line, f) != NULL) {
        char iface[64];
        unsigned destination, gateway;
        if (sscanf(line, "%63s %x %x", iface, &destination, &gateway) == 3 && destination == 0 && strcmp(iface, name) == 0) {
            struct in_addr address = { gateway };
            set_value(s, F_GATEWAY, inet_ntoa(address));
            break;
        }
    }
    if (f != NULL)
        fclose(f);
    f = fopen("/etc/resolv.conf", "r");
    while (f != NULL && fgets(line, sizeof line, f) != NULL) {
        char key[32], value[256];
        if (sscanf(line, "%31s %255s", key, value) != 2)
            continue;
        if (strcmp(key, "nameserver") == 0 && dns <= F_DNS2)
            set_value(s, dns++, value);
        else if ((strcmp(key, "domain") == 0 || strcmp(key, "search") == 0) && s->value[F_DOMAIN][0] == '\0')
            set_value(s, F_DOMAIN, value);
    }
    if (f != NULL)
        fclose(f);
    set_value(s, F_DHCP, "ENABLED");
    if (gethostname(line, sizeof line) == 0) {
        line[sizeof line - 1] = '\0';
        set_value(s, F_HOST, line);
    }
}

static int save_settings(const net_settings *s)
{
    char path[PATH_MAX];
    FILE *f;
    int i;
    net_file(path, sizeof path);
    f = fopen(path, "w");
    if (f == NULL)
        return 1;
    for (i = 0; i < F_COUNT; i++)
        fprintf(f, "%s=%s\n", s_names[i], s->value[i]);
    return fclose(f) == 0 ? 0 : 1;
}

/* Reads the device's settings; the first read takes them from this machine and stores them. */
static int load_settings(net_settings *s)
{
    char path[PATH_MAX], line[512];
    FILE *f;
    int i;
    net_file(path, sizeof path);
    f = fopen(path, "r");
    if (f == NULL) {
        machine_settings(s);
        return save_settings(s);
    }
    memset(s, 0, sizeof *s);
    while (fgets(line, sizeof line, f) != NULL) {
        char *equals = strchr(line, '=');
        if (equals == NULL)
            continue;
        *equals = '\0';
        equals[strcspn(equals + 1, "\r\n") + 1] = '\0';
        for (i = 0; i < F_COUNT; i++)
            if (strcmp(line, s_names[i]) == 0)
                set_value(s, i, equals + 1);
    }
    fclose(f);
    return 0;
}

/* A block of ten UTF-16 strings: ip, MAC, subnet, gateway, DNS 1-2, WINS 1-2, DHCP, domain. */
void *GetNetworkSettings(void)
{
    static const int order[10] = { F_IP, F_MAC, F_SUBNET, F_GATEWAY, F_DNS1, F_DNS2, F_WINS1, F_WINS2, F_DHCP, F_DOMAIN };
    net_settings s;
    uint16_t **block = NULL;
    int i;
    pthread_mutex_lock(&s_net_lock);
    if (load_settings(&s) == 0 && (block = malloc(10 * sizeof *block)) != NULL)
        for (i = 0; i < 10; i++)
            block[i] = utf16_dup(s.value[order[i]]);
    pthread_mutex_unlock(&s_net_lock);
    return block;
}

/* Stores the given settings; a NULL value leaves the stored one. Returns 0 once stored. */
int32_t PutNetworkSettings(const char *ip, const char *subnet, const char *gateway, const char *dns1,
                           const char *dns2, const char *wins1, const char *wins2, const char *dhcp)
{
    const char *values[8] = { ip, subnet, gateway, dns1, dns2, wins1, wins2, dhcp };
    static const int fields[8] = { F_IP, F_SUBNET, F_GATEWAY, F_DNS1, F_DNS2, F_WINS1, F_WINS2, F_DHCP };
    net_settings s;
    int i, result = 1;
    pthread_mutex_lock(&s_net_lock);
    if (load_settings(&s) == 0) {
        for (i = 0; i < 8; i++)
            if (values[i] != NULL)
                set_value(&s, fields[i], values[i]);
        result = save_settings(&s);
    }
    pthread_mutex_unlock(&s_net_lock);
    return result;
}

uint16_t *GetHostName(void)
{
    net_settings s;
    uint16_t *name = NULL;
    pthread_mutex_lock(&s_net_lock);
    if (load_settings(&s) == 0)
        name = utf16_dup(s.value[F_HOST]);
    pthread_mutex_unlock(&s_net_lock);
    return name;
}

int32_t ChangeHostName(const char *name)
{
    net_settings s;
    int result = 1;
    if (name == NULL)
        return 1;
    pthread_mutex_lock(&s_net_lock);
    if (load_settings(&s) == 0) {
        set_value(&s, F_HOST, name);
        result = save_settings(&s);
    }
    pthread_mutex_unlock(&s_net_lock);
    return result;
}

/* The MAC address (12 hex digits) of the first NIC whose name or driver holds the substring, or "". */
uint16_t *FindNicAddrFromAdapterDescriptionSubstring(const uint16_t *substring)
{
    char part[128], name[IF_NAMESIZE], mac[16] = "";
    from_utf16(substring, part, sizeof part);
    if (!find_nic(part, NULL, name, mac))
        mac[0] = '\0';
    return utf16_dup(mac);
}

void SetTargetMacAddr(const uint16_t *mac)
{
    pthread_mutex_lock(&s_net_lock);
    from_utf16(mac, s_target_mac, sizeof s_target_mac);
    pthread_mutex_unlock(&s_net_lock);
}
