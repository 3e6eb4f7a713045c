/*
 * Carries the text of the pressed hex keypad button to event handlers.
 */
using System;

namespace DorneLio.Core.EvtArgs
{
    public class HexKeypadEventArgs : EventArgs
    {
        public string KeypadButton { get; private set; }
        
        public HexKeypadEventArgs(string keypadButton)
        {
            KeypadButton = keypadButton;
        }
    }
}
