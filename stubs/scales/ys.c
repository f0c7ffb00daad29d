/*
 * Stand-in for YS's JHScale.dll (ScaleModelYsBLL). JHScale_TxDevice sends a PLU file of
 * tab-separated lines "PLU, plu, department, plu, name, price, type (1 = weighed, 2 = counted),
 * 1, shelf days, hotkey" to the scale at ip; they are recorded as "ys" (record.h).
 * Returns 0 when sent, 1 for a bad address, 2 for a missing file or a malformed line.
 */
#include "record.h"

int JHScale_TxDevice(const char *ip, const char *fileName)
{
    char *text, *line, *save, *f[12];
    int n = 0;
    if (!valid_ip(ip)) return 1;
    if (!(text = read_text(fileName))) return 2;
    char *copy = strdup(text);
    for (line = strtok_r(copy, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save), n++)
        if (split(line, '\t', f, 12) < 10 || strcmp(f[0], "PLU")) { free(copy); free(text); return 2; }
    free(copy);
    for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        split(line, '\t', f, 12);
        record("ys", ip, f[1], f[4], strtod(f[5], NULL), strcmp(f[6], "1") ? "pcs" : "kg");
    }
    free(text);
    return n ? 0 : 2;
}
