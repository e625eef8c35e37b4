/*
 * Stand-in for the Windows DLL Iphlpapi.dll, for Mono on Linux: only SendARP, which
 * CommonLib.IO.NetPackage.GetIPMAC.getRemoteMac calls. It answers from the system's ARP table
 * (/proc/net/arp) and sends nothing on the network.
 */
#include <arpa/inet.h>
#include <stdio.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67

/* dest and src are IPv4 addresses as inet_addr returns them; mac receives the 6 bytes of the
 * hardware address of dest, and len its length. */
int SendARP(unsigned int dest, unsigned int src, void *mac, unsigned int *len)
{
    char line[256], ip[64], hw[64];
    unsigned int flags, b[6];
    int found = 0;
    FILE *arp = fopen("/proc/net/arp", "r");
    (void)src;
    if (arp == NULL)
        return ERROR_BAD_NET_NAME;
    fgets(line, sizeof line, arp); /* the header line */
    while (!found && fgets(line, sizeof line, arp) != NULL)
    {
        if (sscanf(line, "%63s %*s %x %63s", ip, &flags, hw) == 3 && flags != 0 &&
            inet_addr(ip) == dest &&
            sscanf(hw, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) == 6)
        {
            unsigned char bytes[6];
            int i;
            for (i = 0; i < 6; i++)
                bytes[i] = (unsigned char)b[i];
            memcpy(mac, bytes, 6);
            *len = 6;
            found = 1;
        }
    }
    fclose(arp);
    return found ? NO_ERROR : ERROR_BAD_NET_NAME;
}
