/* Stand-in for winspool.drv, the Windows print spooler, as RawPrinterHelper (IPrintLogger.cs) uses
 * it for RAW jobs: OpenPrinter, StartDocPrinter, StartPagePrinter, WritePrinter, EndPagePrinter,
 * EndDocPrinter, ClosePrinter. Not the Windows spooler: each printer is a file named after it
 * in $WINSPOOL_DIR (default: the current folder; '/' and '\' in the name become '_'), and each
 * job's bytes are appended to it unchanged. Failures set the Win32 error code (read through
 * errno by Mono's SetLastError). */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { ERROR_INVALID_HANDLE = 6, ERROR_INVALID_PRINTER_NAME = 1801, ERROR_INVALID_DATATYPE = 1804,
       ERROR_SPL_NO_STARTDOC = 3003 };

typedef struct {
    char *pDocName;
    char *pOutputFile;
    char *pDataType;
} DOC_INFO_1;

typedef struct {
    char path[4096];
    FILE *job;
    int page;
} PRINTER;

static int fail(int code)
{
    errno = code;
    return 0;
}

int OpenPrinter(const char *name, PRINTER **h, void *defaults)
{
    if (!h) return fail(ERROR_INVALID_HANDLE);
    *h = NULL;
    if (!name || !*name) return fail(ERROR_INVALID_PRINTER_NAME);
    const char *dir = getenv("WINSPOOL_DIR");
    PRINTER *p = calloc(1, sizeof *p);
    snprintf(p->path, sizeof p->path, "%s/", dir && *dir ? dir : ".");
    size_t at = strlen(p->path);
    for (; *name && at < sizeof p->path - 1; name++) p->path[at++] = *name == '/' || *name == '\\' ? '_' : *name;
    p->path[at] = 0;
    *h = p;
    return 1;
}

/* Only RAW data is taken: the bytes go to the printer as they are. */
int StartDocPrinter(PRINTER *p, int level, DOC_INFO_1 *di)
{
    if (!p || p->job || level != 1 || !di) return fail(ERROR_INVALID_HANDLE);
    if (di->pDataType && strcmp(di->pDataType, "RAW") != 0) return fail(ERROR_INVALID_DATATYPE);
    p->job = fopen(p->path, "ab");
    if (!p->job) return fail(ERROR_INVALID_PRINTER_NAME);
    return 1;
}

int StartPagePrinter(PRINTER *p)
{
    if (!p || !p->job) return fail(ERROR_SPL_NO_STARTDOC);
    p->page = 1;
    return 1;
}

int WritePrinter(PRINTER *p, const void *bytes, int count, int *written)
{
    if (written) *written = 0;
    if (!p || !p->job || !p->page) return fail(ERROR_SPL_NO_STARTDOC);
    size_t n = fwrite(bytes, 1, (size_t)count, p->job);
    if (written) *written = (int)n;
    return n == (size_t)count ? 1 : fail(ERROR_INVALID_HANDLE);
}

int EndPagePrinter(PRINTER *p)
{
    if (!p || !p->page) return fail(ERROR_SPL_NO_STARTDOC);
    p->page = 0;
    return 1;
}

int EndDocPrinter(PRINTER *p)
{
    if (!p || !p->job) return fail(ERROR_SPL_NO_STARTDOC);
    fclose(p->job);
    p->job = NULL;
    p->page = 0;
    return 1;
}

/* A job left open is still handed to the printer. */
int ClosePrinter(PRINTER *p)
{
    if (!p) return fail(ERROR_INVALID_HANDLE);
    if (p->job) fclose(p->job);
    free(p);
    return 1;
}
