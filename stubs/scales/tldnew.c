/*
 * Stand-in for TLDNew's MTScaleAPI.dll (ScaleModelTldNewBLL). ExecuteTaskInFile runs a task
 * file: Task.xml names the scale list, each <Scale> its address and command file, the command
 * its data file. The items of an "Item" command (<PLU>, <Description>, first <ItemPrice> with
 * UnitOfMeasureCode KGM, 500g or PCS) are recorded as "tldnew" (record.h); other commands
 * (hotkeys) are accepted. The task ends Complete, or Error when a file is missing, and
 * QueryTask answers its status as <MTTaskResult> XML, which Free releases.
 */
#include "record.h"

static struct { char id[64]; const char *status; } tasks[16];
static int next_task;

/* the text of the first <name ...>text</name> in s, copied to out (size 0: not copied);
   returns the end of the element or NULL, its start in *open */
static const char *tag(const char *s, const char *name, char *out, size_t size, const char **open)
{
    char start[64], end[64];
    const char *p, *gt, *close;
    size_t n = strlen(name);
    snprintf(start, sizeof start, "<%s", name);
    snprintf(end, sizeof end, "</%s>", name);
    for (p = s; (p = strstr(p, start)); p++)
        if (p[n + 1] == '>' || p[n + 1] == ' ') break;
    if (!p || !(gt = strchr(p, '>')) || !(close = strstr(gt, end))) return NULL;
    if (size) {
        n = (size_t)(close - gt - 1) < size - 1 ? (size_t)(close - gt - 1) : size - 1;
        memcpy(out, gt + 1, n);
        out[n] = 0;
    }
    if (open) *open = p;
    return close + strlen(end);
}

/* the value of attribute name in the element starting at s, copied to out */
static void attr(const char *s, const char *name, char *out, size_t size)
{
    char key[64];
    const char *gt = strchr(s, '>'), *p, *q;
    snprintf(key, sizeof key, " %s=\"", name);
    *out = 0;
    if ((p = strstr(s, key)) && p < gt && (q = strchr(p += strlen(key), '"')))
        snprintf(out, size, "%.*s", (int)(q - p), p);
}

/* sends the command file of one scale; 0 when done */
static int run_command(const char *task, const char *ip, const char *commandFile)
{
    char *path = sibling(task, commandFile), *command = read_text(path), *data = NULL;
    char text[256], file[256], plu[64], name[256], price[64], unit[16];
    const char *p, *item, *open;
    free(path);
    if (!command || !tag(command, "CommandText", text, sizeof text, NULL) || !tag(command, "DataFile", file, sizeof file, NULL)
        || !(data = read_text(path = sibling(task, file)))) {
        free(command);
        return -1;
    }
    free(path);
    for (p = data; strcmp(text, "Item") == 0 && (p = tag(p, "Item", text, 0, &item)); ) {
        char *one = strndup(item, p - item);
        if (tag(one, "PLU", plu, sizeof plu, NULL) && tag(one, "Description", name, sizeof name, NULL)
            && tag(one, "ItemPrice", price, sizeof price, &open)) {
            attr(open, "UnitOfMeasureCode", unit, sizeof unit);
            record("tldnew", ip, plu, name, strtod(price, NULL),
                   strcmp(unit, "PCS") == 0 ? "pcs" : strcmp(unit, "500g") == 0 ? "500g" : "kg");
        }
        free(one);
    }
    free(command);
    free(data);
    return 0;
}

int ExecuteTaskInFile(const char *szTaskID, const char *szInputFile, const char *szOutputFile, int bSynch)
{
    char *task = read_text(szInputFile), *list = NULL, *path, file[256], ip[64];
    const char *p, *scale, *status = "Error";
    FILE *out;
    if (!task) return 0;
    if (tag(task, "DataFile", file, sizeof file, NULL) && (list = read_text(path = sibling(szInputFile, file)))) {
        free(path);
        status = "Complete";
        for (p = list; (p = tag(p, "Scale", file, 0, &scale)); ) {
            char *one = strndup(scale, p - scale);
            const char *net = strstr(one, "<NetworkParams");
            attr(net ? net : one, "Address", ip, sizeof ip);
            if (!valid_ip(ip) || !tag(one, "DataFile", file, sizeof file, NULL) || run_command(szInputFile, ip, file))
                status = "Error";
            free(one);
        }
    }
    snprintf(tasks[next_task].id, sizeof tasks[0].id, "%s", szTaskID);
    tasks[next_task].status = status;
    next_task = (next_task + 1) % 16;
    path = unix_path(szOutputFile);
    if ((out = fopen(path, "w"))) {
        fprintf(out, "<MTTaskResult><TaskID>%s</TaskID><TaskStatus>%s</TaskStatus></MTTaskResult>", szTaskID, status);
        fclose(out);
    }
    free(path);
    free(list);
    free(task);
    return 1;
}

char *QueryTask(const char *szInput)
{
    char id[64] = "", *out = malloc(256);
    const char *status = "Error";
    tag(szInput, "TaskID", id, sizeof id, NULL);
    for (int i = 0; i < 16; i++)
        if (*id && strcmp(tasks[i].id, id) == 0) status = tasks[i].status;
    snprintf(out, 256, "<MTTaskResult><TaskID>%s</TaskID><TaskStatus>%s</TaskStatus></MTTaskResult>", id, status);
    return out;
}

void Free(void *p)
{
    free(p);
}
