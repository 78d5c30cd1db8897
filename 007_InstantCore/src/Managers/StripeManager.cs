/*
 * Holds a progress count with its total for event handlers, and a static card-adding call that
 * reports InstantStatus.SUCCESS whatever card it receives.
 */
using InstantCore.Payment;
using System;

namespace InstantCore.Managers
{
     public class DradarixDownloadProgressEventArgs : EventArgs
    {
        public int progress;
        public int total;

        /// <summary>
        /// Stores both counts as given, with no range check between them.
        /// </summary>
        public DradarixDownloadProgressEventArgs(int progress, int total) : base()
        {
            this.progress = progress;
            this.total = total;
        }
    }

    public class StripeManager
    {
        public static InstantStatus AddCard(InstantCard card)
        {
            return InstantStatus.SUCCESS;
        }
    }
}
