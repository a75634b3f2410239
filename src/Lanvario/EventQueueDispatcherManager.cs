/*
 * Event payload types. Each event has a name and an optional value, and subclasses add fields for
 * network responses or chat messages.
 */
using System;
using UnityEngine;
using Lanvario;
using SimpleJson;
namespace Lanvario
{
    public class EventBase
    {
        public object eventValue;
        public string sEventName;
        public EventBase()
        {
            // Without an explicit name, each subclass is named by its runtime type, for example
            // Lanvario.ChatEvent.
            sEventName = this.GetType().FullName;
        }

        /// <summary>
        /// Sets the name and value given by the caller, and does not use the type-name default.
        /// </summary>
        public EventBase(String eventName, object ev)
        {
            this.eventValue = ev;
            this.sEventName = eventName;
        }
    }

    /// <summary>
    /// Carries a request and its JSON data. It keeps the default name from its runtime type.
    /// </summary>
    public class PomeloEvent : EventBase
    {
        public PomeloRequest req;
        public JsonObject data;
    }
    /// <summary>
    /// Carries a channel number, the message text and a sender name.
    /// </summary>
    public class ChatEvent : EventBase
    { 
        public int iChannel;
        public string sContent;
        public string sName;
    }
}
