/*
 * Holds the user32.dll SendMessage import and the button message that turns on the shield icon.
 */
using System;
using System.Runtime.InteropServices;

namespace Midaro.ServiceConnector.Win32
{
    public class User32
    {
        public const int BCM_FIRST = 0x1600;
        /// <summary>
        /// 0x1600 + 0x000C gives 0x160C.
        /// </summary>
        public const int BCM_SETSHIELD = (BCM_FIRST + 0x000C);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
    }
}
