/*
 * Stand-in for the GemTag card-reader library (GemTagAPI.DLL), as the console's CardReader.cs calls it;
 * Mono's dllmap in PrintReleaseServer.dll.config points it at this library (libGemTagAPI.so).
 * Only the TCP interface (8) is known: a session is a TCP connection to the network reader at
 * "address:port" (port 6320 when left out). The simulated readers are in the device program
 * (stubs/Devices/src/CardReaderFace.cs).
 *
 * Wire format, both ways a frame of
 *     code (1 byte), length (2 bytes, big-endian), data (length bytes)
 * A request's code is the command, a reply's code is the result (0 done, else the reader's
 * error), and each request gets one reply. Commands the readers answer:
 *     0x65  firmware details: 6 bytes, major, minor, build, then 3 zero bytes
 *     0xC1  configuration read: the request's 16 bytes are not looked at; the reply is the
 *           reader's configuration block, 256 bytes (firmware before 1.5.5) or 266 (1.5.5 on),
 *           laid out as CardReader.ParseConfigData reads it
 * SendDirectCommand copies the reply's data to the caller's buffer, which must be large enough
 * for it (the caller sizes it from the firmware version, as the reader does). GetFWVersion asks
 * for 0x65 and gives the version as text, "major.minor.build".
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#define TCP_INTERFACE 8

/* a session is the socket itself: made by CreateSession, connected by ConnectReaderEx, shut by
   DisconnectReader and closed by ReleaseSession */
int CreateSession(int i)
{
    return socket(AF_INET, SOCK_STREAM, 0);
}

int ReleaseSession(int s, int z)
{
    return close(s) == 0 ? 0 : -1;
}

/* readerName is "a.b.c.d[:port]" in ASCII; only its digits, dots and colon are read */
int ConnectReaderEx(int hSession, int rinterface, const char *readerName, int readerType, int br)
{
    char host[16];
    int n = 0, port = 0;
    struct sockaddr_in addr;
    struct timeval timeout = { 5, 0 };

    if (rinterface != TCP_INTERFACE || readerName == NULL)
        return -1;
    while (n < 15 && ((readerName[n] >= '0' && readerName[n] <= '9') || readerName[n] == '.'))
    {
        host[n] = readerName[n];
        n++;
    }
    host[n] = 0;
    if (readerName[n] == ':')
        for (n++; readerName[n] >= '0' && readerName[n] <= '9' && port < 6554; n++)
            port = port * 10 + readerName[n] - '0';
    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons(port > 0 ? port : 6320);
    if (inet_pton(AF_INET, host, &addr.sin_addr) != 1)
        return -1;
    setsockopt(hSession, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
    setsockopt(hSession, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout);
    return connect(hSession, (struct sockaddr *)&addr, sizeof addr) == 0 ? 0 : -1;
}

int DisconnectReader(int hSession)
{
    return shutdown(hSession, SHUT_RDWR) == 0 ? 0 : -1;
}

static int io(int fd, void *buf, int len, int out)
{
    char *p = buf;
    while (len > 0)
    {
        int n = out ? (int)send(fd, p, len, MSG_NOSIGNAL) : (int)recv(fd, p, len, 0);
        if (n <= 0)
            return -1;
        p += n;
        len -= n;
    }
    return 0;
}

/* sends one command and reads its reply's data, at most cap bytes of it kept in resp; returns
   the reply's result code, -1 when the connection fails */
static int command(int fd, unsigned char code, const void *data, int len, void *resp, int cap, int *respLen)
{
    unsigned char head[3] = { code, (unsigned char)(len >> 8), (unsigned char)len }, skip;
    int i;
    if (data == NULL)
        len = head[1] = head[2] = 0;
    if (io(fd, head, 3, 1) || (len > 0 && io(fd, (void *)data, len, 1)) || io(fd, head, 3, 0))
        return -1;
    *respLen = head[1] << 8 | head[2];
    for (i = 0; i < *respLen; i++)
        if (io(fd, i < cap ? (char *)resp + i : (char *)&skip, 1, 0))
            return -1;
    return head[0];
}

int SendDirectCommand(int hSession, unsigned char CMDCode, const void *pCMDData, int CMDDataLen, void *pRespData, intptr_t *pRespDataLen)
{
    int len = 0, r = command(hSession, CMDCode, pCMDData, CMDDataLen, pRespData, pRespData == NULL ? 0 : 0xFFFF, &len);
    *pRespDataLen = len;
    return r;
}

/* fills the caller's *pLen bytes with the version text, zero-padded; *pLen becomes its length */
int GetFWVersion(int hSession, char *pData, int *pLen)
{
    unsigned char fw[6];
    char text[16];
    int len = 0, r = command(hSession, 0x65, NULL, 0, fw, sizeof fw, &len);
    if (r != 0 || len < 3 || *pLen <= 0)
        return r != 0 ? r : -1;
    snprintf(text, sizeof text, "%d.%d.%d", fw[0], fw[1], fw[2]);
    memset(pData, 0, *pLen);
    strncpy(pData, text, *pLen - 1);
    *pLen = strlen(pData);
    return 0;
}
