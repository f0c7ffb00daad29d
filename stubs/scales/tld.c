/*
 * Stand-in for TLD's TransferEth.dll (ScaleModelTldBLL). Transfer_Ethernet reads the transfer
 * list (lines "n:PLU file") and sends each file to scale n, whose address is the [n] section of
 * scaleaddress.ini beside the list. Rows ("code,code,0,price,0,0,1,shelf,0,0,type,0,0,name,...";
 * type 0 = weighed) are recorded as "tld" (record.h). Returns the number of files sent, or -1.
 */
#include "record.h"

int Transfer_Ethernet(char *str, int nkey)
{
    char *list = read_text(str), *ini = sibling(str, "scaleaddress.ini"), ip[64];
    char *line, *save, *text, *row, *rsave, *f[32];
    int sent = 0;
    for (line = list ? strtok_r(list, "\r\n", &save) : NULL; line; line = strtok_r(NULL, "\r\n", &save)) {
        char *colon = strchr(line, ':');
        if (!colon) continue;
        *colon = 0;
        if (!GetPrivateProfileString(line, "IP", "", ip, sizeof ip, ini) || !(text = read_text(colon + 1))) {
            sent = -1;
            break;
        }
        for (row = strtok_r(text, "\r\n", &rsave); row; row = strtok_r(NULL, "\r\n", &rsave)) {
            if (split(row, ',', f, 32) < 14) continue;
            record("tld", ip, f[0], f[13], strtod(f[3], NULL), strcmp(f[10], "0") ? "pcs" : "kg");
        }
        free(text);
        sent++;
    }
    free(list);
    free(ini);
    return list ? sent : -1;
}
