/* Stand-in for the Windows user32 library, built to libuser32.so so that Mono's
 * [DllImport("user32.dll")] finds it on LD_LIBRARY_PATH. A console program on Linux has no
 * window, so FindWindow finds none; FirmwareUpdateTool then never calls IsIconic or
 * ShowWindowAsync. */
#include <stddef.h>

void *FindWindow(const char *class_name, const char *window_name)
{
    (void)class_name;
    (void)window_name;
    return NULL;
}
