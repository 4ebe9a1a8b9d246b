/*
 * A small multicast event holder. The + and - operators add or remove a handler on a protected
 * event and return the same object, so "x += h" changes x in place. Dispatch calls every handler
 * with the given object. TestEventElement fills one slot with a handler that prints each event.
 */
using System;

namespace Dalvotra.Models.GenericTypes
{
    public class EventElement<T>
    {
        public struct EventData
        {
            public T eventData;
        }

        public delegate void EventDelegate(object kEvent);
        protected event EventDelegate eventdelegate;
        public void Dispatch(object kEvent)
        {
            // With no handlers the event is null, so Dispatch does nothing.
            if (eventdelegate != null)
            {
                eventdelegate(kEvent);
            }
        }

        public static EventElement<T> operator +(EventElement<T> kElement, EventDelegate kDelegate)
        {
            kElement.eventdelegate += kDelegate;
            return kElement;
        }

        public static EventElement<T> operator -(EventElement<T> kElement, EventDelegate kDelegate)
        {
            kElement.eventdelegate -= kDelegate;
            return kElement;
        }
    }

    public class TestEventElement
    {
        public EventElement<Bluetooth.DataStructures.CharacteristicUpdate>[] commands = new EventElement<Bluetooth.DataStructures.CharacteristicUpdate>[255];

        public TestEventElement()
        {
            // Array slots start null, so commands[0] is assigned before + is applied to it.
            commands[0] = new EventElement<Bluetooth.DataStructures.CharacteristicUpdate>();
            commands[0] += (kEvent) =>
            {
                System.Console.WriteLine("Event occured: " + kEvent);
            };
        }
    }
}
