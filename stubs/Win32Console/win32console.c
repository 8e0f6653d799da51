/* Stand-in for GetConsoleWindow (kernel32.dll) and ShowWindow (user32.dll), which exist only on
 * Windows; the program's App.config maps both DLLs here under Mono. A terminal cannot be hidden,
 * so the console is one handle whose shown state is only remembered. */
#include <stdint.h>

static int shown = 1;

intptr_t GetConsoleWindow(void)
{
    return 1;
}

/* Like Windows, returns whether the window was shown before the call; SW_HIDE is 0. */
int ShowWindow(intptr_t window, int command)
{
    int before = shown;
    if (window != 0)
    {
        shown = command != 0;
    }
    return before;
}
