/* Stand-in for the HDS adapter's ManagedISS.dll: ReadHDString hands out the string that the adapter holds,
   taken here from the environment variable HDS_STRING (ASCII), as UTF-16; empty when it is unset.
   ServiceEntry/App.config maps the adapter's mangled entry point to this name for Mono. */
#include <stdint.h>
#include <stdlib.h>

void ReadHDString(uint16_t *buffer, int capacity)
{
    const char *value = getenv("HDS_STRING");
    int i = 0;

    if (capacity <= 0)
        return;
    for (; value != NULL && value[i] != '\0' && i < capacity - 1; i++)
        buffer[i] = (unsigned char)value[i];
    buffer[i] = 0;
}
