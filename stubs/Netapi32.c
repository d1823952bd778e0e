/* Stand-in for Netapi32.dll's NetStatisticsGet as RemotingISSProxy.ReturnBootTime uses it: the statistics
   buffer holds only its start time, this machine's boot time (btime in /proc/stat) as a Windows FILETIME. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

int NetStatisticsGet(const uint16_t *serverName, const uint16_t *service, int level, int options, void **buffer)
{
    char line[256];
    long long btime = -1;
    FILE *stat = fopen("/proc/stat", "r");

    if (stat == NULL)
        return 1;
    while (btime < 0 && fgets(line, sizeof line, stat) != NULL)
        sscanf(line, "btime %lld", &btime);
    fclose(stat);
    if (btime < 0 || (*buffer = calloc(1, 216)) == NULL)
        return 1;
    *(int64_t *)*buffer = (btime + 11644473600LL) * 10000000LL;
    return 0;
}
