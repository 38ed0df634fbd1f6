/*
 * Pairs a message text with the moment it was recorded.
 */
using System;

namespace CinemaManager
{
    public struct MESSAGE_STRUCT
    {
        public DateTime Timestamp;
        public string Message;
    }
}
