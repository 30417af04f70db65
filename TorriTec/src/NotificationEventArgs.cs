/*
 * Carries the title and message text of one notification to event handlers.
 */
using System;

namespace TorriTec
{
    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
