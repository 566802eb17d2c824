/*
 * Stand-in for the native LELanioSG_LIB.dll on Linux, built as LELanioSG_LIB.dll.so:
 *   cc -shared -fPIC -o LELanioSG_LIB.dll.so LELanioSG_LIB.c
 * It holds one gateway session per process, over TCP (StartLAN) or a serial device (StartUSB,
 * the path of COM n being LELANIOSG_COM_PATH with n in place of %d, /dev/ttyS%d by default),
 * and sends each request as a text line "COMMAND node args..." to the gateway, which answers
 * "OK values..." or "NG" (see gateway.py). Every call returns 1 on success and 0 otherwise.
 *
 * Error ids returned by LELanioSG_GetLastError:
 *   0 no error yet
 *   1 no session open
 *   2 connecting to the gateway or opening the COM port failed
 *   3 argument out of range
 *   4 no reply from the gateway within the timeout, or the session was lost
 *   5 the gateway refused the request (unknown node or channel)
 */
#include <arpa/inet.h>
#include <fcntl.h>
#include <poll.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

enum { ERR_NO_SESSION = 1, ERR_CONNECT, ERR_RANGE, ERR_TIMEOUT, ERR_REFUSED };

static int session = -1, timeout_seconds = 10, last_error;
static char reply[1024];

static int fail(int error)
{
    last_error = error;
    return 0;
}

static int open_session(int fd)
{
    if (session >= 0)
        close(session);
    session = fd;
    return 1;
}

/* Sends one request line and reads the gateway's reply line into reply; 1 when it is "OK". */
static int ask(const char *format, ...)
{
    char line[128];
    size_t length = 0;
    va_list args;
    if (session < 0)
        return fail(ERR_NO_SESSION);
    va_start(args, format);
    vsnprintf(line, sizeof line, format, args);
    va_end(args);
    if (write(session, line, strlen(line)) != (ssize_t)strlen(line))
        return fail(ERR_TIMEOUT);
    while (length == 0 || reply[length - 1] != '\n') {
        struct pollfd ready = { session, POLLIN, 0 };
        if (length == sizeof reply - 1 || poll(&ready, 1, timeout_seconds * 1000) != 1
            || read(session, reply + length, 1) != 1)
            return fail(ERR_TIMEOUT);
        length++;
    }
    reply[length] = 0;
    return strncmp(reply, "OK", 2) == 0 ? 1 : fail(ERR_REFUSED);
}

/* Stores the first count numbers of the reply, those after "OK", into the int pointers given. */
static int take(int count, ...)
{
    char *next = reply + 2;
    va_list args;
    va_start(args, count);
    while (count--)
        *va_arg(args, int *) = (int)strtol(next, &next, 10);
    va_end(args);
    return 1;
}

int LELanioSG_StartLAN(const char *address, int port)
{
    struct sockaddr_in gateway = { .sin_family = AF_INET, .sin_port = htons(port) };
    int fd;
    if (port < 1 || port > 65535)
        return fail(ERR_RANGE);
    if (inet_pton(AF_INET, address, &gateway.sin_addr) != 1)
        return fail(ERR_CONNECT);
    fd = socket(AF_INET, SOCK_STREAM, 0);
    if (connect(fd, (struct sockaddr *)&gateway, sizeof gateway) != 0) {
        close(fd);
        return fail(ERR_CONNECT);
    }
    return open_session(fd);
}

int LELanioSG_StartUSB(int COM)
{
    const char *pattern = getenv("LELANIOSG_COM_PATH");
    char path[256];
    struct termios raw;
    int fd;
    snprintf(path, sizeof path, pattern ? pattern : "/dev/ttyS%d", COM);
    fd = open(path, O_RDWR | O_NOCTTY);
    if (fd < 0)
        return fail(ERR_CONNECT);
    if (tcgetattr(fd, &raw) != 0) {
        close(fd);
        return fail(ERR_CONNECT);
    }
    cfmakeraw(&raw);
    tcsetattr(fd, TCSANOW, &raw);
    return open_session(fd);
}

int LELanioSG_End(void)
{
    if (session < 0)
        return fail(ERR_NO_SESSION);
    close(session);
    session = -1;
    return 1;
}

int LELanioSG_GetLastError(void)
{
    return last_error;
}

int LELanioSG_SetTimeout(int time)
{
    if (time < 5 || time > 120)
        return fail(ERR_RANGE);
    timeout_seconds = time;
    return 1;
}

int LELanioSG_GetModelId(int node, int *model, int *id)
{
    return ask("MODELID %d\n", node) && take(2, model, id);
}

int LELanioSG_DO(int node, int pio, int active)
{
    return ask("DO %d %d %d\n", node, pio, active != 0);
}

int LELanioSG_DOall(int node, int piobit)
{
    return ask("DOALL %d %d\n", node, piobit);
}

int LELanioSG_GetDOall(int node, int *signal)
{
    return ask("GETDOALL %d\n", node) && take(1, signal);
}

int LELanioSG_DIall(int node, int *signal)
{
    return ask("DIALL %d\n", node) && take(1, signal);
}

int LELanioSG_AI(int node, int AI, int *val)
{
    return ask("AI %d %d\n", node, AI) && take(1, val);
}

/* val must hold as many ints as the node has AI channels. */
int LELanioSG_AIall(int node, int *val)
{
    char *next = reply + 2, *end;
    if (!ask("AIALL %d\n", node))
        return 0;
    for (long value; value = strtol(next, &end, 10), end != next; next = end)
        *val++ = (int)value;
    return 1;
}

int LELanioSG_SetAIRange(int node, int AI, int range)
{
    return ask("SETAIRANGE %d %d %d\n", node, AI, range);
}

int LELanioSG_GetAIRange(int node, int AI, int *range)
{
    return ask("GETAIRANGE %d %d\n", node, AI) && take(1, range);
}

int LELanioSG_SetTC(int node, int AI, int tc_type, int j, int bd, int bf)
{
    return ask("SETTC %d %d %d %d %d %d\n", node, AI, tc_type, j, bd, bf);
}

int GetTC(int node, int AI, int *tc_type, int *j, int *bd, int *bf)
{
    return ask("GETTC %d %d\n", node, AI) && take(4, tc_type, j, bd, bf);
}
