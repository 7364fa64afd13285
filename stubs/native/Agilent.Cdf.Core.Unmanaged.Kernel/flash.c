/* Stand-in for the flash driver of the device's kernel library (Agilent.Cdf.Core.Unmanaged.Kernel.dll):
 * the lld_* secure-storage stream calls, the static area, the secure-storage offsets header and
 * SecureEraseWork. The flash is a set of files in the folder CDF_FLASH_DIR names (default "flash"
 * beside the program), so its contents survive a restart:
 *   securestorage.bin  the secure-storage partition, FLASH_CAPACITY bytes from device address FLASH_BASE;
 *                      each mapped stream region holds int32 length | int32 metadata | data
 *   static.bin         the static area (STATIC_AREA_SIZE bytes)
 *   offsets.bin        MAC address (6 bytes) | int32 secure-storage, user and NK offsets
 * Erased flash reads as zeros. */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <sys/stat.h>
#include <unistd.h>
#include "cdf_stub.h"

#define FLASH_BASE (61 * 1024 * 1024)
#define FLASH_CAPACITY (1024 * 1024)
#define STATIC_AREA_SIZE 4096
#define OFFSETS_SIZE (6 + 3 * 4)
#define REGION_HEADER 8
#define STREAM_COUNT 12

typedef struct {
    int mapped;
    int32_t offset; /* within securestorage.bin */
    int32_t size;   /* region size, header included */
    int32_t position;
} region_t;

static region_t s_regions[STREAM_COUNT];
static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;

/* Opens a flash file of the given size in the flash folder, creating folder and file as needed. */
static int open_flash_file(const char *name, int32_t size)
{
    char dir[PATH_MAX], path[PATH_MAX + 64];
    struct stat st;
    int fd;
    cdf_setting_path("CDF_FLASH_DIR", "flash", dir, sizeof dir);
    mkdir(dir, 0755);
    snprintf(path, sizeof path, "%s/%s", dir, name);
    fd = open(path, O_RDWR | O_CREAT, 0644);
    if (fd >= 0 && fstat(fd, &st) == 0 && st.st_size < size && ftruncate(fd, size) != 0) {
        close(fd);
        return -1;
    }
    return fd;
}

static int file_io(const char *name, int32_t size, int writing, void *data, int32_t at, int32_t count)
{
    int fd = open_flash_file(name, size);
    ssize_t done;
    if (fd < 0)
        return -1;
    done = writing ? pwrite(fd, data, count, at) : pread(fd, data, count, at);
    close(fd);
    return done == count ? 0 : -1;
}

static int image_io(int writing, void *data, int32_t at, int32_t count)
{
    return file_io("securestorage.bin", FLASH_CAPACITY, writing, data, at, count);
}

static region_t *mapped_region(int32_t id)
{
    return (id >= 0 && id < STREAM_COUNT && s_regions[id].mapped) ? &s_regions[id] : NULL;
}

static int32_t header_field(region_t *r, int index)
{
    int32_t value = 0;
    image_io(0, &value, r->offset + index * 4, 4);
    return value;
}

int32_t lld_FlashOpen(void)
{
    int fd = open_flash_file("securestorage.bin", FLASH_CAPACITY);
    if (fd < 0)
        return -1;
    close(fd);
    return 0;
}

int32_t lld_MapStream(int32_t id, int32_t flashOffset, int32_t flashSize)
{
    int32_t offset = flashOffset - FLASH_BASE;
    if (id < 0 || id >= STREAM_COUNT || flashSize <= REGION_HEADER || offset < 0 || offset > FLASH_CAPACITY - flashSize)
        return -1;
    pthread_mutex_lock(&s_lock);
    s_regions[id].mapped = 1;
    s_regions[id].offset = offset;
    s_regions[id].size = flashSize;
    s_regions[id].position = 0;
    pthread_mutex_unlock(&s_lock);
    return 0;
}

int32_t lld_FlashClose(int32_t id)
{
    if (mapped_region(id) == NULL)
        return -1;
    s_regions[id].mapped = 0;
    return 0;
}

