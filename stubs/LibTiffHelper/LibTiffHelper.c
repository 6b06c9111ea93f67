/*
 * Stands in for LibTiffHelper, the small native helper over libtiff that LibTIFF.LibTiff (020)
 * calls: string and float fields, and libtiff's error/warning handlers forwarded to managed
 * callbacks. Built against Debian's libtiff-dev by LibTiffHelper.targets.
 */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <tiffio.h>

typedef void (*ManagedLogCallback)(const char *module, const char *message);

static ManagedLogCallback errorCallback;
static ManagedLogCallback warningCallback;

/* libtiff hands a printf format and its arguments; the managed side gets the finished text. */
static void Forward(ManagedLogCallback callback, const char *module, const char *fmt, va_list ap)
{
    char message[2048];
    if (callback == NULL)
        return;
    vsnprintf(message, sizeof message, fmt, ap);
    callback(module, message);
}

static void ErrorHandler(const char *module, const char *fmt, va_list ap)
{
    Forward(errorCallback, module, fmt, ap);
}

static void WarningHandler(const char *module, const char *fmt, va_list ap)
{
    Forward(warningCallback, module, fmt, ap);
}

/* A null callback removes libtiff's handler, so errors then go nowhere. */
void TIFFSetErrorManagedHandler(ManagedLogCallback callback)
{
    errorCallback = callback;
    TIFFSetErrorHandler(callback ? ErrorHandler : NULL);
}

void TIFFSetWarningManagedHandler(ManagedLogCallback callback)
{
    warningCallback = callback;
    TIFFSetWarningHandler(callback ? WarningHandler : NULL);
}

/* Returns 1 and the text with its length in bytes when the ASCII tag is set, else 0. */
int TIFFGetStringField(TIFF *tif, uint32_t tag, char **value, int *count)
{
    const TIFFField *field = TIFFFindField(tif, tag, TIFF_ANY);
    int ok;
    *value = NULL;
    *count = 0;
    if (field == NULL || TIFFFieldDataType(field) != TIFF_ASCII)
        return 0;
    if (!TIFFFieldPassCount(field)) {
        ok = TIFFGetField(tif, tag, value);
        if (ok && *value != NULL)
            *count = (int)strlen(*value);
    } else if (TIFFFieldReadCount(field) == TIFF_VARIABLE2) {
        uint32_t n = 0;
        ok = TIFFGetField(tif, tag, &n, value);
        *count = (int)n;
    } else {
        uint16_t n = 0;
        ok = TIFFGetField(tif, tag, &n, value);
        *count = n;
    }
    return ok ? 1 : 0;
}

/* Sets a float tag from values[0]; libtiff takes single float values as a promoted double. */
int TIFFSetFloatField(TIFF *tif, uint32_t tag, const float *values)
{
    const TIFFField *field = TIFFFindField(tif, tag, TIFF_ANY);
    if (field != NULL && TIFFFieldPassCount(field))
        return TIFFSetField(tif, tag, 1, values);
    return TIFFSetField(tif, tag, (double)values[0]);
}
