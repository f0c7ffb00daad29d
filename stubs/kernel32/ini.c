/*
 * Stand-in for kernel32's GetPrivateProfileString / WritePrivateProfileString
 * (Windows ini functions), so that IniUtil reads and writes real ini files under Mono.
 * Mapped with a dllmap ("kernel32" -> libkernel32ini.so). Sections and keys are matched
 * without case, a missing key gives the default, values are trimmed and surrounding quotes
 * dropped, '\' in paths is a directory separator, a NULL value deletes the key and a NULL
 * key deletes the section, as on Windows.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char **lines; int count; } Ini;

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\') *c = '/';
    return p;
}

static void load(Ini *ini, const char *path)
{
    char buf[8192];
    FILE *f = fopen(path, "r");
    ini->lines = NULL;
    ini->count = 0;
    if (!f) return;
    while (fgets(buf, sizeof buf, f)) {
        size_t n = strlen(buf);
        while (n && (buf[n - 1] == '\n' || buf[n - 1] == '\r')) buf[--n] = 0;
        ini->lines = realloc(ini->lines, sizeof(char *) * (ini->count + 1));
        ini->lines[ini->count++] = strdup(buf);
    }
    fclose(f);
}

static void release(Ini *ini)
{
    for (int i = 0; i < ini->count; i++) free(ini->lines[i]);
    free(ini->lines);
}

static const char *skip(const char *s)
{
    while (*s && isspace((unsigned char)*s)) s++;
    return s;
}

/* length of s without trailing blanks */
static size_t trimmed(const char *s, size_t n)
{
    while (n && isspace((unsigned char)s[n - 1])) n--;
    return n;
}

/* 1 when the line is "[name]" */
static int is_section(const char *line, const char *name)
{
    const char *s = skip(line), *e;
    if (*s != '[' || !(e = strchr(s, ']'))) return 0;
    s = skip(s + 1);
    size_t n = trimmed(s, e - s);
    return name == NULL || (strlen(name) == n && strncasecmp(s, name, n) == 0);
}

/* the value when the line is "key=value", else NULL */
static const char *key_value(const char *line, const char *key)
{
    const char *s = skip(line), *eq = strchr(s, '=');
    if (!eq || *s == ';' || *s == '[') return NULL;
    size_t n = trimmed(s, eq - s);
    if (strlen(key) != n || strncasecmp(s, key, n) != 0) return NULL;
    return skip(eq + 1);
}

/* index of the section line, or -1; *end gets the first line after the section */
static int find_section(Ini *ini, const char *section, int *end)
{
    for (int i = 0; i < ini->count; i++) {
        if (!is_section(ini->lines[i], section)) continue;
        int j = i + 1;
        while (j < ini->count && !is_section(ini->lines[j], NULL)) j++;
        *end = j;
        return i;
    }
    return -1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    Ini ini;
    char *path = unix_path(file);
    const char *value = def ? def : "";
    int start, end, found = 0;
    if (size <= 0) { free(path); return 0; }
    load(&ini, path);
    start = find_section(&ini, section, &end);
    for (int i = start + 1; start >= 0 && i < end && !found; i++) {
        const char *v = key_value(ini.lines[i], key);
        if (v) { value = v; found = 1; }
    }
    size_t n = trimmed(value, strlen(value));
    if (found && n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0]) {
        value++;
        n -= 2;
    }
    if (n > (size_t)size - 1) n = size - 1;
    memcpy(ret, value, n);
    ret[n] = 0;
    release(&ini);
    free(path);
    return (int)n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value,
                               const char *file)
{
    Ini ini;
    char *path = unix_path(file);
    int start, end, done = 0;
    FILE *f;
    if (!section) { free(path); return 0; }
    load(&ini, path);
    start = find_section(&ini, section, &end);
    f = fopen(path, "w");
    if (!f) { release(&ini); free(path); return 0; }
    for (int i = 0; i < ini.count; i++) {
        int inside = start >= 0 && i >= start && i < end;
        if (inside && !key) continue;                 /* the section is deleted */
        if (inside && i > start && key_value(ini.lines[i], key)) {
            if (value) fprintf(f, "%s=%s\r\n", key, value);
            done = 1;                                 /* replaced, or deleted */
            continue;
        }
        fprintf(f, "%s\r\n", ini.lines[i]);
        if (inside && i == end - 1 && !done && value) {
            fprintf(f, "%s=%s\r\n", key, value);
            done = 1;
        }
    }
    if (start < 0 && key && value)
        fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
    fclose(f);
    release(&ini);
    free(path);
    return 1;
}
