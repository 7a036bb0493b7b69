/* Stands in for Windows' wininet.dll InternetGetConnectedState: TRUE while a non-loopback network interface is up. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

/*
 * Windows signature: BOOL InternetGetConnectedState(LPDWORD lpdwFlags, DWORD dwReserved).
 * Writes 0 into the flags and answers 1 (TRUE) when an interface other than loopback is up, else 0.
 */
int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list;
    struct ifaddrs *it;
    int connected = 0;

    (void)reserved;
    if (flags)
    {
        *flags = 0;
    }
    if (getifaddrs(&list) != 0)
    {
        return 0;
    }
    for (it = list; it != NULL && !connected; it = it->ifa_next)
    {
        connected = (it->ifa_flags & IFF_UP) && !(it->ifa_flags & IFF_LOOPBACK);
    }
    freeifaddrs(list);
    return connected;
}
