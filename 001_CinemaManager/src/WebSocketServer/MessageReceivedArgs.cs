/*
 * Event data holding one received text message, readable only inside the assembly through
 * GetMessage.
 */
using System;

namespace CinemaManager.WebSocketServer
{
    public class MessageReceivedArgs : EventArgs
    {
        private string _message;

        public MessageReceivedArgs(string message)
        {
            _message = message;
        }
        internal string GetMessage()
        {
            return _message;
        }

    }
}
