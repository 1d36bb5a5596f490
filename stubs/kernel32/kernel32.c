/* Stand-in for the two kernel32 calls that ClsIni makes (GetPrivateProfileString and
   WritePrivateProfileString), built with gcc into libkernel32.so so that Mono finds
   [DllImport("kernel32")] on Linux. It keeps Windows' rules: '\' is a path separator,
   sections and keys match without regard to case, spaces around keys and values are
   trimmed, a missing file, section or key gives the caller's default, and writing keeps
   the other lines. Text is UTF-8 and passes through unchanged. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
	char *e;
	while (isspace((unsigned char)*s)) s++;
	e = s + strlen(s);
	while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
	return s;
}

static void unixpath(const char *file, char *path)
{
	size_t i;
	for (i = 0; file[i] && i < 4095; i++) path[i] = file[i] == '\\' ? '/' : file[i];
	path[i] = 0;
}

static char *load(const char *file)
{
	char path[4096], *text;
	long n;
	FILE *f;
	unixpath(file, path);
	if (!(f = fopen(path, "rb"))) return NULL;
	fseek(f, 0, SEEK_END);
	n = ftell(f);
	rewind(f);
	text = malloc(n + 1);
	text[fread(text, 1, n, f)] = 0;
	fclose(f);
	return text;
}

/* Finds key in section: *line and *next bound its line (NULL when absent).
   Returns the end of the section's last line, NULL when the section is absent. */
static char *find(char *text, const char *sec, const char *key, char **line, char **next)
{
	char *p = text, *e, *end = NULL, buf[1024], *s, *c;
	int in = 0;
	*line = *next = NULL;
	for (; *p; p = e) {
		e = strchr(p, '\n');
		e = e ? e + 1 : p + strlen(p);
		snprintf(buf, sizeof buf, "%.*s", (int)(e - p), p);
		s = trim(buf);
		if (*s == '[') {
			if (in) return end;
			if ((c = strchr(s, ']'))) *c = 0;
			if ((in = !strcasecmp(trim(s + 1), sec))) end = e;
		} else if (in && *s) {
			end = e;
			if ((c = strchr(s, '=')) && (*c = 0, !strcasecmp(trim(s), key))) {
				*line = p;
				*next = e;
				return end;
			}
		}
	}
	return end;
}

int GetPrivateProfileString(const char *sec, const char *key, const char *def,
	char *ret, int size, const char *file)
{
	char *text = load(file), *line = NULL, *next, buf[1024];
	const char *v = def ? def : "";
	if (text) find(text, sec, key, &line, &next);
	if (line) {
		snprintf(buf, sizeof buf, "%.*s", (int)(next - line), line);
		v = trim(strchr(buf, '=') + 1);
	}
	snprintf(ret, size, "%s", v);
	free(text);
	return (int)strlen(ret);
}

long WritePrivateProfileString(const char *sec, const char *key, const char *val, const char *file)
{
	char path[4096], *text = load(file), *line, *next, *end;
	FILE *f;
	if (!text) text = calloc(1, 1);
	end = find(text, sec, key, &line, &next);
	if (!line) line = next = end ? end : text + strlen(text);
	unixpath(file, path);
	if (!(f = fopen(path, "wb"))) {
		free(text);
		return 0;
	}
	fwrite(text, 1, line - text, f);
	if (line > text && line[-1] != '\n') fputs("\n", f);
	if (!end) fprintf(f, "[%s]\n", sec);
	fprintf(f, "%s=%s\n%s", key, val, next);
	fclose(f);
	free(text);
	return 1;
}
