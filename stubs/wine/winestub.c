/*
 * Stand-in for the Wine exports the bootloader calls (Wine is not on these machines).
 * stubs/wine/wine maps ntdll.dll and msi.dll to this library, and kernel32's
 * wine_get_unix_file_name and wine_get_dos_file_name to it, for Mono.
 * Mono marshals CharSet.Ansi and CharSet.Auto strings as UTF-8 on Linux, CharSet.Unicode as UTF-16.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <ctype.h>

/* Mono frees a returned string, so a malloc'ed copy is handed out. */
char *wine_get_version(void)
{
    return strdup("9.0 (stand-in)");
}

/*
 * A DOS path to the native one, as Wine maps it: drive z: is the root, another drive d: is
 * $WINEPREFIX/dosdevices/d:. Mono's Path.GetFullPath puts its current directory in front of a DOS
 * path, so the drive is taken where it follows a '/'. A path without a drive is already native.
 */
char *wine_get_unix_file_name(const char *dos)
{
    const char *rest = dos;
    char drive = 0;
    for (const char *p = dos; p[0] && p[1]; p++) {
        if (isalpha((unsigned char)p[0]) && p[1] == ':' && (p == dos || p[-1] == '/')) {
            drive = (char)tolower((unsigned char)p[0]);
            rest = p + 2;
            break;
        }
    }
    const char *prefix = getenv("WINEPREFIX");
    size_t size = strlen(rest) + (prefix ? strlen(prefix) : 0) + 32;
    char *result = malloc(size);
    if (!result)
        return NULL;
    if (drive == 0 || drive == 'z')
        strcpy(result, "");
    else
        snprintf(result, size, "%s/dosdevices/%c:", prefix ? prefix : "", drive);
    if (drive != 0 && rest[0] != '\\' && rest[0] != '/')
        strcat(result, "/");
    strcat(result, rest);
    for (char *p = result; *p; p++)
        if (*p == '\\')
            *p = '/';
    return result;
}

/* The Windows side of this stand-in is Mono, which opens native paths: the path comes back unchanged, as UTF-16. */
uint16_t *wine_get_dos_file_name(const char *native)
{
    size_t length = strlen(native);
    uint16_t *result = calloc(length + 1, sizeof(uint16_t));
    if (!result)
        return NULL;
    size_t n = 0;
    for (const unsigned char *p = (const unsigned char *)native; *p; ) {
        uint32_t c = *p++;
        int more = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        if (more)
            c &= 0x3f >> more;
        for (; more > 0 && (*p & 0xc0) == 0x80; more--)
            c = (c << 6) | (*p++ & 0x3f);
        if (c >= 0x10000) {
            c -= 0x10000;
            result[n++] = (uint16_t)(0xd800 | (c >> 10));
            c = 0xdc00 | (c & 0x3ff);
        }
        result[n++] = (uint16_t)c;
    }
    return result;
}

/* No Windows Installer database here, so no shortcut is advertised (ERROR_FUNCTION_FAILED). */
uint32_t MsiGetShortcutTarget(const uint16_t *file, uint16_t *product, uint16_t *feature, uint16_t *component)
{
    return 1627;
}

/* INSTALLSTATE_UNKNOWN */
int32_t MsiGetComponentPath(const uint16_t *product, const uint16_t *component, uint16_t *path, uint32_t *size)
{
    return -1;
}
