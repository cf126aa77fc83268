/* Stand-in for the native Unarchiver.dll that 002_Unpax calls through DllImport: its maker's
 * library is not to be had, so this one is written here from the caller (Utils/ExtractTar.cs) in C
 * over libarchive (Debian's libarchive-dev) and built into libUnarchiver.so beside Unpax.exe, where
 * Mono finds it for "Unarchiver.dll".
 * int extractTar(tar, outDir, ops): tar and outDir are UTF-8 with '/', outDir ends with '/'. The
 * archive is read only through ops (openReadableFile, readFileData, closeFile); every entry is made
 * only through ops (createFolder for a folder; openWritableFile, writeFileData, closeFile for a
 * file), then its time is handed to setTimestamp. Buffers and paths come from ops->allocate.
 * Returns 0, or a code that Resources/TarErrorMessages names. */
#define _GNU_SOURCE
#include <archive.h>
#include <archive_entry.h>
#include <errno.h>
#include <locale.h>
#include <stdint.h>
#include <string.h>

typedef struct {
	void* (*allocate)(size_t size);
	void (*release)(void* memory);
	void* (*openReadableFile)(const char* path);
	void* (*openWritableFile)(const char* path);
	size_t (*readFileData)(void* file, size_t size, void* buffer);
	size_t (*writeFileData)(void* file, size_t size, const void* buffer);
	void (*closeFile)(void* file);
	int (*createFolder)(const char* path);
	int (*setTimestamp)(const char* path, uint32_t unixtime);
} OperationSet;

enum {
	E_NOT_UTF8 = 2, E_BAD_HEADER = 5, E_BAD_TYPE = 7, E_HARD = 8,
	E_CHECKSUM = 9, E_ARGUMENT = 10, E_FILE = 16, E_MEMORY = 32
};
#define BUFFER_SIZE 65536

typedef struct {
	OperationSet* ops;
	void* file;
	void* buffer;
} Reader;

static la_ssize_t readArchive(struct archive* a, void* data, const void** buffer) {
	Reader* r = data;
	*buffer = r->buffer;
	return (la_ssize_t)r->ops->readFileData(r->file, BUFFER_SIZE, r->buffer);
}

static int closeArchive(struct archive* a, void* data) {
	return ARCHIVE_OK;
}

/* A failed read of the archive: memory, a damaged header (the tar reader asks for a retry when a
 * header's checksum does not match), a wrong format, or else a hard error. */
static int readError(struct archive* a, int r) {
	if (archive_errno(a) == ENOMEM) return E_MEMORY;
	if (r == ARCHIVE_RETRY) return E_CHECKSUM;
	if (archive_errno(a) == EILSEQ) return E_BAD_HEADER; /* libarchive's errno for a wrong format */
	return E_HARD;
}

static int writeEntry(struct archive* a, OperationSet* ops, const char* path, void* buffer) {
	int code = 0;
	void* file = ops->openWritableFile(path);
	if (!file) return E_FILE;
	for (;;) {
		la_ssize_t n = archive_read_data(a, buffer, BUFFER_SIZE);
		if (n == 0) break;
		if (n < 0) { code = readError(a, (int)n); break; }
		if (ops->writeFileData(file, (size_t)n, buffer) != (size_t)n) { code = E_FILE; break; }
	}
	ops->closeFile(file);
	return code;
}

static int extract(const char* tar, const char* outDir, OperationSet* ops) {
	Reader reader = { ops, NULL, ops->allocate(BUFFER_SIZE) };
	void* data = ops->allocate(BUFFER_SIZE);
	struct archive* a = archive_read_new();
	int code = 0;
	if (!reader.buffer || !data || !a) { code = E_MEMORY; goto done; }
	archive_read_support_format_tar(a);
	reader.file = ops->openReadableFile(tar);
	if (!reader.file) { code = E_FILE; goto done; }
	if (archive_read_open(a, &reader, NULL, readArchive, closeArchive) != ARCHIVE_OK) {
		code = readError(a, ARCHIVE_FATAL);
		goto done;
	}
	size_t dirLength = strlen(outDir);
	for (;;) {
		struct archive_entry* entry;
		int r = archive_read_next_header(a, &entry);
		if (r == ARCHIVE_EOF) break;
		if (r != ARCHIVE_OK && r != ARCHIVE_WARN) { code = readError(a, r); break; }
		const char* name = archive_entry_pathname_utf8(entry);
		if (!name) { code = E_NOT_UTF8; break; }
		char* path = ops->allocate(dirLength + strlen(name) + 1);
		if (!path) { code = E_MEMORY; break; }
		memcpy(path, outDir, dirLength);
		strcpy(path + dirLength, name);
		if (archive_entry_hardlink(entry)) code = E_BAD_TYPE;
		else if (archive_entry_filetype(entry) == AE_IFDIR) code = ops->createFolder(path) ? E_FILE : 0;
		else if (archive_entry_filetype(entry) == AE_IFREG) code = writeEntry(a, ops, path, data);
		else code = E_BAD_TYPE;
		if (!code && ops->setTimestamp(path, (uint32_t)archive_entry_mtime(entry))) code = E_FILE;
		ops->release(path);
		if (code) break;
	}
done:
	if (a) archive_read_free(a);
	if (reader.file) ops->closeFile(reader.file);
	if (data) ops->release(data);
	if (reader.buffer) ops->release(reader.buffer);
	return code;
}

int extractTar(const char* tar, const char* outDir, OperationSet* ops) {
	if (!tar || !outDir || !ops) return E_ARGUMENT;
	/* Entry names are read as UTF-8 whatever the program's locale; one that is not UTF-8 has no
	 * UTF-8 name and fails with E_NOT_UTF8. */
	locale_t utf8 = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
	locale_t previous = utf8 ? uselocale(utf8) : (locale_t)0;
	int code = extract(tar, outDir, ops);
	if (utf8) {
		uselocale(previous);
		freelocale(utf8);
	}
	return code;
}
