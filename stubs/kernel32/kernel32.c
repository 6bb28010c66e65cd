/*
 * Stand-in for Windows' kernel32, which this machine does not have: the functions that the
 * service imports, built into libkernel32.so next to TalreTix.exe.
 *   GetTickCount64             - milliseconds of CLOCK_MONOTONIC
 *   CreateFileW / CloseHandle  - open a file or folder for reading; the handle is the descriptor
 *   GetFileInformationByHandle - the file ID (nFileIndexHigh/Low) is the inode, the volume
 *                                serial the device
 */
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

uint64_t GetTickCount64(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* UTF-16 path to UTF-8; returns 0 when it does not fit. */
static int to_utf8(const uint16_t *src, char *dst, size_t size)
{
    size_t n = 0;
    for (; *src; src++) {
        uint32_t c = *src;
        if (c >= 0xD800 && c < 0xDC00 && src[1] >= 0xDC00 && src[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++src - 0xDC00);
        }
        if (n + 5 > size) return 0;
        if (c < 0x80) {
            dst[n++] = (char)c;
        } else if (c < 0x800) {
            dst[n++] = (char)(0xC0 | c >> 6);
            dst[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            dst[n++] = (char)(0xE0 | c >> 12);
            dst[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            dst[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            dst[n++] = (char)(0xF0 | c >> 18);
            dst[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            dst[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            dst[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    dst[n] = 0;
    return 1;
}

intptr_t CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security,
                     uint32_t creation, uint32_t flags, void *templ)
{
    char path[4096];
    if (!to_utf8(name, path, sizeof(path))) return -1;
    for (char *p = path; *p; p++) {
        if (*p == '\\') *p = '/';
    }
    int fd = open(path, O_RDONLY);
    return fd < 0 ? -1 : fd;
}

int CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}

typedef struct {
    uint32_t attributes;
    uint32_t times[6];
    uint32_t volume_serial;
    uint32_t size_high;
    uint32_t size_low;
    uint32_t links;
    uint32_t index_high;
    uint32_t index_low;
} BY_HANDLE_FILE_INFORMATION;

int GetFileInformationByHandle(intptr_t handle, BY_HANDLE_FILE_INFORMATION *info)
{
    struct stat st;
    if (fstat((int)handle, &st) != 0) return 0;
    memset(info, 0, sizeof(*info));
    info->attributes = S_ISDIR(st.st_mode) ? 0x10 : 0x80;
    info->volume_serial = (uint32_t)st.st_dev;
    info->size_high = (uint32_t)((uint64_t)st.st_size >> 32);
    info->size_low = (uint32_t)st.st_size;
    info->links = (uint32_t)st.st_nlink;
    info->index_high = (uint32_t)((uint64_t)st.st_ino >> 32);
    info->index_low = (uint32_t)st.st_ino;
    return 1;
}
