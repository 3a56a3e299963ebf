/*
 * Stand-in for UNLHA32.DLL (outside code for Windows that can't be had here), built as
 * libunlha32.so so that DllImport("unlha32") in ThinkBoardPackage finds it on Linux.
 * It holds only the four functions that ThinkBoardPackage calls; the archives are read and
 * unpacked by Debian's liblhasa.
 *
 *   gcc -shared -fPIC -o libunlha32.so unlha32.c -llhasa
 */
#include <errno.h>
#include <fnmatch.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <liblhasa-1.0/lha_reader.h>

typedef int BOOL;

#define STUB_VERSION 100
#define MAX_WORDS 64

/* TRUE while Unlha is under way */
static volatile BOOL running = 0;

unsigned short UnlhaGetVersion(void)
{
    return STUB_VERSION;
}

BOOL UnlhaGetRunning(void)
{
    return running;
}

/* TRUE when liblhasa reads an LZH header from the file (mode is not used) */
BOOL UnlhaCheckArchive(const char *file, int mode)
{
    LHAInputStream *stream = lha_input_stream_from((char *) file);
    LHAReader *reader;
    BOOL ok;

    (void) mode;
    if (stream == NULL)
        return 0;
    reader = lha_reader_new(stream);
    ok = lha_reader_next_file(reader) != NULL;
    lha_reader_free(reader);
    lha_input_stream_free(stream);
    return ok;
}

/* Splits the command line into words in place; a word in double quotes may hold spaces. */
static int split_words(char *line, char **words)
{
    int n = 0;

    while (n < MAX_WORDS) {
        while (*line == ' ')
            line++;
        if (*line == '\0')
            break;
        if (*line == '"') {
            words[n++] = ++line;
            line += strcspn(line, "\"");
        } else {
            words[n++] = line;
            line += strcspn(line, " ");
        }
        if (*line != '\0')
            *line++ = '\0';
    }
    return n;
}

/*
 * Wildcard as UNLHA32 takes it: "*.*" matches every entry; a pattern with a path separator is
 * matched against the stored path (a leading "./" standing for the archive's root), one without
 * against the file name alone.
 */
static int matches(const char *pattern, const char *name)
{
    const char *base = strrchr(name, '/');

    if (strcmp(pattern, "*.*") == 0)
        return 1;
    if (strchr(pattern, '/') == NULL)
        return fnmatch(pattern, base != NULL ? base + 1 : name, 0) == 0;
    if (strncmp(pattern, "./", 2) == 0)
        pattern += 2;
    return fnmatch(pattern, name, 0) == 0;
}

static int matches_any(char **patterns, int count, const char *name)
{
    int i;

    for (i = 0; i < count; i++)
        if (matches(patterns[i], name))
            return 1;
    return 0;
}

/* Creates every folder of path that ends in a separator. */
static int make_dirs(char *path)
{
    char *p;
    int failed;

    for (p = path + 1; *p != '\0'; p++) {
        if (*p != '/')
            continue;
        *p = '\0';
        failed = mkdir(path, 0777) != 0 && errno != EEXIST;
        *p = '/';
        if (failed)
            return -1;
    }
    return 0;
}

/* x: extracts the entries that match a spec and no exclusion, with their stored paths, under base. */
static int extract(char *archive, const char *base, char **specs, int nspecs, char **excludes, int nexcludes)
{
    LHAInputStream *stream = lha_input_stream_from(archive);
    LHAReader *reader;
    LHAFileHeader *header;
    char name[4096], dest[8192];
    int ret = 0;

    if (stream == NULL)
        return 1;
    reader = lha_reader_new(stream);
    while (ret == 0 && (header = lha_reader_next_file(reader)) != NULL) {
        snprintf(name, sizeof name, "%s%s", header->path != NULL ? header->path : "",
                 header->filename != NULL ? header->filename : "");
        if ((nspecs > 0 && !matches_any(specs, nspecs, name)) || matches_any(excludes, nexcludes, name))
            continue;
        snprintf(dest, sizeof dest, "%s%s", base, name);
        if (make_dirs(dest) != 0)
            ret = 1;
        else if (header->filename != NULL && !lha_reader_extract(reader, dest, NULL, NULL))
            ret = 1;
    }
    lha_reader_free(reader);
    lha_input_stream_free(stream);
    return ret;
}

/*
 * Carries out "x <archive> [<base directory ending in \>] [<wildcard> ...] [-jx<pattern> ...]".
 * '\' counts as a path separator. Returns 0 on success, non-zero on failure. hwnd is not used,
 * and no log is written to output.
 */
int Unlha(int hwnd, const char *cmdline, char *output, int size)
{
    char *line = strdup(cmdline), *p;
    char *words[MAX_WORDS], *specs[MAX_WORDS], *excludes[MAX_WORDS];
    char *archive = NULL, *base = "";
    int n, i, nspecs = 0, nexcludes = 0, ret = 1;

    (void) hwnd;
    (void) output;
    (void) size;
    for (p = line; *p != '\0'; p++)
        if (*p == '\\')
            *p = '/';
    n = split_words(line, words);
    if (n > 0 && strcmp(words[0], "x") == 0) {
        for (i = 1; i < n; i++) {
            if (strncmp(words[i], "-jx", 3) == 0)
                excludes[nexcludes++] = words[i] + 3;
            else if (words[i][0] == '-')
                continue;
            else if (archive == NULL)
                archive = words[i];
            else if (*base == '\0' && nspecs == 0 && words[i][strlen(words[i]) - 1] == '/')
                base = words[i];
            else
                specs[nspecs++] = words[i];
        }
        if (archive != NULL) {
            running = 1;
            ret = extract(archive, base, specs, nspecs, excludes, nexcludes);
            running = 0;
        }
    }
    free(line);
    return ret;
}
