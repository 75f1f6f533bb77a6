/* Stand-in for the mail client's program file: a process named "Outlook" (the name the product's
   process watcher looks for) that runs OutlookHost.exe from its own folder under mono as its child,
   passes its arguments and signals on, and exits with the child's status. */
#include <errno.h>
#include <libgen.h>
#include <limits.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/prctl.h>
#include <sys/wait.h>
#include <unistd.h>

static pid_t child;

static void forward(int sig) { if (child > 0) kill(child, sig); }

int main(int argc, char **argv)
{
    char self[PATH_MAX], host[PATH_MAX + 32];
    ssize_t n = readlink("/proc/self/exe", self, sizeof self - 1);
    if (n < 0) { perror("/proc/self/exe"); return 127; }
    self[n] = 0;
    snprintf(host, sizeof host, "%s/OutlookHost.exe", dirname(self));
    char **args = calloc(argc + 2, sizeof *args);
    args[0] = getenv("MONO") ? getenv("MONO") : "mono";
    args[1] = host;
    memcpy(args + 2, argv + 1, (argc - 1) * sizeof *args);
    signal(SIGTERM, forward);
    signal(SIGINT, forward);
    signal(SIGHUP, forward);
    if ((child = fork()) == 0)
    {
        prctl(PR_SET_PDEATHSIG, SIGTERM);
        execvp(args[0], args);
        perror(args[0]);
        _exit(127);
    }
    if (child < 0) { perror("fork"); return 127; }
    int status;
    while (waitpid(child, &status, 0) < 0)
        if (errno != EINTR) return 127;
    return WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
}
