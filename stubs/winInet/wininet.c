/* Stand-in for the Windows internet-state call (InternetGetConnectedState of winInet.dll), which Mono
 * lacks: built with the chat panel's services (015) as libwininet.so, which their assembly's .config
 * maps winInet.dll to. It answers from this machine's network state: connected when an interface other
 * than the loopback is up and running with an IPv4 or IPv6 address (flags: INTERNET_CONNECTION_LAN). */
#include <ifaddrs.h>
#include <net/if.h>
#include <sys/socket.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *i;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) != 0)
        return 0;
    for (i = list; i != 0 && !connected; i = i->ifa_next)
        connected = i->ifa_addr != 0 && (i->ifa_addr->sa_family == AF_INET || i->ifa_addr->sa_family == AF_INET6)
                    && (i->ifa_flags & IFF_UP) && (i->ifa_flags & IFF_RUNNING) && !(i->ifa_flags & IFF_LOOPBACK);
    freeifaddrs(list);
    if (flags != 0)
        *flags = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
