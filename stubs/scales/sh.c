/*
 * Stand-in for SH's DB3API.dll (ScaleModelSHBLL). DB3DownloadPLUSimple reads the download
 * definition ini, whose [DownloadDefine] lines are "ip=PLU file", sends each file's rows
 * ("code,name,code,price,,,,type,shelf days,1"; type 0 = weighed) to that scale, recorded as
 * "sh" (record.h), and writes "ip=OK" (or "ip=ERROR" for an unreadable file) to the result file.
 */
#include "record.h"

static int send_file(const char *ip, const char *file)
{
    char *text = read_text(file), *line, *save, *f[12];
    if (!text || !valid_ip(ip)) { free(text); return -1; }
    for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        if (split(line, ',', f, 12) < 10) continue;
        record("sh", ip, f[0], f[1], strtod(f[3], NULL), strcmp(f[7], "0") ? "pcs" : "kg");
    }
    free(text);
    return 0;
}

void DB3DownloadPLUSimple(const char *downloadDefineFileName, const char *resultDefineFileName)
{
    char *text = read_text(downloadDefineFileName), *line, *save, *eq, *path = unix_path(resultDefineFileName);
    FILE *out = fopen(path, "w");
    int inside = 0;
    free(path);
    for (line = text ? strtok_r(text, "\r\n", &save) : NULL; line && out; line = strtok_r(NULL, "\r\n", &save)) {
        if (*line == '[') inside = strncasecmp(line, "[DownloadDefine]", 16) == 0;
        else if (inside && (eq = strchr(line, '='))) {
            *eq = 0;
            fprintf(out, "%s=%s\r\n", line, send_file(line, eq + 1) ? "ERROR" : "OK");
        }
    }
    if (out) fclose(out);
    free(text);
}
