/*
 * Bundles an untyped icon, a label and two callbacks, one to add and one to open, for a dashboard
 * entry.
 */
using System;

namespace InstantCore.Support
{
    public class UserDashboardService
    {
        public UserDashboardService(object cIcon, string csLabel, Action cOnAdd, Action cOnOpen)
        {
            Icon = cIcon;
            Label = csLabel;
            OnAdd = cOnAdd;
            OnOpen = cOnOpen;
        }

        public object Icon { get; set; }
        public string Label { get; set; }
        public Action OnAdd { get; set; }
        public Action OnOpen { get; set; }
    }
}
