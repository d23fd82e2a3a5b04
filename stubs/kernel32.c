/* Stand-in for Windows' kernel32 on Linux: only the two INI calls that src/Properties.cs imports,
   GetPrivateProfileString and WritePrivateProfileString, working on the INI file at the path given.
   The build compiles it into libkernel32.so beside XMLmark.dll, where [DllImport("kernel32")]
   finds it. */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s) {
	char *end = s + strlen(s);
	while (isspace((unsigned char)*s)) s++;
	while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
	return s;
}

/* The whole file, or NULL where it can't be read or is empty. */
static char *read_all(const char *path) {
	char *data = NULL;
	size_t len = 0;
	FILE *f = fopen(path, "r");
	if (!f) return NULL;
	if (getdelim(&data, &len, '\0', f) < 0) {
		free(data);
		data = NULL;
	}
	fclose(f);
	return data;
}

/* A trimmed line "[name]" gives 1 and its name. */
static int section_of(char *line, char **name) {
	char *end = strchr(line, ']');
	if (*line != '[' || !end) return 0;
	*end = '\0';
	*name = trim(line + 1);
	return 1;
}

/* A trimmed line "key=value" gives its key and value, else NULL. */
static char *key_of(char *line, char **value) {
	char *eq = strchr(line, '=');
	if (!eq) return NULL;
	*eq = '\0';
	*value = trim(eq + 1);
	return trim(line);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
			    char *buf, int size, const char *path) {
	char *data = read_all(path), *rest = data, *line, *name, *k, *value;
	const char *found = def;
	int in = 0, n;
	while (found == def && (line = strsep(&rest, "\n"))) {
		line = trim(line);
		if (section_of(line, &name)) in = !strcasecmp(name, section);
		else if (in && (k = key_of(line, &value)) && !strcasecmp(k, key)) found = value;
	}
	n = strlen(found);
	if (n > size - 1) n = size - 1;
	memcpy(buf, found, n);
	buf[n] = '\0';
	free(data);
	return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
			       const char *path) {
	char *data = read_all(path), *rest = data, *line, *copy, *name, *k, *value;
	int in = 0, done = 0;
	FILE *f = fopen(path, "w");
	if (!f) {
		free(data);
		return 0;
	}
	while ((line = strsep(&rest, "\n"))) {
		copy = strdup(line);
		if (section_of(trim(copy), &name)) {
			/* The key is not in its section: it goes at the section's end. */
			if (in && !done) done = fprintf(f, "%s=%s\n", key, val);
			in = !strcasecmp(name, section);
		} else if (in && !done && (k = key_of(trim(copy), &value)) && !strcasecmp(k, key)) {
			done = fprintf(f, "%s=%s\n", key, val);
			line = NULL;
		}
		free(copy);
		if (line && (*line || rest)) fprintf(f, "%s\n", line);
	}
	if (!done) {
		if (!in) fprintf(f, "[%s]\n", section);
		fprintf(f, "%s=%s\n", key, val);
	}
	free(data);
	return fclose(f) == 0;
}
