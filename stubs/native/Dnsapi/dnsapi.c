/* Stand-in for the Windows DNS API (Dnsapi.dll): DnsQuery_W answers reverse (PTR) queries for
 * "d.c.b.a.IN-ADDR.ARPA" names through this machine's resolver (getnameinfo), as one DNS_RECORD;
 * DnsRecordListFree frees such a list. */
#include <arpa/inet.h>
#include <netdb.h>
#include <stdint.h>
#include <sys/socket.h>
#include "cdf_stub.h"

#define DNS_TYPE_PTR 0x000C
#define DNS_ERROR_RCODE_NAME_ERROR 9003
#define DNS_INFO_NO_RECORDS 9501

/* DNS_RECORD with the PTR data member. */
typedef struct dns_record {
    struct dns_record *pNext;
    uint16_t *pName;
    uint16_t wType;
    uint16_t wDataLength;
    uint32_t flags;
    uint32_t dwTtl;
    uint32_t dwReserved;
    uint16_t *pNameHost;
} dns_record;

static uint16_t *wide_dup(const char *text)
{
    size_t n = strlen(text), i;
    uint16_t *out = malloc((n + 1) * sizeof *out);
    for (i = 0; out != NULL && i <= n; i++)
        out[i] = (unsigned char)text[i];
    return out;
}

int32_t DnsQuery_W(const uint16_t *name, uint16_t type, uint32_t options, void *servers, dns_record **results, void *reserved)
{
    char query[256], host[NI_MAXHOST];
    unsigned d, c, b, a;
    struct sockaddr_in address;
    dns_record *record;
    size_t i;
    (void)options;
    (void)servers;
    (void)reserved;

    for (i = 0; name != NULL && name[i] != 0 && i < sizeof query - 1; i++)
        query[i] = name[i] < 0x80 ? (char)name[i] : '?';
    query[i] = '\0';
    if (results == NULL)
        return DNS_ERROR_RCODE_NAME_ERROR;
    *results = NULL;
    if (type != DNS_TYPE_PTR)
        return DNS_INFO_NO_RECORDS;
    if (sscanf(query, "%u.%u.%u.%u.", &d, &c, &b, &a) != 4 || a > 255 || b > 255 || c > 255 || d > 255 ||
        strcasestr(query, ".in-addr.arpa") == NULL)
        return DNS_ERROR_RCODE_NAME_ERROR;
    memset(&address, 0, sizeof address);
    address.sin_family = AF_INET;
    address.sin_addr.s_addr = htonl((a << 24) | (b << 16) | (c << 8) | d);
    if (getnameinfo((struct sockaddr *)&address, sizeof address, host, sizeof host, NULL, 0, NI_NAMEREQD) != 0)
        return DNS_ERROR_RCODE_NAME_ERROR;
    record = calloc(1, sizeof *record);
    if (record == NULL)
        return DNS_ERROR_RCODE_NAME_ERROR;
    record->pName = wide_dup(query);
    record->wType = DNS_TYPE_PTR;
    record->wDataLength = sizeof record->pNameHost;
    record->pNameHost = wide_dup(host);
    *results = record;
    return 0;
}

void DnsRecordListFree(dns_record *list, int32_t free_type)
{
    (void)free_type;
    while (list != NULL) {
        dns_record *next = list->pNext;
        free(list->pName);
        free(list->pNameHost);
        free(list);
        list = next;
    }
}
