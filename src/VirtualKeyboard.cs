using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// This class is Windows only: it calls user32 and launches tabtip, osk and reg processes.
/// </summary>
public class VirtualKeyboard
{
    private const string TouchKeyboardWindowClass = "IPTip_Main_Window";
    private const string TouchKeyboardWindowParentClass1709 = "ApplicationFrameWindow"; // win 10 1709?
    private const string TouchKeyboardWindowClass1709 = "Windows.UI.Core.CoreWindow"; // win 10 1709 and 1803
    private const string TouchKeyboardWindowCaption1709 = "Microsoft Text Input Application"; // win 10 1709 and 1803

    [DllImport("user32")]
    static extern System.IntPtr FindWindow(string sClassName, string sAppName);

    [DllImport("user32")]
    static extern bool PostMessage(System.IntPtr hWnd, uint Msg, int wParam, int lParam);

    [DllImport("user32.dll")]
    static extern IntPtr FindWindowEx(IntPtr parent, IntPtr after, string className, string title = null);

    [DllImport("user32.dll")]
    static extern uint GetWindowLong(IntPtr wnd, int index);
    
    [Flags]
    private enum WindowStyle : uint
    {
        /// <summary>
        /// These are the window-style bits for disabled and visible in the GWL_STYLE value.
        /// </summary>
        Disabled = 0x8000000,
        Visible = 0x10000000,
    }

    #region Virtual Keyboard/Input Panel
    /// <summary>
    /// Opens the Windows OSK
    /// </summary>
    public static void ShowTouchKeyboard()
    {
        if(!IsTouchKeyboardOpen())
        {
            HideTouchKeyboard(); // fix for charms bar half open state
            // The returned Process is disposed at once; the keyboard keeps running as its own
            // process.
            ExternalCall("C:\\Program Files\\Common Files\\Microsoft Shared\\ink\\tabtip.exe").Dispose();
        }
        
    }

    /// <summary>
    /// Closes the Windows OSK
    /// </summary>
    public static void HideTouchKeyboard()
    {
        IntPtr wnd = FindWindow(TouchKeyboardWindowClass, null);
        // 0x0112 is WM_SYSCOMMAND, and 0xF060 asks the window to close.
        PostMessage(wnd, 0x0112, 0xF060, 0); // SC_CLOSE
    }

    private static Process _onScreenKeyboardProcess = null;
    public static void ShowOnScreenKeyboard()
    {
        // A new OSK process starts only when none is tracked or the tracked one has exited, so
        // this class keeps at most one.
        if(_onScreenKeyboardProcess == null || _onScreenKeyboardProcess != null && _onScreenKeyboardProcess.HasExited)
            _onScreenKeyboardProcess = ExternalCall("OSK");
    }

    public static void HideOnScreenKeyboard()
    {
        if(_onScreenKeyboardProcess != null && !_onScreenKeyboardProcess.HasExited)
        {
            _onScreenKeyboardProcess.Kill();
            // Clearing the handle after Kill lets the next Show start a fresh process.
            _onScreenKeyboardProcess = null;
        }
    }

    public static void RepositionOnScreenKeyboard(Rect rect)
    {
        // Each value is written by a hidden reg.exe call, and fractions are truncated, so x =
        // 120.7 writes 120.
        ExternalCall("REG", "ADD HKCU\\Software\\Microsoft\\Osk /v WindowLeft /t REG_DWORD /d " + (int)rect.x + " /f", true).Dispose();
        ExternalCall("REG", "ADD HKCU\\Software\\Microsoft\\Osk /v WindowTop /t REG_DWORD /d " + (int)rect.y + " /f", true).Dispose();
        ExternalCall("REG", "ADD HKCU\\Software\\Microsoft\\Osk /v WindowWidth /t REG_DWORD /d " + (int)rect.width + " /f", true).Dispose();
        ExternalCall("REG", "ADD HKCU\\Software\\Microsoft\\Osk /v WindowHeight /t REG_DWORD /d " + (int)rect.height + " /f", true).Dispose();
    }
    #endregion
    
    private static Process ExternalCall(string filename, string arguments = null, bool hideWindow = false)
    {
        ProcessStartInfo startInfo = new ProcessStartInfo();

        startInfo.FileName = filename;
        startInfo.Arguments = arguments;
        
        // CreateNoWindow takes effect only with UseShellExecute false, which the redirects also
        // require.
        if(hideWindow)
        {
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
        }

        Process process = new Process();
        process.StartInfo = startInfo;

        process.Start();

        return process;
    }

    public static bool IsTouchKeyboardOpen()
    {
        bool? isOpen1709 = GetIsOpen1709();
        // The legacy check runs only when no frame window exists; a frame without the keyboard
        // child still leads to the loop below.
        return isOpen1709 ?? GetIsOpenLegacy();
    }
    
    // searching for the TouchKeyboardWindowParentClass1709 headers then their
    // TouchKeyboardWindowClass1709 children has been the only reliable way of detecting
    // whether the touch keyboard is open for Windows 10 1709 and presumably some iterations
    // before and further ahead. 
    //
    // ASSUMPTIONS: For Windows 10 1709 and later there may be multiple TouchKeyboardWindowParentClass1709
    // headers on the desktop each with a TouchKeyboardWindowClass1709 child. There may be other
    // TouchKeyboardWindowClass1709 windows but only one TouchKeyboardWindowClass1709 window will
    // have the TouchKeyboardWindowCaption1709 caption.
    private static bool? GetIsOpen1709()
    {
        IntPtr windowWithLookingForChild = IntPtr.Zero;
        // Each FindWindowEx call continues after the previous frame window, and the loop ends when
        // enumeration returns zero. This method never returns false.
        while(true)
        {
            windowWithLookingForChild = FindWindowEx(IntPtr.Zero, windowWithLookingForChild, TouchKeyboardWindowParentClass1709);
            if(windowWithLookingForChild == IntPtr.Zero)
            {
                // if no parent windows are found then cant be open
                return null;
            }

            IntPtr childHopefullyKeyboardWindow = FindWindowEx(windowWithLookingForChild, IntPtr.Zero, TouchKeyboardWindowClass1709, TouchKeyboardWindowCaption1709);
            if(childHopefullyKeyboardWindow != IntPtr.Zero)
            {
                // if we find a matching window, then keyboard is present
                return true;
            }
        }
    }
    
    // detecting the keyboard is open for Windows pre 1709 or so at least seems possible to check
    // the single TouchKeyboardWindowClass window and that the window style has the visible style
    // and not the disabled style
    private static bool GetIsOpenLegacy()
    {
        IntPtr wnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, TouchKeyboardWindowClass);
        if(wnd == IntPtr.Zero)
        {
            // keyboard window is not there
            return false;
        }

        WindowStyle style = GetWindowStyle(wnd);
        return HasFlag(style, WindowStyle.Visible) && !HasFlag(style, WindowStyle.Disabled);
    }

    private static VirtualKeyboard.WindowStyle GetWindowStyle(IntPtr wnd)
    {
        // -16 is GWL_STYLE.
        return (VirtualKeyboard.WindowStyle)VirtualKeyboard.GetWindowLong(wnd, -16);
    }

    private static bool HasFlag(Enum enum1, Enum enum2)
    {
        // Enums of different types count as not set instead of throwing.
        if(enum1.GetType() != enum2.GetType())
        {
            return false;
        }

        ulong num1 = Convert.ToUInt64(enum1);
        ulong num2 = Convert.ToUInt64(enum2);
        // Every bit of the second value must be present, so Visible|Disabled tested for Visible
        // gives true.
        return (num1 & num2) == num2;
    }
}
