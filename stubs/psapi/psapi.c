/* Stand-in for Windows' psapi.dll: GetPerformanceInfo, its physical memory filled from /proc/meminfo. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

typedef struct {
    uint32_t cb;
    size_t CommitTotal, CommitLimit, CommitPeak, PhysicalTotal, PhysicalAvailable, SystemCache,
        KernelTotal, KernelPaged, KernelNonpaged, PageSize;
    uint32_t HandleCount, ProcessCount, ThreadCount;
} PERFORMANCE_INFORMATION;

int GetPerformanceInfo(PERFORMANCE_INFORMATION *info, uint32_t cb)
{
    char name[64];
    unsigned long long kb;
    FILE *meminfo = fopen("/proc/meminfo", "r");
    if (meminfo == NULL || cb < sizeof(PERFORMANCE_INFORMATION))
        return 0;
    memset(info, 0, sizeof(PERFORMANCE_INFORMATION));
    info->cb = sizeof(PERFORMANCE_INFORMATION);
    info->PageSize = sysconf(_SC_PAGESIZE);
    while (fscanf(meminfo, "%63s %llu kB", name, &kb) == 2) {
        if (strcmp(name, "MemTotal:") == 0)
            info->PhysicalTotal = kb * 1024 / info->PageSize;
        else if (strcmp(name, "MemAvailable:") == 0)
            info->PhysicalAvailable = kb * 1024 / info->PageSize;
    }
    fclose(meminfo);
    return 1;
}
