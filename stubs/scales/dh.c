/*
 * Stand-in for DH's PLU library dhplunet.dll (ScaleModelDhBLL), Chinese (Cache\Dll\SCALE\DH)
 * and English (DH_en, built with -DDH_RECORD="dh_en") alike. SendPluFile sends a PLU file of
 * lines "plu,barcode,name,price,type (0 = weighed, 1 = counted),shelf days,department" to the
 * scale at ip; they are recorded as "dh" or "dh_en" (record.h).
 * Returns 0 when sent, -1 for a bad address, -2 for a missing file or a malformed line.
 */
#include "record.h"

#ifndef DH_RECORD
#define DH_RECORD "dh"
#endif

int SendPluFile(const char *ip, const char *fileName)
{
    char *text, *line, *save, *f[8];
    int ret = 0;
    if (!valid_ip(ip)) return -1;
    if (!(text = read_text(fileName))) return -2;
    for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        if (split(line, ',', f, 8) < 7) { ret = -2; continue; }
        record(DH_RECORD, ip, f[0], f[2], strtod(f[3], NULL), strcmp(f[4], "0") ? "pcs" : "kg");
    }
    free(text);
    return ret;
}
