/* Stand-in for user32's FindWindow, built into libuser32.so for Mono. It finds no window and
   returns NULL: Mono's MessageBox.Show(owner, ...) throws when the owner is a window of another
   program, so on this host the question can only be shown unowned. */
#include <stddef.h>

void *FindWindow(const char *className, const char *windowText)
{
	return NULL;
}
