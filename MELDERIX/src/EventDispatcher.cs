/*
 * Keeps one static table, shared by all callers, that maps an event name to an ordered list of
 * handlers. AddListener appends a handler and creates the list on first use. RemoveListener drops
 * a handler. Broadcast calls each handler of the event in the order added, passing all of them the
 * same argument array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELDERIX
{
    public class EventDispatcher
    {
        private static Dictionary<string, List<OnNotification>> eventListeners = new Dictionary<string, List<OnNotification>>();

        public static void AddListener(string _event, OnNotification _handler)
        {
            if (eventListeners == null)
            {
                eventListeners = new Dictionary<string, List<OnNotification>>();
            }
            if (!eventListeners.ContainsKey(_event))
            {
                eventListeners.Add(_event, new List<OnNotification>());
            }
            // Adding the same handler twice registers it twice, so each broadcast calls it twice;
            // one RemoveListener then drops only one copy.
            eventListeners[_event].Add(_handler);
        }

        public static void RemoveListener(string _event, OnNotification _handler)
        {
            if (eventListeners.ContainsKey(_event))
            {
                eventListeners[_event].Remove(_handler);
            }
        }

        public static void Broadcast(string _event, params object[] _params)
        {
            // An unknown event is logged and ignored. An event whose handlers were all removed
            // keeps its empty list, so it broadcasts to no one without logging.
            if (!eventListeners.Keys.Contains(_event))
            {
                DebugTool.LogError("MELDERIX.EventDispatcher.Broadcast not found event:" + _event);
                return;
            }
            for (int i = 0; i < eventListeners[_event].Count; i++)
            {
                eventListeners[_event][i](_params);
            }
        }

        public static void Dispose()
        {
            EventDispatcher.eventListeners.Clear();
            // After Dispose, AddListener builds a new table, but RemoveListener and Broadcast throw
            // until AddListener has been called.
            EventDispatcher.eventListeners = null;
        }
    }
}