int32_t lld_GetStreamSize(int32_t id)
{
    region_t *r = mapped_region(id);
    return r ? r->size - REGION_HEADER : 0;
}

int32_t lld_StreamLength(int32_t id)
{
    region_t *r = mapped_region(id);
    return r ? header_field(r, 0) : 0;
}

int32_t lld_GetPosition(int32_t id)
{
    region_t *r = mapped_region(id);
    return r ? r->position : -1;
}

int32_t lld_SetPosition(int32_t id, int32_t position)
{
    region_t *r = mapped_region(id);
    if (r == NULL || position < 0 || position > r->size - REGION_HEADER)
        return -1;
    r->position = position;
    return position;
}

/* Reads up to count bytes from the cursor, never past the stored length; returns the bytes read. */
int32_t lld_Read(int32_t id, uint8_t *buffer, int32_t offset, int32_t count)
{
    region_t *r = mapped_region(id);
    int32_t length, n;
    if (r == NULL || buffer == NULL || count < 0)
        return -1;
    pthread_mutex_lock(&s_lock);
    length = header_field(r, 0);
    if (length > r->size - REGION_HEADER)
        length = r->size - REGION_HEADER;
    n = length - r->position;
    if (n > count)
        n = count;
    if (n < 0)
        n = 0;
    if (n > 0 && image_io(0, buffer + offset, r->offset + REGION_HEADER + r->position, n) != 0)
        n = -1;
    else
        r->position += n;
    pthread_mutex_unlock(&s_lock);
    return n;
}

/* Writes at the cursor; the end of the write becomes the stored length. 0 means ok. */
int32_t lld_Write(int32_t id, const uint8_t *buffer, int32_t offset, int32_t count)
{
    region_t *r = mapped_region(id);
    int32_t end, status = -1;
    if (r == NULL || buffer == NULL || count < 0 || r->position + count > r->size - REGION_HEADER)
        return -1;
    pthread_mutex_lock(&s_lock);
    end = r->position + count;
    if (image_io(1, (void *)(buffer + offset), r->offset + REGION_HEADER + r->position, count) == 0 &&
        image_io(1, &end, r->offset, 4) == 0) {
        r->position = end;
        status = 0;
    }
    pthread_mutex_unlock(&s_lock);
    return status;
}

/* Erases the whole region, header (length and metadata) included. */
int32_t lld_Erase(int32_t id)
{
    region_t *r = mapped_region(id);
    uint8_t *zeros;
    int status;
    if (r == NULL || (zeros = calloc(1, r->size)) == NULL)
        return -1;
    status = image_io(1, zeros, r->offset, r->size);
    free(zeros);
    r->position = 0;
    return status;
}

int32_t lld_Flush(int32_t id)
{
    int fd;
    if (mapped_region(id) == NULL || (fd = open_flash_file("securestorage.bin", FLASH_CAPACITY)) < 0)
        return -1;
    fsync(fd);
    close(fd);
    return 0;
}

int32_t lld_ReadMetaData(int32_t id)
{
    region_t *r = mapped_region(id);
    return r ? header_field(r, 1) : 0;
}

int32_t lld_WriteMetaData(int32_t id, int32_t metaData)
{
    region_t *r = mapped_region(id);
    return r ? image_io(1, &metaData, r->offset + 4, 4) : -1;
}

/* The static area: count bytes from its start to or from buffer[offset..]. */
int32_t readStaticArea(uint8_t *buffer, int32_t offset, int32_t count)
{
    if (buffer == NULL || count < 0 || count > STATIC_AREA_SIZE)
        return -1;
    return file_io("static.bin", STATIC_AREA_SIZE, 0, buffer + offset, 0, count) == 0 ? count : -1;
}

void writeStaticArea(const uint8_t *buffer, int32_t offset, int32_t count)
{
    if (buffer != NULL && count >= 0 && count <= STATIC_AREA_SIZE)
        file_io("static.bin", STATIC_AREA_SIZE, 1, (void *)(buffer + offset), 0, count);
}

