/*
 * Stand-in for HH's TransferScale.dll (ScaleModelHHBLL). SendDataToScale sends a PLU file
 * (data type 1207, comma-separated rows) to each scale numbered in ScaleNoList, whose address
 * is the [n] section of ScaleAddress.ini beside the file. Rows are recorded as "hh" (record.h):
 * code = field 1, name = 5, price = 6, weighed when field 14 is 1 (per 500 g when field 40 is 3).
 * Returns 0 when sent, -1 for a missing file or scale address, -2 for another data type.
 */
#include "record.h"

int SendDataToScale(const char *scaleNoList, int dataType, const char *dataFileName, int dataFormat)
{
    char nos[256], ip[64], *save, *no, *text, *line, *lsave, *f[48];
    char *ini = sibling(dataFileName, "ScaleAddress.ini");
    int ret = 0;
    if (dataType != 1207) ret = -2;
    snprintf(nos, sizeof nos, "%s", scaleNoList ? scaleNoList : "");
    for (no = strtok_r(nos, ",", &save); no && !ret; no = strtok_r(NULL, ",", &save)) {
        if (!GetPrivateProfileString(no, "IP", "", ip, sizeof ip, ini) || !(text = read_text(dataFileName))) {
            ret = -1;
            break;
        }
        for (line = strtok_r(text, "\r\n", &lsave); line; line = strtok_r(NULL, "\r\n", &lsave)) {
            if (split(line, ',', f, 48) < 41) continue;
            record("hh", ip, f[0], f[4], strtod(f[5], NULL),
                   strcmp(f[13], "1") ? "pcs" : strcmp(f[39], "3") ? "kg" : "500g");
        }
        free(text);
    }
    free(ini);
    return ret;
}
