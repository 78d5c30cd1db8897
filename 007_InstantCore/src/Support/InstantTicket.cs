using InstantCore.Features;
using System;

namespace InstantCore.Support
{
    public class InstantTicket
    {
        public int Oid { get; set; }
        public InstantDescriptor Dradarix { get; set; }
        public string FirstMessage { get; set; }
        public string Label { get; set; }
        public string Url { get; set; }
        public int MessageCount { get; set; }
        public int UnreadMessagesCount { get; set; }
        public string CountUpdateUrl { get; set; }

        /// <summary>
        /// Two tickets match only when both their descriptor and Oid match; throws if ticket or
        /// Dradarix is null.
        /// </summary>
        public bool Equals(InstantTicket ticket)
        {
            return this.Dradarix.Equals(ticket.Dradarix) && this.Oid == ticket.Oid;
        }
        /// <summary>
        /// Url is appended to the provider base with its trailing slash removed, and the device id
        /// is added with "&amp;", so Url is expected to carry its own leading path and query
        /// string.
        /// </summary>
        public string GetUrl(string csDeviceId)
        {
            string cBaseUrl = Dradarix.Provider.Url.TrimEnd('/');
            return cBaseUrl + Url + "&GDEVICE=" + csDeviceId;
        }
    }
}
