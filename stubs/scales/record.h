/*
 * Shared by the scale vendor stand-ins in this folder (native libraries mapped with dllmap in
 * 004_JalriMexCcTool/App.config). Each one does what its vendor library does for the driver,
 * reading the files the driver hands it, and records every PLU it "sends" to a scale as a line
 *   ip <TAB> code <TAB> name <TAB> price in cents <TAB> unit (kg, 500g or pcs)
 * in $SCALE_STUB_DIR/<name>.txt (the current folder when unset), where a test can read it.
 * Windows paths ('\') are read as Unix paths; ini files are read with kernel32's stand-in.
 */
#include "../kernel32/ini.c"
#include <arpa/inet.h>

static void record(const char *name, const char *ip, const char *code, const char *item,
                   double price, const char *unit)
{
    char path[4096];
    const char *dir = getenv("SCALE_STUB_DIR");
    snprintf(path, sizeof path, "%s/%s.txt", dir && *dir ? dir : ".", name);
    FILE *f = fopen(path, "a");
    if (!f) return;
    fprintf(f, "%s\t%s\t%s\t%ld\t%s\n", ip, code, item, (long)(price * 100 + (price < 0 ? -0.5 : 0.5)), unit);
    fclose(f);
}

/* 1 when ip is a dotted IPv4 address */
static int valid_ip(const char *ip)
{
    struct in_addr a;
    return ip && inet_pton(AF_INET, ip, &a) == 1;
}

/* the whole file without a UTF-8 byte order mark (to be freed), or NULL */
static char *read_text(const char *file)
{
    char *path = unix_path(file), *text;
    FILE *f = fopen(path, "rb");
    long n;
    free(path);
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    rewind(f);
    text = calloc(n + 1, 1);
    n = (long)fread(text, 1, n, f);
    fclose(f);
    if (n >= 3 && memcmp(text, "\xEF\xBB\xBF", 3) == 0) memmove(text, text + 3, n - 2);
    return text;
}

/* the path of name in the folder of file (to be freed) */
static char *sibling(const char *file, const char *name)
{
    char *path = unix_path(file), *slash = strrchr(path, '/');
    size_t dir = slash ? (size_t)(slash - path + 1) : 0;
    char *out = malloc(dir + strlen(name) + 1);
    memcpy(out, path, dir);
    strcpy(out + dir, name);
    free(path);
    return out;
}

/* splits s in place at sep into at most max fields (empty ones kept); returns the count */
static int split(char *s, char sep, char **fields, int max)
{
    int n = 0;
    while (n < max) {
        fields[n++] = s;
        if (!(s = strchr(s, sep))) break;
        *s++ = 0;
    }
    return n;
}
