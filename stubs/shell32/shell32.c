/*
 * Stand-in for the Windows shell's SHFileOperation (shell32.dll), built into libshell32.so.
 * Only a delete with undo allowed is done: each file of the list moves into the freedesktop trash,
 * $XDG_DATA_HOME/Trash (else ~/.local/share/Trash), with its .trashinfo record. Returns 0 on
 * success, else an errno value.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef struct {
    void *hwnd;
    unsigned int wFunc;
    const uint16_t *pFrom;
    const uint16_t *pTo;
    unsigned short fFlags;
    int fAnyOperationsAborted;
    void *hNameMappings;
    const uint16_t *lpszProgressTitle;
} SHFILEOPSTRUCTW;

#define FO_DELETE 3
#define FOF_ALLOWUNDO 0x40

/* Converts one UTF-16 string to UTF-8; returns the position after its terminating zero. */
static const uint16_t *utf16_to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c <= 0xDBFF && in[1] >= 0xDC00 && in[1] <= 0xDFFF)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (n + 4 >= size)
            break;
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
    return in + 1;
}

static int make_dirs(char *path)
{
    for (char *p = path + 1; *p; p++) {
        if (*p == '/') {
            *p = 0;
            if (mkdir(path, 0700) != 0 && errno != EEXIST)
                return errno;
            *p = '/';
        }
    }
    return mkdir(path, 0700) != 0 && errno != EEXIST ? errno : 0;
}

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb"), *out = in ? fopen(to, "wb") : NULL;
    char buffer[65536];
    size_t n;
    int error = 0;
    if (!out) {
        error = errno;
    } else {
        while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
            if (fwrite(buffer, 1, n, out) != n) {
                error = errno;
                break;
            }
    }
    if (in)
        fclose(in);
    if (out && fclose(out) != 0 && !error)
        error = errno;
    if (!error && unlink(from) != 0)
        error = errno;
    if (error)
        unlink(to);
    return error;
}

/* Moves one file into the trash under a free name and records where it came from. */
static int trash(const char *path)
{
    char trash_dir[PATH_MAX], files[PATH_MAX], info[PATH_MAX], target[PATH_MAX], record[PATH_MAX], full[PATH_MAX];
    const char *data_home = getenv("XDG_DATA_HOME"), *home = getenv("HOME");
    struct stat st;

    if (stat(path, &st) != 0)
        return errno;
    if (!realpath(path, full))
        return errno;
    if (data_home && *data_home)
        snprintf(trash_dir, sizeof trash_dir, "%s/Trash", data_home);
    else if (home && *home)
        snprintf(trash_dir, sizeof trash_dir, "%s/.local/share/Trash", home);
    else
        return ENOENT;
    snprintf(files, sizeof files, "%s/files", trash_dir);
    snprintf(info, sizeof info, "%s/info", trash_dir);
    int error = make_dirs(files);
    if (!error)
        error = make_dirs(info);
    if (error)
        return error;

    const char *name = strrchr(full, '/') + 1;
    FILE *record_file = NULL;
    for (int i = 1; !record_file; i++) {
        if (i == 1) {
            snprintf(target, sizeof target, "%s/%s", files, name);
            snprintf(record, sizeof record, "%s/%s.trashinfo", info, name);
        } else {
            snprintf(target, sizeof target, "%s/%s.%d", files, name, i);
            snprintf(record, sizeof record, "%s/%s.%d.trashinfo", info, name, i);
        }
        if (access(target, F_OK) == 0)
            continue;
        record_file = fopen(record, "wx");
        if (!record_file && errno != EEXIST)
            return errno;
    }

    char date[32];
    time_t now = time(NULL);
    strftime(date, sizeof date, "%Y-%m-%dT%H:%M:%S", localtime(&now));
    fprintf(record_file, "[Trash Info]\nPath=");
    for (const unsigned char *c = (const unsigned char *)full; *c; c++) {
        if ((*c >= 'A' && *c <= 'Z') || (*c >= 'a' && *c <= 'z') || (*c >= '0' && *c <= '9') || strchr("/-_.~", *c))
            fputc(*c, record_file);
        else
            fprintf(record_file, "%%%02X", *c);
    }
    fprintf(record_file, "\nDeletionDate=%s\n", date);
    fclose(record_file);

    if (rename(full, target) != 0)
        error = errno == EXDEV ? copy_file(full, target) : errno;
    if (error)
        unlink(record);
    return error;
}

int SHFileOperation(SHFILEOPSTRUCTW *op)
{
    char path[PATH_MAX];
    op->fAnyOperationsAborted = 0;
    if (op->wFunc != FO_DELETE || !(op->fFlags & FOF_ALLOWUNDO))
        return ENOSYS;
    for (const uint16_t *p = op->pFrom; p && *p;) {
        p = utf16_to_utf8(p, path, sizeof path);
        int error = trash(path);
        if (error)
            return error;
    }
    return 0;
}
