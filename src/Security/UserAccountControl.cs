/*
 * Helpers for User Account Control. They detect whether the OS has it and whether the process runs
 * as an administrator, draw the shield icon on a button, and start the executable again with the
 * shell's runas verb to ask for elevation.
 */
using System;
using System.Security.Principal;
using Midaro.ServiceConnector.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;

namespace Midaro.ServiceConnector.Security
{
    public static class UserAccountControl
    {
        public static bool IsUACAvailable
        {
            // Major version 6 or higher counts as having UAC.
            get { return System.Environment.OSVersion.Version.Major >= 6; }
        }

        public static bool IsElevated
        {
            get
            {
                WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
                WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
                // Under UAC a filtered token reports false here until the process is elevated.
                return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// System flat style is needed for the button to draw the shield; the nonzero lParam of
        /// BCM_SETSHIELD turns it on.
        /// </summary>
        public static void AddShield(Button button)
        {
            button.FlatStyle = FlatStyle.System;
            User32.SendMessage(button.Handle, (uint)User32.BCM_SETSHIELD, System.IntPtr.Zero, new System.IntPtr(-1));
        }

        public static Process RestartElevated(string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            // The runas verb works only through the shell, so UseShellExecute must be true.
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = System.Environment.CurrentDirectory;
            // Starts the same executable in the same working directory, passing on the given
            // arguments.
            startInfo.FileName = Application.ExecutablePath;
            startInfo.Verb = "runas";
            startInfo.Arguments = arguments;

            try
            {
                return Process.Start(startInfo);
            }
            catch (Win32Exception)
            {
                // A Win32Exception, as when the user declines the elevation prompt, gives null
                // instead of a process.
                return null;
            }
        }
    }
}
