/* Reader of the simulated PXI hardware file: see hwfile.h. */
#define _GNU_SOURCE
#include "hwfile.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

static struct hw_record *records;
static int record_count = -1;

static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t')
        s++;
    end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
        *--end = '\0';
    return s;
}

static void unload(void)
{
    int i, j;
    for (i = 0; i < record_count; i++) {
        free(records[i].kind);
        for (j = 0; j < records[i].count; j++) {
            free(records[i].key[j]);
            free(records[i].value[j]);
        }
    }
    free(records);
    records = NULL;
    record_count = -1;
}

/* The file is read at the first question and read again when its path or its contents change. */
static int load(void)
{
    static char loaded_path[4096];
    static struct stat loaded;
    const char *path = getenv("PXI_HW_FILE");
    struct stat now;
    char line[4096];
    FILE *f;

    if (path == NULL || stat(path, &now) != 0) {
        unload();
        return 0;
    }
    if (record_count >= 0 && strcmp(path, loaded_path) == 0 && now.st_size == loaded.st_size &&
        now.st_mtim.tv_sec == loaded.st_mtim.tv_sec && now.st_mtim.tv_nsec == loaded.st_mtim.tv_nsec)
        return record_count;
    unload();
    if ((f = fopen(path, "r")) == NULL)
        return 0;
    hw_copy(loaded_path, path, sizeof loaded_path);
    loaded = now;
    record_count = 0;
    while (fgets(line, sizeof line, f) != NULL) {
        char *text = trim(line), *rest, *field, *save = NULL;
        struct hw_record *r;
        if (*text == '\0' || *text == '#')
            continue;
        records = realloc(records, (record_count + 1) * sizeof *records);
        r = &records[record_count++];
        memset(r, 0, sizeof *r);
        rest = strchr(text, ' ');
        if (rest != NULL)
            *rest++ = '\0';
        r->kind = strdup(text);
        for (field = rest ? strtok_r(rest, "|", &save) : NULL; field != NULL && r->count < HW_MAX_FIELDS; field = strtok_r(NULL, "|", &save)) {
            char *eq = strchr(field, '=');
            if (eq == NULL)
                continue;
            *eq = '\0';
            r->key[r->count] = strdup(trim(field));
            r->value[r->count++] = strdup(trim(eq + 1));
        }
    }
    fclose(f);
    return record_count;
}

struct hw_record *hw_nth(const char *kind, int n)
{
    int i, total = load();
    for (i = 0; i < total; i++)
        if (strcmp(records[i].kind, kind) == 0 && n-- == 0)
            return &records[i];
    return NULL;
}

struct hw_record *hw_instance(const char *kind, const char *vendor, const char *model, int n)
{
    struct hw_record *r;
    int i;
    for (i = 0; (r = hw_nth(kind, i)) != NULL; i++) {
        const char *v = hw_get(r, "vendor"), *m = hw_get(r, "model");
        if (v && m && vendor && model && strcasecmp(v, vendor) == 0 && strcasecmp(m, model) == 0 && --n == 0)
            return r;
    }
    return NULL;
}

struct hw_record *hw_by_addr(const char *kind, const char *addr)
{
    struct hw_record *r;
    int i;
    for (i = 0; (r = hw_nth(kind, i)) != NULL; i++) {
        const char *a = hw_get(r, "addr");
        if (a && addr && strcmp(a, addr) == 0)
            return r;
    }
    return NULL;
}

const char *hw_get(const struct hw_record *r, const char *key)
{
    int i;
    for (i = 0; r != NULL && i < r->count; i++)
        if (strcmp(r->key[i], key) == 0)
            return r->value[i];
    return NULL;
}

int hw_int(const struct hw_record *r, const char *key, int base, long long *value)
{
    const char *text = hw_get(r, key);
    if (text == NULL || *text == '\0')
        return 0;
    *value = strtoll(text, NULL, base);
    return 1;
}

int hw_range(const struct hw_record *r, int n, int *io, unsigned long long *base, unsigned long long *end)
{
    const char *res = hw_get(r, "res");
    char copy[1024], *item, *save = NULL, *colon;
    if (res == NULL)
        return 0;
    hw_copy(copy, res, sizeof copy);
    for (item = strtok_r(copy, ",", &save); item != NULL; item = strtok_r(NULL, ",", &save)) {
        if ((colon = strchr(item, ':')) == NULL || --n > 0)
            continue;
        *io = strncmp(trim(item), "io", 2) == 0;
        *base = strtoull(colon + 1, &colon, 16);
        *end = strtoull(colon + 1, NULL, 16);
        return 1;
    }
    return 0;
}

void hw_copy(char *dest, const char *text, int size)
{
    if (size <= 0)
        return;
    strncpy(dest, text ? text : "", size - 1);
    dest[size - 1] = '\0';
}

int hw_state_path(const char *name, char *path, int size)
{
    const char *dir = getenv("PXI_STATE_DIR");
    if (dir == NULL)
        return 0;
    snprintf(path, size, "%s/%s", dir, name);
    return 1;
}

int hw_write_state(const char *name, const char *text)
{
    char path[4096];
    FILE *f;
    if (!hw_state_path(name, path, sizeof path) || (f = fopen(path, "w")) == NULL)
        return 0;
    fputs(text, f);
    return fclose(f) == 0;
}
