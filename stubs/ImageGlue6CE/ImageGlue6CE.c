/*
 * Stand-in for WebSupergoo's native ImageGlue6CE.dll (not the real product): the NSettings_* settings calls that
 * 002's IGSettings.interfaceNET declares. The settings are kept in memory for the life of the process: a get returns
 * what the last put stored (0 or an empty string before that).
 *
 * Marshalling as interfaceNET declares it: strings in are UTF-16 (CharSet.Unicode), strings out are BSTRs and bool
 * is a 4-byte BOOL. Mono frees a returned BSTR itself (mono_free_bstr: free() of the pointer less 4 bytes), so a BSTR
 * here is allocated the same way: a 4-byte length in bytes, the UTF-16 text, a 2-byte terminator.
 *
 * Built by web/ImageStoreNET.csproj: gcc -shared -fPIC -o libImageGlue6CE.so ImageGlue6CE.c -lpthread
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <pthread.h>

typedef uint16_t wchar16;

static pthread_mutex_t settingsLock = PTHREAD_MUTEX_INITIALIZER;

static size_t text_length(const wchar16 *text)
{
	size_t length = 0;
	if (text != NULL) {
		while (text[length] != 0)
			length++;
	}
	return length;
}

/* A BSTR as Mono on Linux reads and frees it. */
static wchar16 *make_bstr(const wchar16 *text)
{
	size_t length = text_length(text);
	char *block = malloc(4 + length * 2 + 2);
	wchar16 *bstr;
	if (block == NULL)
		return NULL;
	*(uint32_t *)block = (uint32_t)(length * 2);
	bstr = (wchar16 *)(block + 4);
	if (length > 0)
		memcpy(bstr, text, length * 2);
	bstr[length] = 0;
	return bstr;
}

static wchar16 *get_text(wchar16 **setting)
{
	wchar16 *result;
	pthread_mutex_lock(&settingsLock);
	result = make_bstr(*setting);
	pthread_mutex_unlock(&settingsLock);
	return result;
}

static void put_text(wchar16 **setting, const wchar16 *value)
{
	size_t length = text_length(value);
	wchar16 *copy = malloc((length + 1) * 2);
	if (copy == NULL)
		return;
	if (length > 0)
		memcpy(copy, value, length * 2);
	copy[length] = 0;
	pthread_mutex_lock(&settingsLock);
	free(*setting);
	*setting = copy;
	pthread_mutex_unlock(&settingsLock);
}

#define BOOL_SETTING(name) \
	static int s_##name; \
	int NSettings_get_##name(void) { return s_##name; } \
	void NSettings_put_##name(int inVal) { s_##name = inVal != 0; }

#define INT_SETTING(name) \
	static int s_##name; \
	int NSettings_get_##name(void) { return s_##name; } \
	void NSettings_put_##name(int inVal) { s_##name = inVal; }

#define TEXT_SETTING(name) \
	static wchar16 *s_##name; \
	wchar16 *NSettings_get_##name(void) { return get_text(&s_##name); } \
	void NSettings_put_##name(const wchar16 *inVal) { put_text(&s_##name, inVal); }

TEXT_SETTING(License)
TEXT_SETTING(LogDirectory)
TEXT_SETTING(ColorProfileDirectory)
INT_SETTING(MaxSize)
INT_SETTING(QTUnloadPeriod)
INT_SETTING(MaxOperationTime)
INT_SETTING(LogMaxFileSize)
INT_SETTING(MaxTxtFile)
BOOL_SETTING(LogErrors)
BOOL_SETTING(EnableImpersonation)
BOOL_SETTING(AutoRecover)
BOOL_SETTING(IJLImport)
BOOL_SETTING(IJLExport)
BOOL_SETTING(IMImport)
BOOL_SETTING(IMExport)
BOOL_SETTING(IMInfo)
BOOL_SETTING(QTLoad)
BOOL_SETTING(QTUnload)
BOOL_SETTING(QTImport)
BOOL_SETTING(QTExport)
BOOL_SETTING(QTInfo)
BOOL_SETTING(QTMemoryIP)
BOOL_SETTING(QTMemoryOP)
BOOL_SETTING(QTImportMovies)
BOOL_SETTING(QTImportMPEG)
BOOL_SETTING(QTInfoMovies)
BOOL_SETTING(IPLTransform)
BOOL_SETTING(LogOperations)
BOOL_SETTING(LittleCMS)
BOOL_SETTING(EPSFImport)
BOOL_SETTING(EPSFInfo)
BOOL_SETTING(JPEGInfo)
BOOL_SETTING(LogAsserts)
BOOL_SETTING(VetJPEGs)
BOOL_SETTING(ReduceDepth)
BOOL_SETTING(GDIPlusImport)
BOOL_SETTING(PSPDFImport)
BOOL_SETTING(PSPDFInfo)
BOOL_SETTING(APSPDFImport)
BOOL_SETTING(TXTImport)

wchar16 *NSettings_get_TrialKey(void)
{
	return make_bstr(NULL);
}

/* QuickTime does not exist on this platform: its version is empty. */
wchar16 *NSettings_get_QuickTime(void)
{
	return make_bstr(NULL);
}

/* Ghostscript is usable when a "gs" program is found on the PATH. */
int NSettings_get_GhostscriptOK(void)
{
	const char *path = getenv("PATH");
	char candidate[4096];
	while (path != NULL && *path != 0) {
		const char *end = strchr(path, ':');
		size_t length = end != NULL ? (size_t)(end - path) : strlen(path);
		if (length > 0 && length + 4 < sizeof(candidate)) {
			memcpy(candidate, path, length);
			strcpy(candidate + length, "/gs");
			if (access(candidate, X_OK) == 0)
				return 1;
		}
		path = end != NULL ? end + 1 : NULL;
	}
	return 0;
}
