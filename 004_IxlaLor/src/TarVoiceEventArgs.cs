/*
 * Event data carrying one TarVoice price entry.
 */
using System;

namespace IxlaLor
{
    public class TarVoiceEventArgs : EventArgs
    {
        public TarVoice Item { get; set; }
    }
}
