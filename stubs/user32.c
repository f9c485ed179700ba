/* Stand-in for Windows' user32.dll and gdi32.dll, which Mono on Linux lacks: only the functions
   that src/Native.cs and src/Companion.cs import. Built by src/Tapir.csproj into libuser32.so and
   libgdi32.so beside Tapir.exe. Input and focus come from the X server; the layered-window calls
   only answer with handles and success, so no pixels are shown. */
#include <stdint.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct { uint32_t cbSize, dwTime; } LastInput;
typedef struct { int32_t Left, Top, Right, Bottom; } Rect;
int GdipDisposeImage(void *image);

static Display *display(void) { static Display *d; if(!d) d=XOpenDisplay(NULL); return d; }

/* dwTime is in the clock of Mono's Environment.TickCount (CLOCK_MONOTONIC_COARSE, ms). */
int GetLastInputInfo(LastInput *input) {
    Display *d=display(); XScreenSaverInfo *info; struct timespec now; int ok;
    if(!d||!(info=XScreenSaverAllocInfo())) return 0;
    ok=XScreenSaverQueryInfo(d,DefaultRootWindow(d),info);
    clock_gettime(CLOCK_MONOTONIC_COARSE,&now);
    if(ok) input->dwTime=(uint32_t)((uint64_t)now.tv_sec*1000+now.tv_nsec/1000000-info->idle);
    XFree(info); return ok;
}

/* The focused window; 0 for none or the root window, X's desktop. */
void *GetForegroundWindow(void) {
    Display *d=display(); Window focus; int revert;
    if(!d) return 0;
    XGetInputFocus(d,&focus,&revert);
    return focus==None||focus==PointerRoot||focus==DefaultRootWindow(d)?0:(void *)focus;
}

/* The outer rectangle in root coordinates, X border included as Windows includes the frame. */
int GetWindowRect(void *h, Rect *r) {
    Display *d=display(); XWindowAttributes a; Window child; int x, y;
    if(!d||!XGetWindowAttributes(d,(Window)h,&a)||!XTranslateCoordinates(d,(Window)h,a.root,0,0,&x,&y,&child)) return 0;
    r->Left=x-a.border_width; r->Top=y-a.border_width;
    r->Right=x+a.width+a.border_width; r->Bottom=y+a.height+a.border_width;
    return 1;
}

/* X has no Progman or WorkerW. */
void *FindWindow(const char *cls, const char *title) { return 0; }
int SetProcessDPIAware(void) { return 1; }

void *GetDC(void *h) { return (void *)1; }
int ReleaseDC(void *h, void *dc) { return 1; }
void *CreateCompatibleDC(void *dc) { return (void *)1; }
void *SelectObject(void *dc, void *obj) { return (void *)1; }
int DeleteDC(void *dc) { return 1; }
int UpdateLayeredWindow(void *h, void *destDc, void *dest, void *size, void *sourceDc, void *source, int key, void *blend, int flags) { return 1; }

/* Mono's Bitmap.GetHbitmap and GetHicon hand out a libgdiplus image of their own. */
int DeleteObject(void *obj) { return GdipDisposeImage(obj)==0; }
int DestroyIcon(void *handle) { return GdipDisposeImage(handle)==0; }
