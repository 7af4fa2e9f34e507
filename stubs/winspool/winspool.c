/* Stand-in for the Windows print spooler (winspool.Drv) and the thermal printer behind it.
 * Built by DaldaDor/DaldaDor.csproj as libwinspool.Drv.so, which Mono loads for
 * [DllImport("winspool.Drv")]. Each print job's bytes are appended to <printer name>.prn in the
 * folder named by WINSPOOL_DIR (default: spool under the working folder, created if missing). */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { char ruta[4096]; FILE *archivo; } Impresora;

static int creaCarpeta(char *carpeta)
{
    for (char *p = carpeta + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(carpeta, 0777); *p = '/'; }
    return mkdir(carpeta, 0777) == 0 || errno == EEXIST;
}

int OpenPrinterA(const char *nombre, void **handle, void *defaults)
{
    char carpeta[4096];
    const char *dir = getenv("WINSPOOL_DIR");
    if (handle) *handle = NULL;
    if (!nombre || !*nombre || !handle || strchr(nombre, '/')) return 0;
    snprintf(carpeta, sizeof carpeta, "%s", dir && *dir ? dir : "spool");
    if (!creaCarpeta(carpeta)) return 0;
    Impresora *imp = calloc(1, sizeof *imp);
    if (!imp) return 0;
    snprintf(imp->ruta, sizeof imp->ruta, "%s/%s.prn", carpeta, nombre);
    *handle = imp;
    return 1;
}

unsigned int StartDocPrinterA(void *handle, unsigned int nivel, void *docInfo)
{
    Impresora *imp = handle;
    if (!imp || imp->archivo) return 0;
    imp->archivo = fopen(imp->ruta, "ab");
    return imp->archivo ? 1 : 0;
}

int StartPagePrinter(void *handle) { return handle && ((Impresora *)handle)->archivo; }

int WritePrinter(void *handle, const void *datos, unsigned int cuantos, unsigned int *escritos)
{
    Impresora *imp = handle;
    size_t n = imp && imp->archivo && datos ? fwrite(datos, 1, cuantos, imp->archivo) : 0;
    if (escritos) *escritos = (unsigned int)n;
    return imp && imp->archivo && n == cuantos;
}

int EndPagePrinter(void *handle) { return handle != NULL; }

int EndDocPrinter(void *handle)
{
    Impresora *imp = handle;
    if (!imp || !imp->archivo) return 0;
    int ok = fclose(imp->archivo) == 0;
    imp->archivo = NULL;
    return ok;
}

int ClosePrinter(void *handle)
{
    Impresora *imp = handle;
    if (!imp) return 0;
    if (imp->archivo) fclose(imp->archivo);
    free(imp);
    return 1;
}
