using System;
using System.Windows.Forms;

namespace LandaDex
{
    /// <summary>
    /// Sets the input mode of the Windows CE input panel.
    /// </summary>
    public class InputModeEditor
    {
        private const UInt32 EM_SETINPUTMODE = 0x00de;
        private const UInt32 GW_CHILD = 5;


        public enum InputMode
        {
            Spell = 0,
            T9 = 1,
            Numbers = 2,
            Text = 3
        }

        /// <summary>
        /// Acts only on Windows CE. Capturing the control makes GetCapture return its window
        /// handle, and the input mode message is then sent to the first child of that window. The
        /// handle passes through UInt32, so it must fit in 32 bits.
        /// </summary>
        public static void SetInputMode(Control aControl, InputMode aMode)
        {
            if (!Win32Kernel.FullFramework())
            {
                // Windows CE kludge for numeric keypad display
                aControl.Capture = true;
                UInt32 iTouchPanelWindow = (UInt32)Win32Kernel.GetCapture();
                aControl.Capture = false;
                iTouchPanelWindow = (UInt32)Win32Kernel.GetWindow((IntPtr)iTouchPanelWindow, GW_CHILD);

                Win32Kernel.SendMessage((IntPtr)iTouchPanelWindow, EM_SETINPUTMODE, 0, (UInt32)aMode);
            }
        }
    }
}
