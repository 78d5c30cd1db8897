/*
 * Event data carrying a loaded WbsManager and a mode that starts as None.
 */
using System;

namespace IxlaLor
{
    public class LoadFileEventArgs : EventArgs
    {
        public WbsManager WbsManager { get; set; }

        public WbsMode Mode { get; set; } = WbsMode.None;
    }
    public enum WbsMode
    {
        None,
        Rebase
    }
}
