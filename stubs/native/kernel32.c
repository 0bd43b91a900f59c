/*
 * Stand-in for kernel32.dll's GetPrivateProfileString, which Common.ReadINISetting calls and which
 * doesn't exist here. Built as libkernel32.so beside the program, where Mono finds it by name. It
 * reads a plain INI file: [section] lines, then key=value lines; section and key names match
 * without regard to case, and spaces around names and values are dropped.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include "utf16.h"

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* Returns a copy of the key's value in the section, or NULL when the file, section or key is missing. */
static char *find_value(const char *file, const char *section, const char *key)
{
    char line[1024];
    char *value = NULL;
    int in_section = 0;
    FILE *f = fopen(file, "r");
    if (!f) return NULL;
    while (!value && fgets(line, sizeof line, f)) {
        char *s = trim(line), *eq;
        if (*s == '[') {
            char *close = strchr(s, ']');
            if (close) *close = 0;
            in_section = strcasecmp(trim(s + 1), section) == 0;
        } else if (in_section && (eq = strchr(s, '=')) != NULL) {
            *eq = 0;
            if (strcasecmp(trim(s), key) == 0) value = strdup(trim(eq + 1));
        }
    }
    fclose(f);
    return value;
}

uint32_t GetPrivateProfileString(const uint16_t *app_name, const uint16_t *key_name, const uint16_t *default_value,
                                 uint16_t *returned, uint32_t size, const uint16_t *file_name)
{
    char *file = utf16_to_utf8(file_name), *section = utf16_to_utf8(app_name), *key = utf16_to_utf8(key_name);
    char *value = (file && section && key) ? find_value(file, section, key) : NULL;
    static const uint16_t empty[1] = { 0 };
    char *text = value ? value : utf16_to_utf8(default_value ? default_value : empty);
    uint32_t copied = 0;
    if (size > 0 && text) {
        size_t len = strlen(text);
        uint16_t *wide = malloc((len + 1) * sizeof(uint16_t));
        if (wide) {
            size_t units = utf8_to_utf16((const unsigned char *)text, len, wide);
            copied = units < size - 1 ? (uint32_t)units : size - 1;
            memcpy(returned, wide, copied * sizeof(uint16_t));
            free(wide);
        }
        returned[copied] = 0;
    }
    free(text);
    free(file);
    free(section);
    free(key);
    return copied;
}
