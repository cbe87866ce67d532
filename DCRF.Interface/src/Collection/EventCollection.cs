/*
 * Keeps event handlers for one container object in a singly linked list of key and delegate
 * entries, with each new key pushed onto the head. Every lookup first checks the key's string form
 * against SupportedEvents, so that list must be set before any handler is added, removed or
 * raised. Only the object given to the constructor may raise events; RaiseEvent invokes the
 * combined delegate stored under the key.
 */
using System;
using System.Collections.Generic;
using DCRF.Interface.Core;

namespace DCRF.Interface.Collection
{
    public class EventCollection: IDisposable
    {

        public EventCollection(object container)
        {
            this.container = container;
        }

        public List<string> SupportedEvents
        {
            get
            {
                return supportedEvents;
            }
            set
            {
                // Once a non-null list has been assigned, any further set throws, even one passing
                // the same list.
                if (supportedEvents != null)
                {
                    throw new Exception("You cannot alter supported events for EventCollection");
                }
                supportedEvents = value;
            }
        }

        private bool IsSupportedEvent(string key)
        {
            return supportedEvents.Contains(key);
        }

        public void AddHandler(object key, ComponentEventHandler value)
        {
            ListEntry entry = Find(key);
            if (entry != null)
            {
                // Combining appends to the existing invocation list, so the same handler added
                // twice runs twice.
                entry.handler = Delegate.Combine(entry.handler, value) as ComponentEventHandler;
            }
            else
            {
                head = new ListEntry(key, value, head);
            }
        }
        
        public void Dispose()
        {
            // Dropping the head releases every entry; the supported events and the container are
            // kept.
            head = null;
        }

        private ListEntry Find(object key)
        {
            // Support is checked on the key's ToString, while entries are matched with Equals on
            // the key object itself.
            if (!IsSupportedEvent(key.ToString()))
            {
                throw new Exception("Event " + key + " is not supported.");
            }
            ListEntry e;
            for (e = head; e != null; e = e.next)
            {
                if (e.key.Equals(key))
                {
                    break;
                }
            }
            // Null when the loop runs past the last entry without a match.
            return e;
        }


        public void RemoveHandler(object key, ComponentEventHandler value)
        {
            ListEntry entry = Find(key);
            if (entry != null)
            {
                // Delegate.Remove takes out the last occurrence of value; when the last handler
                // goes, the entry stays in the list with a null handler.
                entry.handler = Delegate.Remove(entry.handler, value) as ComponentEventHandler;
            }
        }
        private ComponentEventHandler this[object key]
        {
            get
            {
                ListEntry entry = Find(key);
                if (entry != null)
                {
                    return entry.handler;
                }
                return null;
            }
            set
            {
                ListEntry entry = Find(key);
                if (entry != null)
                {
                    entry.handler = value;
                }
                else
                {
                    head = new ListEntry(key, value, head);
                }
            }
        }

        public void RaiseEvent(object sender, string key, params object[] args)
        {
            // Equals is used, not reference comparison, so an object equal to the container is
            // also accepted.
            if (!sender.Equals(container))
            {
                throw new Exception("Only container of eventCollection can raise events");
            }
            // The indexer goes through Find, so raising an unsupported event throws even when no
            // handler is registered.
            ComponentEventHandler d = this[key];
            if (d != null)
            {
                d.Invoke(args);
            }
        }

        sealed class ListEntry
        {
            public ListEntry(object key, ComponentEventHandler handler, ListEntry next)
            {
                this.next = next;
                this.key = key;
                this.handler = handler;
            }

            internal ComponentEventHandler handler;
            internal object key;
            internal ListEntry next;
        }

        ListEntry head;
        List<string> supportedEvents = null;
        object container = null;
    }
}