void eraseStaticArea(void)
{
    uint8_t zeros[STATIC_AREA_SIZE] = {0};
    file_io("static.bin", STATIC_AREA_SIZE, 1, zeros, 0, STATIC_AREA_SIZE);
}

void writeSecureStorageOffsets(const uint8_t *mac, int32_t ssOffset, int32_t userOffset, int32_t nkOffset)
{
    uint8_t header[OFFSETS_SIZE];
    int32_t offsets[3] = {ssOffset, userOffset, nkOffset};
    memcpy(header, mac, 6);
    memcpy(header + 6, offsets, sizeof offsets);
    file_io("offsets.bin", OFFSETS_SIZE, 1, header, 0, OFFSETS_SIZE);
}

void readSecureStorageOffsets(uint8_t *mac, int32_t *ssOffset, int32_t *userOffset, int32_t *nkOffset)
{
    uint8_t header[OFFSETS_SIZE] = {0};
    file_io("offsets.bin", OFFSETS_SIZE, 0, header, 0, OFFSETS_SIZE);
    memcpy(mac, header, 6);
    memcpy(ssOffset, header + 6, 4);
    memcpy(userOffset, header + 10, 4);
    memcpy(nkOffset, header + 14, 4);
}

/* SecureErasePhase and SecureEraseError values (src/Security/SecureErasePhase.cs, SecureEraseError.cs). */
enum { PHASE_OVERWRITING, PHASE_ERASING, PHASE_VERIFYING, PHASE_COMPLETE };
enum { ERROR_NONE, ERROR_OPEN_FAILED, ERROR_WRITE_FAILED, ERROR_VERIFY_FAILED };

typedef void (*progress_reporter)(double percentDone, int32_t phase, int32_t error);

/* Overwrites every flash file with a pattern, erases it to zeros and reads the zeros back,
 * reporting each step. Returns 1 on failure, 0 on success. */
int32_t SecureEraseWork(progress_reporter progress)
{
    static const struct { const char *name; int32_t size; } files[] = {
        {"securestorage.bin", FLASH_CAPACITY}, {"static.bin", STATIC_AREA_SIZE}, {"offsets.bin", OFFSETS_SIZE}};
    enum { BLOCK = 64 * 1024, FILES = sizeof files / sizeof files[0] };
    static uint8_t block[BLOCK], readback[BLOCK];
    int32_t total = 0, done = 0, at, n, phase, error = ERROR_NONE;
    size_t i;

    for (i = 0; i < FILES; i++)
        total += files[i].size;
    pthread_mutex_lock(&s_lock);
    for (phase = PHASE_OVERWRITING; phase <= PHASE_VERIFYING && error == ERROR_NONE; phase++) {
        memset(block, phase == PHASE_OVERWRITING ? 0xA5 : 0x00, BLOCK);
        for (i = 0; i < FILES && error == ERROR_NONE; i++) {
            int fd = open_flash_file(files[i].name, files[i].size);
            if (fd < 0) {
                error = ERROR_OPEN_FAILED;
                break;
            }
            for (at = 0; at < files[i].size && error == ERROR_NONE; at += n) {
                n = files[i].size - at < BLOCK ? files[i].size - at : BLOCK;
                if (phase == PHASE_VERIFYING) {
                    if (pread(fd, readback, n, at) != n || memcmp(readback, block, n) != 0)
                        error = ERROR_VERIFY_FAILED;
                } else if (pwrite(fd, block, n, at) != n || fsync(fd) != 0) {
                    error = ERROR_WRITE_FAILED;
                }
                done += n;
                if (progress != NULL)
                    progress(100.0 * done / (3.0 * total), phase, error);
            }
            close(fd);
        }
    }
    for (i = 0; i < STREAM_COUNT; i++)
        s_regions[i].position = 0;
    pthread_mutex_unlock(&s_lock);
    if (progress != NULL && error == ERROR_NONE)
        progress(100.0, PHASE_COMPLETE, ERROR_NONE);
    return error == ERROR_NONE ? 0 : 1;
}
