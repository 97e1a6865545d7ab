/*
 * Stand-in for Windows' user32.dll, for running CalvoTiaST.dll under Mono where there is no
 * Windows. It is not user32: no Win32 window exists here, so FindWindow answers that there is no
 * such window (a null handle) and SpellTime's OurPrintf shows its text in a message box instead.
 * CalvoTiaST.dll.config maps "user32.dll" to the library built from this file.
 */
#include <stddef.h>

void *FindWindow(const void *class_name, const void *window_name)
{
    (void)class_name;
    (void)window_name;
    return NULL;
}
