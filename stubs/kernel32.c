/*
 * Stand-in for Windows' INI-file functions of kernel32 (GetPrivateProfileStringA,
 * WritePrivateProfileStringA, GetPrivateProfileSectionA), which Mono doesn't have.
 * Built into libkernel32.so beside tablestarter.exe; src/App.config maps "kernel32" to it.
 * "[name]" lines open sections; entries before the first header belong to section "".
 * Section names and keys match whatever their case; keys and values are trimmed of spaces.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Opens a file named by a Windows path: a backslash is a folder separator. */
static FILE *open_path(const char *path, const char *mode)
{
    char *name = strdup(path);
    char *c;
    FILE *f;
    for (c = name; *c; c++)
        if (*c == '\\')
            *c = '/';
    f = fopen(name, mode);
    free(name);
    return f;
}

/* The whole file as a NUL-ended string, or NULL when it can't be read. */
static char *read_file(const char *path)
{
    FILE *f = open_path(path, "rb");
    char *text;
    long size;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = malloc(size + 1);
    size = (long)fread(text, 1, size, f);
    text[size] = '\0';
    fclose(f);
    return text;
}

static char *trim(char *s)
{
    char *end = s + strlen(s);
    while (isspace((unsigned char)*s))
        s++;
    while (end > s && isspace((unsigned char)end[-1]))
        end--;
    *end = '\0';
    return s;
}

/*
 * Cuts the line at p out of its buffer and reads it: *section is set for a "[name]" line,
 * *key and *value for an entry; both stay NULL for any other line. Returns the next line.
 */
static char *parse_line(char *p, char **section, char **key, char **value)
{
    char *next = strchr(p, '\n');
    char *c;
    if (next)
        *next++ = '\0';
    else
        next = p + strlen(p);
    *section = *key = *value = NULL;
    p = trim(p);
    if (*p == '[')
    {
        c = strchr(p, ']');
        if (c)
            *c = '\0';
        *section = trim(p + 1);
    }
    else if ((c = strchr(p, '=')) != NULL)
    {
        *c = '\0';
        *key = trim(p);
        *value = trim(c + 1);
    }
    return next;
}

static int copy_out(char *buffer, int size, const char *text)
{
    int n = (int)strlen(text);
    if (n > size - 1)
        n = size - 1;
    memcpy(buffer, text, n);
    buffer[n] = '\0';
    return n;
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
    char *buffer, int size, const char *path)
{
    char *text = read_file(path);
    char *p, *sec, *k, *v;
    int in_section = section[0] == '\0';
    int n;
    if (text)
    {
        for (p = text; *p; )
        {
            p = parse_line(p, &sec, &k, &v);
            if (sec)
                in_section = strcasecmp(sec, section) == 0;
            else if (k && in_section && strcasecmp(k, key) == 0)
            {
                n = copy_out(buffer, size, v);
                free(text);
                return n;
            }
        }
        free(text);
    }
    return copy_out(buffer, size, def);
}

int GetPrivateProfileSectionA(const char *section, char *buffer, int size, const char *path)
{
    char *text = read_file(path);
    char *p, *sec, *k, *v;
    int in_section = section[0] == '\0';
    int n = 0;
    for (p = text; p && *p; )
    {
        p = parse_line(p, &sec, &k, &v);
        if (sec)
            in_section = strcasecmp(sec, section) == 0;
        else if (k && in_section)
        {
            /* "key=value" and its NUL, as much as leaves room for the last NUL */
            char *entry = malloc(strlen(k) + strlen(v) + 2);
            int i, length = sprintf(entry, "%s=%s", k, v);
            for (i = 0; i <= length && n < size - 1; i++)
                buffer[n++] = entry[i];
            free(entry);
        }
    }
    buffer[n] = '\0';
    free(text);
    return n;
}

long WritePrivateProfileStringA(const char *section, const char *key, const char *value,
    const char *path)
{
    char *old = read_file(path);
    char *copy, *p, *line, *sec, *k, *v;
    int in_section = section[0] == '\0';
    int found_section = in_section, found_key = 0;
    size_t insert_at = 0, line_end, cut_from, cut_to;
    FILE *f;
    if (!old)
        old = strdup("");
    copy = strdup(old);
    cut_from = cut_to = strlen(old);
    for (p = copy; *p; )
    {
        line = p;
        p = parse_line(p, &sec, &k, &v);
        line_end = p - copy;
        if (sec)
        {
            in_section = strcasecmp(sec, section) == 0;
            if (in_section)
            {
                found_section = 1;
                insert_at = line_end;
            }
        }
        else if (k && in_section)
        {
            if (strcasecmp(k, key) == 0)
            {
                /* the existing entry is replaced where it stands */
                cut_from = line - copy;
                cut_to = line_end;
                found_key = 1;
                break;
            }
            insert_at = line_end;
        }
    }
    if (!found_key && found_section)
        cut_from = cut_to = insert_at;
    f = open_path(path, "wb");
    if (!f)
    {
        free(old);
        free(copy);
        return 0;
    }
    fwrite(old, 1, cut_from, f);
    if (cut_from > 0 && old[cut_from - 1] != '\n')
        fputs("\n", f);
    if (!found_section)
        fprintf(f, "[%s]\n", section);
    fprintf(f, "%s=%s\n", key, value);
    fputs(old + cut_to, f);
    fclose(f);
    free(old);
    free(copy);
    return 1;
}
