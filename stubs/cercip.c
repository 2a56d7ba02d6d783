/*
 * Stand-in for libcercip.dll, the native error-reporting library that CERCIPInterop hands the
 * product's details to; the real one cannot be had here. It keeps each product record in memory
 * and, for OnStartApp and OnExitApp, appends one line that names what the record holds to the
 * file named by CERCIP_LOG, else to standard error. Strings arrive as UTF-8 under Mono.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    char *product, *company, *release, *build, *localeCode, *serial, *regKey;
    char *dumpFile, *modulePath, *completeModulePath, *server, *devConfig;
    int localeId, beta, useAppIcon, useAltFiles, onlyCreateDump;
    void *icon, *cerHandle;
} ProductInfo;

void *CreateProductInfo(void)
{
    return calloc(1, sizeof(ProductInfo));
}

static void Store(char **aField, const char *aValue)
{
    free(*aField);
    *aField = aValue != NULL ? strdup(aValue) : NULL;
}

void ReleaseProductInfo(ProductInfo *aInfo)
{
    char **fields[] = { &aInfo->product, &aInfo->company, &aInfo->release, &aInfo->build,
                        &aInfo->localeCode, &aInfo->serial, &aInfo->regKey, &aInfo->dumpFile,
                        &aInfo->modulePath, &aInfo->completeModulePath, &aInfo->server, &aInfo->devConfig };
    size_t i;

    for (i = 0; i < sizeof(fields) / sizeof(fields[0]); i++)
        free(*fields[i]);
    free(aInfo);
}

void SetCERHandle(ProductInfo *aInfo, void *aHandle) { aInfo->cerHandle = aHandle; }
void SetCompleteModulePath(ProductInfo *aInfo, const char *aPath) { Store(&aInfo->completeModulePath, aPath); }
void SetModulePath(ProductInfo *aInfo, const char *aPath) { Store(&aInfo->modulePath, aPath); }
void SetDumpFile(ProductInfo *aInfo, const char *aPath) { Store(&aInfo->dumpFile, aPath); }
void SetLocaleCode(ProductInfo *aInfo, const char *aCode) { Store(&aInfo->localeCode, aCode); }
void SetRegKey(ProductInfo *aInfo, const char *aKey) { Store(&aInfo->regKey, aKey); }
void SetSerialNum(ProductInfo *aInfo, const char *aSerial) { Store(&aInfo->serial, aSerial); }
void SetServerName(ProductInfo *aInfo, const char *aServer) { Store(&aInfo->server, aServer); }
void SetProductName(ProductInfo *aInfo, const char *aName) { Store(&aInfo->product, aName); }
void SetReleaseVer(ProductInfo *aInfo, const char *aRelease) { Store(&aInfo->release, aRelease); }
void SetCompanyName(ProductInfo *aInfo, const char *aName) { Store(&aInfo->company, aName); }
void SetBuildNumber(ProductInfo *aInfo, const char *aBuild) { Store(&aInfo->build, aBuild); }
void SetDevConfig(ProductInfo *aInfo, const char *aPath) { Store(&aInfo->devConfig, aPath); }
void SetLocaleId(ProductInfo *aInfo, int aId) { aInfo->localeId = aId; }
void SetUseAppIcon(ProductInfo *aInfo, int8_t aOn) { aInfo->useAppIcon = aOn != 0; }
void SetUseAltFiles(ProductInfo *aInfo, int8_t aOn) { aInfo->useAltFiles = aOn != 0; }
void SetIsBeta(ProductInfo *aInfo, int8_t aOn) { aInfo->beta = aOn != 0; }
void SetOnlyCreateDump(ProductInfo *aInfo, int8_t aOn) { aInfo->onlyCreateDump = aOn != 0; }
void SetIconId(ProductInfo *aInfo, void *aIcon) { aInfo->icon = aIcon; }

static const char *Text(const char *aValue)
{
    return aValue != NULL ? aValue : "";
}

static void Report(const char *aEvent, const ProductInfo *aInfo)
{
    const char *logName = getenv("CERCIP_LOG");
    FILE *log = (logName != NULL && *logName) ? fopen(logName, "a") : NULL;
    FILE *out = log != NULL ? log : stderr;

    fprintf(out, "%s product=\"%s\" company=\"%s\" release=\"%s\" build=\"%s\" localeId=%d localeCode=\"%s\""
            " serial=\"%s\" regKey=\"%s\" dumpFile=\"%s\" modulePath=\"%s\" server=\"%s\" beta=%d icon=%p"
            " devConfig=\"%s\" cerHandle=%p\n",
            aEvent, Text(aInfo->product), Text(aInfo->company), Text(aInfo->release), Text(aInfo->build),
            aInfo->localeId, Text(aInfo->localeCode), Text(aInfo->serial), Text(aInfo->regKey),
            Text(aInfo->dumpFile), Text(aInfo->modulePath), Text(aInfo->server), aInfo->beta, aInfo->icon,
            Text(aInfo->devConfig), aInfo->cerHandle);
    if (log != NULL)
        fclose(log);
    else
        fflush(stderr);
}

void OnStartApp(ProductInfo *aInfo) { Report("start", aInfo); }
void OnExitApp(ProductInfo *aInfo) { Report("exit", aInfo); }
