/*
 * Stand-in for RD's rtscaledrv.dll (ScaleModelRDBLL): connect to a scale by IP, transfer PLU
 * records four at a time, hotkey tables, disconnect. The PLU record is laid out as the driver's
 * PLU struct. Each record with a PLU number (LFCode) is recorded as "rd" (record.h): price is in
 * cents, weight unit 4 = kg, 7 = 500 g, 10 = pieces. Calls without a connection return -1.
 */
#include "record.h"

typedef struct {
    char Name[40];
    int LFCode;
    char Code[16];
    int BarCode, UnitPrice, WeightUnit, Deptment, Tare, ShlefTime, PackageType, PackageWeight,
        Tolerance, Message1, Reserved, Reserved1, Message2, Reserved2, MultiLabel, Rebate, Account;
} PLU;

static char scale[64];

int rtscaleConnectEx(const char *lfzkFile, const char *cfgFile, const char *ip)
{
    if (!valid_ip(ip)) return -1;
    snprintf(scale, sizeof scale, "%s", ip);
    return 0;
}

int rtscaleDisConnectEx(const char *ip)
{
    if (!*scale || !ip || strcmp(ip, scale)) return -1;
    *scale = 0;
    return 0;
}

int rtscaleTransferPLUCluster(PLU *plu)
{
    char name[41], code[17];
    if (!*scale) return -1;
    for (int i = 0; i < 4; i++) {
        if (plu[i].LFCode <= 0) continue;
        snprintf(name, sizeof name, "%.40s", plu[i].Name);
        snprintf(code, sizeof code, "%.16s", plu[i].Code);
        record("rd", scale, code, name, plu[i].UnitPrice / 100.0,
               plu[i].WeightUnit == 10 ? "pcs" : plu[i].WeightUnit == 7 ? "500g" : "kg");
    }
    return 0;
}

int rtscaleTransferHotkey(int *hotkeyTable, int tableIndex)
{
    return *scale && tableIndex >= 0 && tableIndex < 3 ? 0 : -1;
}
