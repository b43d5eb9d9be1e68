/* Stand-in for the SICL I/O library and its instruments, built as libsicl32.so.
   An instrument is the file "<interface>,<address>" in the folder $SICL_BUS and holds
   the identification line it answers a query with. Errors are the C library's errno. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define SESSIONS 16

static char paths[SESSIONS][4096];
static int queried[SESSIONS];
static int error;

int iopen(const char *address)
{
    const char *bus = getenv("SICL_BUS");
    for (int id = 1; id < SESSIONS; id++)
    {
        if (!paths[id][0])
        {
            snprintf(paths[id], sizeof paths[id], "%s/%s", bus ? bus : ".", address);
            queried[id] = 0;
            return id;
        }
    }
    error = EMFILE;
    return 0;
}

int igeterrno(void)
{
    return error;
}

static int listening(int id)
{
    return access(paths[id], R_OK) == 0 ? 0 : errno;
}

int iclear(int id)
{
    queried[id] = 0;
    return listening(id);
}

int iwrite(int id, const char *buffer, unsigned int length, int end, unsigned int *actual)
{
    *actual = length;
    queried[id] = length >= 5 && strncmp(buffer, "*IDN?", 5) == 0;
    return listening(id);
}

int iread(int id, char *buffer, unsigned int size, int *reason, unsigned int *actual)
{
    if (!queried[id])
    {
        int failed = listening(id);
        return failed ? failed : ETIMEDOUT;
    }
    FILE *instrument = fopen(paths[id], "r");
    if (!instrument)
    {
        return errno;
    }
    *actual = fread(buffer, 1, size, instrument);
    *reason = 0;
    fclose(instrument);
    queried[id] = 0;
    return 0;
}

int iclose(int id)
{
    paths[id][0] = 0;
    return 0;
}
