/* Stand-in for kernel32 outside Windows: only GetPrivateProfileString, which ConfigTool calls.
 * Copies the value of key in [section] of the INI file into buf, else def; returns its length.
 * Backslashes in the path are read as '/'. */
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t') s++;
    end = s + strlen(s);
    while (end > s && strchr(" \t\r\n", end[-1])) *--end = '\0';
    return s;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *buf, int size, const char *path)
{
    char file[4096], line[1024], *p, *eq;
    const char *value = def ? def : "";
    int in_section = 0;
    FILE *f;

    snprintf(file, sizeof file, "%s", path);
    for (p = file; *p; p++) if (*p == '\\') *p = '/';

    if ((f = fopen(file, "r")) != NULL) {
        while (fgets(line, sizeof line, f)) {
            p = trim(line);
            if (*p == '[') {
                if ((eq = strchr(p, ']')) != NULL) *eq = '\0';
                in_section = strcasecmp(trim(p + 1), section) == 0;
            } else if (in_section && *p != ';' && (eq = strchr(p, '=')) != NULL) {
                *eq = '\0';
                if (strcasecmp(trim(p), key) == 0) { value = trim(eq + 1); break; }
            }
        }
    }
    snprintf(buf, size, "%s", value);
    if (f) fclose(f);
    return (int)strlen(buf);
}
