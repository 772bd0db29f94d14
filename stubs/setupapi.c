/*
 * Stand-in for Windows' setupapi.dll, for the tests: built as libsetupapi.so, where Mono looks for
 * [DllImport("setupapi.dll")]. It has the one call that the driver install makes.
 * SetupCopyOEMInf copies the given .inf into %SystemRoot%/inf as the next free oemN.inf, as
 * Windows does, and fails when the source can't be read. Backslashes in paths are taken as '/'.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static void to_slashes(char *path)
{
    for (; *path; path++)
        if (*path == '\\')
            *path = '/';
}

int SetupCopyOEMInf(const char *SourceInfFileName, const char *OEMSourceMediaLocation,
                    unsigned int OEMSourceMediaType, unsigned int CopyStyle,
                    char *DestinationInfFileName, unsigned int DestinationInfFileNameSize,
                    unsigned int *RequiredSize, char **DestinationInfFileNameComponent)
{
    char source[4096], target[4096];
    const char *root = getenv("SystemRoot");
    struct stat st;
    FILE *in, *out;
    char buffer[4096];
    size_t count;
    int n;

    snprintf(source, sizeof source, "%s", SourceInfFileName);
    to_slashes(source);
    in = fopen(source, "rb");
    if (in == NULL)
        return 0;

    for (n = 0;; n++)
    {
        snprintf(target, sizeof target, "%s/inf/oem%d.inf", root ? root : "", n);
        to_slashes(target);
        if (stat(target, &st) != 0)
            break;
    }

    out = fopen(target, "wb");
    if (out == NULL)
    {
        fclose(in);
        return 0;
    }
    while ((count = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, count, out);
    fclose(in);
    fclose(out);

    if (RequiredSize != NULL)
        *RequiredSize = (unsigned int)strlen(target) + 1;
    if (DestinationInfFileName != NULL && DestinationInfFileNameSize > strlen(target))
        strcpy(DestinationInfFileName, target);
    return 1;
}
