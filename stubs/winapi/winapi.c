/* Stand-in for the three Windows calls of XwaInstallerLibCore's NativeMethods, for Mono on Linux
 * only: kernel32's AllocConsole and FreeConsole (the process already has its console, so they only
 * succeed) and shlwapi's StrFormatByteSizeW (a size as Windows shows it: "532 bytes", "1.30 KB",
 * "22.9 KB", "2.28 MB"; three significant digits, truncated). XwaInstallerLibCore.dll.config maps
 * both libraries to this one. */
#include <stdint.h>
#include <stdio.h>

int AllocConsole(void)
{
    return 1;
}

int FreeConsole(void)
{
    return 1;
}

/* Mono hands a UTF-16 buffer of bufferSize characters for a Unicode StringBuilder. */
uint16_t *StrFormatByteSizeW(int64_t size, uint16_t *buffer, uint32_t bufferSize)
{
    static const char *units[] = { "KB", "MB", "GB", "TB", "PB", "EB" };
    char text[32];
    uint32_t i;

    if (size < 1024) {
        snprintf(text, sizeof text, "%lld bytes", (long long)size);
    } else {
        double value = (double)size;
        int unit = -1;
        while (value >= 1024 && unit < 5) {
            value /= 1024;
            unit++;
        }
        if (value < 10) {
            snprintf(text, sizeof text, "%d.%02d %s", (int)value, (int)(value * 100) % 100, units[unit]);
        } else if (value < 100) {
            snprintf(text, sizeof text, "%d.%d %s", (int)value, (int)(value * 10) % 10, units[unit]);
        } else {
            snprintf(text, sizeof text, "%d %s", (int)value, units[unit]);
        }
    }

    for (i = 0; i + 1 < bufferSize && text[i] != '\0'; i++) {
        buffer[i] = (uint16_t)text[i];
    }
    if (bufferSize > 0) {
        buffer[i] = 0;
    }
    return buffer;
}
