/* Stand-in for explorer.exe, the Windows desktop shell that last-activity looks for: a process named explorer that waits. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
