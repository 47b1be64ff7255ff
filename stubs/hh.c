/* Stand-in for the Windows help viewer hh: shows the text of the HTML help page that it is given
   in an xmessage window, until it is closed or hh itself is ended. */
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/prctl.h>
#include <sys/wait.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    char text[] = "/tmp/hh-XXXXXX";
    int c, tag = 0, status;
    if (argc < 2) return 1;
    for (char *p = argv[1]; *p; p++) if (*p == '\\') *p = '/';
    FILE *page = fopen(argv[1], "r");
    if (!page) return 1;
    FILE *out = fdopen(mkstemp(text), "w");
    while ((c = fgetc(page)) != EOF)
    {
        if (c == '<') tag = 1;
        else if (c == '>') tag = 0;
        else if (!tag) fputc(c, out);
    }
    fclose(page);
    fclose(out);
    pid_t viewer = fork();
    if (viewer == 0)
    {
        prctl(PR_SET_PDEATHSIG, SIGKILL);
        execlp("xmessage", "xmessage", "-title", "Help", "-file", text, (char *)0);
        _exit(127);
    }
    waitpid(viewer, &status, 0);
    unlink(text);
    return 0;
}
