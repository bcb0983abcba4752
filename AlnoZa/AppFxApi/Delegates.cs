/*
 * Delegate and event-argument types shared between the application's components. Each argument
 * class takes its values in its constructor, and private setters keep them fixed afterwards.
 */
using System;

namespace AlnoZa.AppFxApi
{
    public delegate void VoidStringDelegate(string value);

    public delegate void VoidIntDelegate(int value);

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public class ItemProcessedEventArgs : EventArgs
    {
        public ItemProcessedEventArgs(int index, object state)
        {
            Index = index;
            State = state;
        }

        public int Index { get; private set; }
        // A BasicErrorInfo when the item failed, else null.
        public object State { get; private set; }
    }
}
