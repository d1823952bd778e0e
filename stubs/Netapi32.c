/* Stand-in for Netapi32.dll's NetStatisticsGet and NetApiBufferFree as RemotingISSProxy.ReturnBootTime uses them:
   the server statistics buffer holds only its start time, this machine's boot time (btime in /proc/stat) as a
   32-bit count of seconds since 1970. */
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
    *(uint32_t *)*buffer = (uint32_t)btime;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
