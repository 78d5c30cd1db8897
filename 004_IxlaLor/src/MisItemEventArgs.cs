/*
 * Event data pairing a MisItem with its calculation mode.
 */
using System;

namespace IxlaLor
{
    public class MisItemEventArgs : EventArgs
    {
        public MisItem Item { get; set; }
        public EntModeCalc eModeCalc { get; set; }
    }
}
