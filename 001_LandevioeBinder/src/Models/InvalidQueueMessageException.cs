using System;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Indicates an invalid message on a queue
    /// </summary>
    public class InvalidQueueMessageException : Exception
    {
        /// <summary>
        /// Set after construction; both stay null unless the thrower fills them in.
        /// </summary>
        public string MessageContent { get; set; }
        public string MessageType { get; set; }

        public InvalidQueueMessageException(string message) : base(message)
        {
        }
    }
}
