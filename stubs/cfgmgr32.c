/*
 * A stand-in for Windows' Cfgmgr32.dll, so that ToolsDevice runs off Windows. It holds the five
 * functions that ToolsDevice imports, over a device tree read from the text file that the
 * environment variable CFGMGR32_TREE names: one device instance ID a line, the first line the
 * root, two spaces of indent a level deeper. A node's handle is its line number, from 1.
 * The test project builds it with gcc as Cfgmgr32.dll.so, the name .NET tries for "Cfgmgr32.dll".
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CR_SUCCESS 0
#define CR_NO_SUCH_DEVNODE 0x0D
#define CR_BUFFER_SMALL 0x1A

static char *text;
static char **ids;
static int *depths;
static int count;

/* Reads the tree file anew at every call; returns the number of nodes, 0 when there is no file. */
static int load(void)
{
    free(text);
    free(ids);
    free(depths);
    text = NULL;
    ids = NULL;
    depths = NULL;
    count = 0;
    const char *path = getenv("CFGMGR32_TREE");
    FILE *file = path ? fopen(path, "rb") : NULL;
    if (!file)
        return 0;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    rewind(file);
    text = malloc(size + 1);
    text[fread(text, 1, size, file)] = 0;
    fclose(file);
    ids = malloc(sizeof *ids * (size + 1));
    depths = malloc(sizeof *depths * (size + 1));
    for (char *line = strtok(text, "\r\n"); line; line = strtok(NULL, "\r\n"))
    {
        size_t spaces = strspn(line, " ");
        depths[count] = spaces / 2;
        ids[count++] = line + spaces;
    }
    return count;
}

/* The index of a handle's line, or -1 when there is no such node. */
static int node(uint32_t devInst)
{
    return load() && devInst >= 1 && devInst <= (uint32_t)count ? (int)devInst - 1 : -1;
}

int CM_Locate_DevNode(uint32_t *pdnDevInst, void *pDeviceID, int ulFlags)
{
    if (!load())
        return CR_NO_SUCH_DEVNODE;
    *pdnDevInst = 1;
    return CR_SUCCESS;
}

int CM_Get_Child(uint32_t *pdnDevInst, uint32_t dnDevInst, uint32_t ulFlags)
{
    int i = node(dnDevInst);
    if (i < 0 || i + 1 >= count || depths[i + 1] != depths[i] + 1)
        return CR_NO_SUCH_DEVNODE;
    *pdnDevInst = i + 2;
    return CR_SUCCESS;
}

int CM_Get_Sibling(uint32_t *pdnDevInst, uint32_t dnDevInst, uint32_t ulFlags)
{
    int i = node(dnDevInst);
    if (i < 0)
        return CR_NO_SUCH_DEVNODE;
    for (int j = i + 1; j < count && depths[j] >= depths[i]; j++)
    {
        if (depths[j] == depths[i])
        {
            *pdnDevInst = j + 1;
            return CR_SUCCESS;
        }
    }
    return CR_NO_SUCH_DEVNODE;
}

int CM_Get_Device_ID(uint32_t dnDevInst, char *buffer, int bufferLen, uint32_t ulFlags)
{
    int i = node(dnDevInst);
    if (i < 0)
        return CR_NO_SUCH_DEVNODE;
    if (strlen(ids[i]) + 1 > (size_t)bufferLen)
        return CR_BUFFER_SMALL;
    strcpy(buffer, ids[i]);
    return CR_SUCCESS;
}

int CM_Get_DevNode_Status(uint32_t *pulStatus, uint32_t *pulProblemNumber, uint32_t dnDevInst, uint32_t ulFlags)
{
    if (node(dnDevInst) < 0)
        return CR_NO_SUCH_DEVNODE;
    *pulStatus = 0;
    *pulProblemNumber = 0;
    return CR_SUCCESS;
}
