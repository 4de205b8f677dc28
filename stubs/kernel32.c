/*
 * Stand-in for GetPrivateProfileString of Windows' kernel32.dll, which this machine lacks.
 * stubs/kernel32.targets builds it as libkernel32.dll.so next to the program that loads the
 * plug-in, where .NET's probe for "kernel32.dll" finds it. It reads the value of a key in a
 * [section] of a settings file; section and key match without regard to case, and the spaces
 * around them and around the value are trimmed. The value, or the default when the file or key
 * is missing, is copied into the buffer cut to nSize-1 characters, and the number of characters
 * copied is returned.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
    char *end;

    while (isspace((unsigned char)*text))
        text++;
    end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

int GetPrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpDefault,
                            char *lpReturnedString, int nSize, const char *lpFileName)
{
    char line[1024], *text, *mark;
    const char *value = lpDefault ? lpDefault : "";
    int inSection = 0, found = 0, length;
    FILE *file = fopen(lpFileName, "r");

    while (file && !found && fgets(line, sizeof line, file)) {
        text = trim(line);
        if (*text == '[' && (mark = strchr(text, ']')) != NULL) {
            *mark = '\0';
            inSection = strcasecmp(trim(text + 1), lpAppName) == 0;
        } else if (inSection && (mark = strchr(text, '=')) != NULL) {
            *mark = '\0';
            if (strcasecmp(trim(text), lpKeyName) == 0) {
                value = trim(mark + 1);
                found = 1;
            }
        }
    }
    if (file)
        fclose(file);
    if (nSize <= 0)
        return 0;
    length = (int)strnlen(value, (size_t)nSize - 1);
    memcpy(lpReturnedString, value, (size_t)length);
    lpReturnedString[length] = '\0';
    return length;
}
