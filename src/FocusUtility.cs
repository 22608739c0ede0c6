/*
 * Wraps a few Windows user32 calls to find a window by title, bring it to the front and test
 * whether it is visible. On other systems these methods return early, and the handle getter
 * returns the process id.
 */
using System;
using System.Runtime.InteropServices;

public class FocusUtility
{
    /// <summary>
    /// The ShowWindow command that restores a minimized window.
    /// </summary>
    private const int SW_RESTORE = 9;

    [DllImport("user32")]
    static extern IntPtr FindWindow(string sClassName, string sAppName);

    [DllImport("user32")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32")]
    static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32", EntryPoint = "IsWindowVisible")]
    static extern bool IsWindowVisibleByHandle(IntPtr hWnd);

    [DllImport("user32")]
    static extern IntPtr GetActiveWindow();

    // user32 is Windows' own: elsewhere the process id stands for the handle
    public static int GetCurrentHandle()
    {
        return OperatingSystem.IsWindows() ? GetActiveWindow().ToInt32() : Environment.ProcessId;
    }

    public static void ShowWindowByName(string windowName)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        // A null class name matches any class, so the title alone decides, and the first match
        // found is used.
        IntPtr window = FindWindow(null, windowName);
        if (window != IntPtr.Zero)
        {
            ShowWindow(window, SW_RESTORE);
            SetForegroundWindow(window);
        }
    }

    public static bool IsWindowVisible(string windowName)
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        IntPtr window = FindWindow(null, windowName);
        // False both when no such window exists and when it is hidden.
        return window != IntPtr.Zero && IsWindowVisibleByHandle(window);
    }
}
