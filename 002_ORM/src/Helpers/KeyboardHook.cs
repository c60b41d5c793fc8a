using System;
using System.Runtime.InteropServices;

namespace SHIELD.Helpers
{
    // Win32 low-level keyboard hook (user32), used by the players to swallow the Print Screen key.
    static class KeyboardHook
    {
        // LowLevelKeyboardProc(nCode, wParam = the key message, lParam = KBDLLHOOKSTRUCT*)
        public delegate int HookProc(int nCode, int wParam, IntPtr lParam);

        public const int WH_KEYBOARD_LL = 13;
        public const int KEY_DOWN = 0x0100;     // WM_KEYDOWN

        public enum idHook
        {
            WH_KEYBOARD_LL = KeyboardHook.WH_KEYBOARD_LL
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(idHook idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        // WPARAM and LRESULT are pointer-sized in user32.
        [DllImport("user32.dll", EntryPoint = "CallNextHookEx", SetLastError = true)]
        private static extern IntPtr CallNextHookExNative(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        public static int CallNextHookEx(IntPtr hhk, int nCode, int wParam, IntPtr lParam)
        {
            return (int)CallNextHookExNative(hhk, nCode, (IntPtr)wParam, lParam).ToInt64();
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);
    }
}
