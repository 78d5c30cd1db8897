/*
 * Event data for object updates: WbsManager.ReactorUpdate fills EntDBObject and ModeCalc, and
 * leaves Mode and MovItem at their defaults.
 */
using System;

namespace IxlaLor
{
    public enum EntAction
    {
        None,
        Modified,
        Erased,
        Show,
        Report
    }
    public class AcadEventArgs : EventArgs
    {
        public EntAction Mode;
        public EntModeCalc ModeCalc;
        public object EntDBObject { get; set; }
        public MovItem MovItem { get; set; }
    }
}
