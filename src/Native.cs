/*
 * Wraps a few user32 calls so the app can ask how long the user has been away from keyboard and
 * mouse, and whether the foreground window covers its whole monitor. Both helpers fall back to a
 * neutral answer (0 seconds, or not fullscreen) when a native call fails.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ixtelio.Tapir;
static class Native {
    [StructLayout(LayoutKind.Sequential)] public struct LastInput { public uint cbSize,dwTime; }
    [StructLayout(LayoutKind.Sequential)] public struct Rect { public int Left,Top,Right,Bottom; }
    [DllImport("user32.dll")] static extern bool GetLastInputInfo(ref LastInput input);
    [DllImport("user32.dll")] public static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")] public static extern bool GetWindowRect(IntPtr h,out Rect r);
    [DllImport("user32.dll")] public static extern IntPtr FindWindow(string cls,string title);
    [DllImport("user32.dll")] public static extern bool DestroyIcon(IntPtr handle);
    [DllImport("user32.dll")] public static extern bool SetProcessDPIAware();
    /// <summary>
    /// Measures the time since the last keyboard or mouse input, in seconds.
    /// </summary>
    public static double Idle() {
        // cbSize must be filled in before the call or GetLastInputInfo fails.
        var input=new LastInput { cbSize=(uint)Marshal.SizeOf<LastInput>() };
        if(!GetLastInputInfo(ref input)) return 0;
        // The unsigned subtraction is unchecked so it still works after the 32-bit tick counter
        // wraps. For example, dwTime=4294967000 and a wrapped tick of 704 give 1000 ms, so the
        // method returns 1.0.
        return unchecked((uint)Environment.TickCount-input.dwTime)/1000.0;
    }
    public static bool Fullscreen() {
        // The desktop windows Progman and WorkerW span the whole screen, so they are excluded here
        // and never count as fullscreen.
        IntPtr h=GetForegroundWindow(); if(h==IntPtr.Zero||h==FindWindow("Progman",null)||h==FindWindow("WorkerW",null)) return false;
        if(!GetWindowRect(h,out var r)) return false; Rectangle b=Screen.FromHandle(h).Bounds;
        // The window only has to cover the bounds of the monitor it is on, so a window larger than
        // that monitor also counts as fullscreen.
        return r.Left<=b.Left&&r.Top<=b.Top&&r.Right>=b.Right&&r.Bottom>=b.Bottom;
    }
}
