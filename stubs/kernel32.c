/* Stand-in for kernel32's GetPrivateProfileString (Windows), which Linux lacks: reads a value from
   an INI file, handing the parsing on to libinih. Section and key match whatever their case; a
   missing file, section or key gives the default; the value is cut to the buffer's size. */
#include <ini.h>
#include <string.h>
#include <strings.h>

struct lookup
{
    const char *section, *key;
    char *value;
    int size, found;
};

static void copy(char *to, const char *from, int size)
{
    strncpy(to, from, size - 1);
    to[size - 1] = '\0';
}

static int find(void *user, const char *section, const char *key, const char *value)
{
    struct lookup *lookup = user;
    if (!lookup->found && strcasecmp(section, lookup->section) == 0 && strcasecmp(key, lookup->key) == 0)
    {
        copy(lookup->value, value, lookup->size);
        lookup->found = 1;
    }
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size, const char *filePath)
{
    struct lookup lookup = { section, key, retVal, size, 0 };
    ini_parse(filePath, find, &lookup);
    if (!lookup.found)
    {
        copy(retVal, def, size);
    }
    return strlen(retVal);
}
