using System;
using System.Runtime.InteropServices;
using Xilium.CefGlue;

namespace Intuit.FenriVex.QBOWinClient.QBBrowser.CefGlue
{
    internal class QBCefWebKeyBoardEventHandler : CefKeyboardHandler
    {
        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        private static int WM_KEYDOWN = 0x100;
        private readonly QBCefBrowser _core;

        public QBCefWebKeyBoardEventHandler(QBCefBrowser core)
            : base()
        {
            _core = core;
        }

        protected override bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr os_event,
                                              out bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            // Only raw key-down events are handled, so char and key-up events pass through to the
            // page.
            if(keyEvent.EventType != CefKeyEventType.RawKeyDown)
            {
                //only handle raw key down event
                return false;
            }
            // Shift alone is left to the page so typing capitals is never intercepted.
            if(keyEvent.Modifiers == CefEventFlags.ShiftDown)
            {
                return false;
            }
            // Browsers marked as popup (the PDF popup) and the login browser close on Esc or Alt+F4 and forward no other keys.
            if (_core.IsPopup || _core.isLoginBrowser)
            {
                if(keyEvent.EventType == CefKeyEventType.RawKeyDown)
                {
                    if((keyEvent.Modifiers == CefEventFlags.None && keyEvent.WindowsKeyCode == 0x1B) ||
                        (keyEvent.Modifiers == CefEventFlags.AltDown && keyEvent.WindowsKeyCode == 0x73) )
                    {
                        _core.Close();
                    }
                }
                return false;
            }
            return ProcessKeyBoardShortcut(keyEvent);
        }

        /// <summary>
        /// Forwarded keys are posted to the main window as WM_KEYDOWN and kept from the page by
        /// returning true.
        /// </summary>
        private bool ProcessKeyBoardShortcut(CefKeyEvent keyEvent)
        {
            if (keyEvent.WindowsKeyCode == 112 || //F1
                keyEvent.WindowsKeyCode == 113 || //F2
                keyEvent.WindowsKeyCode == 114 || //F3
                keyEvent.WindowsKeyCode == 116 || //F5
                keyEvent.WindowsKeyCode == 122) //F11
            {
                PostMessage(_core.MainWindowHandle, (uint)WM_KEYDOWN, keyEvent.WindowsKeyCode, _core.MainWindowHandle.ToInt32());
                return true;
            }
            // Modifier combos go to the main window, except Alt by itself and the Ctrl editing
            // keys (copy, paste, cut, select all, redo, undo), which stay with the page.
            if (keyEvent.EventType == CefKeyEventType.RawKeyDown &&
                (keyEvent.Modifiers != CefEventFlags.None) &&
                (keyEvent.Modifiers != CefEventFlags.IsKeyPad) &&
                 (keyEvent.WindowsKeyCode != 18)) //Prevent Alt key only) 
            {
                //Any modifier keys without Ctrl only, QBOW-7583
                if (keyEvent.Modifiers != CefEventFlags.ControlDown ||
                    (keyEvent.Modifiers == CefEventFlags.ControlDown && 
                        (keyEvent.WindowsKeyCode != 67) && //Prevent Ctrl + C
                        (keyEvent.WindowsKeyCode != 86) && //Prevent Ctrl + V
                        (keyEvent.WindowsKeyCode != 88) && //Prevent Ctrl + X
                        (keyEvent.WindowsKeyCode != 65) && //Prevent Ctrl + A 
                        (keyEvent.WindowsKeyCode != 89)&&  //Prevent Ctrl + Y
                        (keyEvent.WindowsKeyCode != 90)))  //Prevent Ctrl + Z
            {
                    PostMessage(_core.MainWindowHandle, (uint)WM_KEYDOWN, keyEvent.WindowsKeyCode, _core.MainWindowHandle.ToInt32());
                    return true;
                }
            }
            if (keyEvent.EventType == CefKeyEventType.RawKeyDown &&
                (keyEvent.Modifiers == CefEventFlags.None) &&
                (keyEvent.WindowsKeyCode == 0x1B) && //Escape button pressed
                !_core.IsTrowserPresent)
            {
                //If no trowser  is present then esc should close the current window
                PostMessage(_core.MainWindowHandle, (uint)WM_KEYDOWN, keyEvent.WindowsKeyCode, _core.MainWindowHandle.ToInt32());
                return true;
            }
            return false;
        }
    }
}
