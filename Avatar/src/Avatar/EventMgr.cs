/*
 * Routes named events to handlers through a dictionary that maps each name to one multicast
 * delegate. AddListener appends to a name's delegate, RemoveListener detaches from it, and Emit
 * calls every attached handler with the name and payload. Init must run first, and again after
 * Dispose, because AddListener and Emit use the dictionary without a null check.
 */
using System.Collections.Generic;

namespace Avatar
{
    public class EventMgr : Singleton<EventMgr>
    {
        private Dictionary<string, OnEventAction> eventActions = null;
        public delegate void OnEventAction(string eventName, object udata);

        public void Init()
        {
            eventActions = new Dictionary<string, OnEventAction>();
        }

        public void AddListener(string eventName, OnEventAction onEvent)
        {
            if (eventActions.ContainsKey(eventName))
            {
                // Combine appends to the invocation list, so adding the same handler twice makes
                // it run twice per Emit.
                eventActions[eventName] = (OnEventAction)OnEventAction.Combine(eventActions[eventName], onEvent);
            }
            else
            {
                eventActions[eventName] = onEvent;
            }
        }


        public void RemoveListener(string eventName, OnEventAction onEvent)
        {
            if(eventActions != null)
            {
                if (eventActions.ContainsKey(eventName))
                {
                    // Removing the last handler leaves the key mapped to null. The null check in
                    // Emit covers that case.
                    eventActions[eventName] = (OnEventAction)OnEventAction.Remove(eventActions[eventName], onEvent);
                }
            }
        }

        public void Emit(string eventName, object udata)
        {
            if (eventActions.ContainsKey(eventName))
            {
                if ((object)eventActions[eventName] != null)
                {
                    // Handlers run in the order they were added. If one throws, the handlers after
                    // it are not called.
                    eventActions[eventName](eventName, udata);
                }
            }
        }

        public void Dispose()
        {
            if (eventActions != null)
            {
                eventActions.Clear();
                eventActions = null;
            }
        }
    }
}
