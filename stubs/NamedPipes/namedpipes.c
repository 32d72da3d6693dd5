/*
 * Stand-in for the Windows named pipes of kernel32, which this machine lacks. Mono's dllmap
 * (010_IPC.dll.config) sends 010_IPC's kernel32 calls here. A pipe \\.\pipe\<name> is the local
 * stream socket /tmp/CoreFxPipe_<name>, where Mono's System.IO.Pipes keeps its pipes, so either
 * end may also be a NamedPipeServerStream or NamedPipeClientStream. Failures return the Win32
 * error code through errno, which Mono hands to Marshal.GetLastWin32Error.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_NAME 123
#define ERROR_NO_DATA 232
#define ERROR_PIPE_LISTENING 536

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)

typedef struct {
    int listen_fd;   /* server end: the listening socket, -1 on a client end */
    int fd;          /* the connected socket, -1 while none */
    struct sockaddr_un addr;
} pipe_handle;

static int fail(int win32_error) { errno = win32_error; return 0; }
static void *fail_handle(int win32_error) { errno = win32_error; return INVALID_HANDLE_VALUE; }

/* \\<server>\pipe\<name> (UTF-16) to the socket address of <name>; 0 if it is no pipe name. */
static int pipe_address(const uint16_t *name, struct sockaddr_un *addr)
{
    char text[256];
    size_t n = 0;
    for (; name[n] && n < sizeof text - 1; n++)
        text[n] = name[n] < 128 ? (char)name[n] : '_';
    text[n] = 0;
    if (strncmp(text, "\\\\", 2) != 0) return 0;
    char *server_end = strchr(text + 2, '\\');
    if (!server_end || strncasecmp(server_end, "\\pipe\\", 6) != 0 || !server_end[6]) return 0;
    memset(addr, 0, sizeof *addr);
    addr->sun_family = AF_UNIX;
    snprintf(addr->sun_path, sizeof addr->sun_path, "/tmp/CoreFxPipe_%s", server_end + 6);
    return 1;
}

static pipe_handle *new_handle(void)
{
    pipe_handle *h = calloc(1, sizeof *h);
    if (h) h->listen_fd = h->fd = -1;
    return h;
}

void *CreateNamedPipe(const uint16_t *name, int open_mode, int pipe_mode, int max_instances,
                      int out_size, int in_size, int timeout, void *security)
{
    pipe_handle *h = new_handle();
    if (!h) return fail_handle(ERROR_NOT_ENOUGH_MEMORY);
    if (!pipe_address(name, &h->addr)) { free(h); return fail_handle(ERROR_INVALID_NAME); }
    unlink(h->addr.sun_path);
    h->listen_fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (bind(h->listen_fd, (struct sockaddr *)&h->addr, sizeof h->addr) != 0 || listen(h->listen_fd, 1) != 0) {
        close(h->listen_fd); free(h); return fail_handle(ERROR_INVALID_NAME);
    }
    return h;
}

int ConnectNamedPipe(pipe_handle *h, void *overlapped)
{
    if (!h || h == INVALID_HANDLE_VALUE || h->listen_fd < 0) return fail(ERROR_INVALID_HANDLE);
    h->fd = accept(h->listen_fd, NULL, NULL);
    return h->fd >= 0 ? 1 : fail(ERROR_NO_DATA);
}

int DisconnectNamedPipe(pipe_handle *h)
{
    if (!h || h == INVALID_HANDLE_VALUE || h->listen_fd < 0) return fail(ERROR_INVALID_HANDLE);
    if (h->fd >= 0) close(h->fd);
    h->fd = -1;
    return 1;
}

int CloseHandle(pipe_handle *h)
{
    if (!h || h == INVALID_HANDLE_VALUE) return fail(ERROR_INVALID_HANDLE);
    if (h->fd >= 0) close(h->fd);
    if (h->listen_fd >= 0) {
        close(h->listen_fd);
        unlink(h->addr.sun_path);
    }
    free(h);
    return 1;
}

/* Socket writes are handed to the peer at once; nothing is left to flush. */
int FlushFileBuffers(pipe_handle *h)
{
    if (!h || h == INVALID_HANDLE_VALUE) return fail(ERROR_INVALID_HANDLE);
    return 1;
}

void *CreateFile(const uint16_t *name, int access, int share, void *security, int creation, int flags, void *template_file)
{
    pipe_handle *h = new_handle();
    if (!h) return fail_handle(ERROR_NOT_ENOUGH_MEMORY);
    if (!pipe_address(name, &h->addr)) { free(h); return fail_handle(ERROR_FILE_NOT_FOUND); }
    h->fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (connect(h->fd, (struct sockaddr *)&h->addr, sizeof h->addr) != 0) {
        close(h->fd); free(h); return fail_handle(ERROR_FILE_NOT_FOUND);
    }
    return h;
}

/* Byte and message read modes read alike on a stream socket. */
int SetNamedPipeHandleState(pipe_handle *h, int *mode, void *max_collection, void *timeout)
{
    if (!h || h == INVALID_HANDLE_VALUE || h->fd < 0) return fail(ERROR_INVALID_HANDLE);
    return 1;
}

int WriteFile(pipe_handle *h, const char *buffer, int size, int *written, void *overlapped)
{
    if (!h || h == INVALID_HANDLE_VALUE) return fail(ERROR_INVALID_HANDLE);
    if (h->fd < 0) return fail(ERROR_PIPE_LISTENING);
    int sent = 0;
    while (sent < size) {
        ssize_t n = send(h->fd, buffer + sent, size - sent, MSG_NOSIGNAL);
        if (n < 0) {
            if (errno == EINTR) continue;
            if (written) *written = sent;
            return fail(ERROR_NO_DATA);
        }
        sent += (int)n;
    }
    if (written) *written = sent;
    return 1;
}

void RtlZeroMemory(void *destination, size_t length)
{
    memset(destination, 0, length);
}
