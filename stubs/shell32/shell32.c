/*
 * Stand-in for the Windows shell (shell32.dll), which Linux lacks: Mono loads this libshell32.so
 * for DllImport("shell32.dll"). It exports SHGetFileInfo only, as class Win32 in src/IconHandler.cs
 * declares it. When the path names an existing file or folder it writes a new blank icon into hIcon,
 * 16x16 for SHGFI_SMALLICON and 32x32 otherwise, and returns non-zero; else it returns 0 and leaves
 * hIcon zero. Under Mono an HICON is a libgdiplus bitmap, which Icon.FromHandle reads back.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/stat.h>

#define SHGFI_SMALLICON 0x1
#define PixelFormat32bppARGB 0x26200A

typedef struct
{
	uint32_t GdiplusVersion;
	void *DebugEventCallback;
	int SuppressBackgroundThread;
	int SuppressExternalCodecs;
} GdiplusStartupInput;

int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
int GdipCreateHICONFromBitmap(void *bitmap, void **hicon);
int GdipDisposeImage(void *image);

/* The path arrives as UTF-16; the file system wants UTF-8. */
static char *Utf8Path(const uint16_t *path)
{
	size_t length = 0;
	while (path[length])
		length++;
	size_t inLeft = length * 2, outLeft = length * 3 + 1;
	char *in = (char *)path, *result = calloc(outLeft, 1), *out = result;
	iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
	if (cd == (iconv_t)-1 || iconv(cd, &in, &inLeft, &out, &outLeft) == (size_t)-1)
	{
		free(result);
		result = NULL;
	}
	if (cd != (iconv_t)-1)
		iconv_close(cd);
	return result;
}

intptr_t SHGetFileInfo(const uint16_t *pszPath, uint32_t dwFileAttributes, void *psfi, uint32_t cbSizeFileInfo, uint32_t uFlags)
{
	static uintptr_t token;
	struct stat info;
	char *path = pszPath ? Utf8Path(pszPath) : NULL;
	int exists = path && stat(path, &info) == 0;
	free(path);
	if (!exists)
		return 0;

	/* The icon call may be the program's first GDI+ call, before libgdiplus is started. */
	if (!token)
	{
		GdiplusStartupInput input = { 1, NULL, 0, 0 };
		GdiplusStartup(&token, &input, NULL);
	}
	int size = (uFlags & SHGFI_SMALLICON) ? 16 : 32;
	void *bitmap = NULL, *icon = NULL;
	if (GdipCreateBitmapFromScan0(size, size, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return 0;
	GdipCreateHICONFromBitmap(bitmap, &icon);
	GdipDisposeImage(bitmap);
	*(void **)psfi = icon;
	return icon != NULL;
}
