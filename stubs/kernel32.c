/*
 * Stand-in for kernel32.dll's global memory calls, so that WaveSound gets its sound buffers under
 * Mono. It is not the real library: only GlobalAlloc and GlobalFree, as src/win32.cs declares them.
 * A handle is the memory itself.
 */
#include <stdint.h>
#include <stdlib.h>

#define GMEM_ZEROINIT 0x0040

void *GlobalAlloc(uint32_t uFlags, uint32_t dwBytes)
{
	size_t size = dwBytes ? dwBytes : 1;
	return (uFlags & GMEM_ZEROINIT) ? calloc(1, size) : malloc(size);
}

uint32_t GlobalFree(void *hMem)
{
	free(hMem);
	return 0;
}
