/*
 * Signature for handlers that receive a text message together with its sending object.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CinemaManager.WebSocketServer
{
    public delegate void MessageReceivedHandler (Object sender, MessageReceivedArgs args);
}
