/* Stand-in for the old libclamav API that src/ClamAv/ClamAv.cs binds: each function hands on to
 * Debian's libclamav12 (the new API), and its result codes are turned into the old numbers. */
#include <dlfcn.h>

struct cl_limits {
	unsigned int maxreclevel, maxfiles, maxratio;
	unsigned short archivememlim;
	unsigned long long maxfilesize;
};

struct cl_scan_options {
	unsigned int general, parse, heuristic, mail, dev;
};

/* Old error numbers, indexed by the new cl_error_t; 999 stands for one with no old counterpart. */
static const int old_codes[] = {
	0, 1, 300, 999, -5, -8, -11, 999, -4, 999, 999, -12, -12, -12, -12, 999,
	200, -1, -7, 999, -3, 999, 999, 10, 11, 12, -13
};

static void *library;

static void *function (const char *name)
{
	if (!library)
		library = dlopen ("libclamav.so.12", RTLD_NOW);
	return dlsym (library, name);
}

static int old_code (int code)
{
	return code >= 0 && code < sizeof old_codes / sizeof *old_codes ? old_codes[code] : 999;
}

int cl_loaddbdir (const char *dirname, void **root, unsigned int *signo)
{
	int (*init) (unsigned int) = function ("cl_init");
	void *(*engine_new) (void) = function ("cl_engine_new");
	int (*load) (const char *, void *, unsigned int *, unsigned int) = function ("cl_load");
	int code = init (0);

	if (code)
		return old_code (code);
	if (!*root && !(*root = engine_new ()))
		return -3;
	/* CL_DB_PHISHING | CL_DB_PHISHING_URLS | CL_DB_BYTECODE */
	return old_code (load (dirname, *root, signo, 0x2 | 0x8 | 0x2000));
}

int cl_build (void *root)
{
	int (*compile) (void *) = function ("cl_engine_compile");
	return old_code (compile (root));
}

int cl_scanfile (const char *filename, const char **virname, unsigned long *scanned, void *root, const struct cl_limits *limits, unsigned int options)
{
	int (*set_num) (void *, int, long long) = function ("cl_engine_set_num");
	int (*scanfile) (const char *, const char **, unsigned long *, void *, struct cl_scan_options *) = function ("cl_scanfile");
	/* Archive, mail, OLE2, HTML and PE; the other old bits have no CL_SCAN_PARSE_* flag. */
	static const unsigned int old_bits[] = { 0x1, 0x2, 0x8, 0x20, 0x40 };
	static const unsigned int parse_bits[] = { 0x1, 0x40, 0x80, 0x100, 0x200 };
	struct cl_scan_options scan_options = { 0, 0, 0, 0, 0 };
	int i;

	/* CL_ENGINE_MAX_FILESIZE, CL_ENGINE_MAX_RECURSION, CL_ENGINE_MAX_FILES */
	set_num (root, 1, limits->maxfilesize);
	set_num (root, 2, limits->maxreclevel);
	set_num (root, 3, limits->maxfiles);
	for (i = 0; i < 5; i++)
		if (options & old_bits[i])
			scan_options.parse |= parse_bits[i];
	return old_code (scanfile (filename, virname, scanned, root, &scan_options));
}

void cl_free (void *root)
{
	int (*engine_free) (void *) = function ("cl_engine_free");
	engine_free (root);
}

const char *cl_retdbdir (void)
{
	const char *(*retdbdir) (void) = function ("cl_retdbdir");
	return retdbdir ();
}
