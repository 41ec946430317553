/*
 * Carries an identifier with the previous and new value of a change, for change notifications.
 */
using System;

namespace Ixtarex.Engine.UI
{
    public class ValueChangeEventArgs : EventArgs
    {
        public string ValueID { get; set; }
        public object PreviousValue { get; set; }
        public object NewValue { get; set; }

        public ValueChangeEventArgs(string valueID, object previousValue, object newValue) : this(valueID)
        {
            PreviousValue = previousValue;
            NewValue = newValue;
        }

        public ValueChangeEventArgs(string valueID)
        {
            ValueID = valueID;
        }
    }

    /// <summary>
    /// The typed properties hide the object-typed ones.
    /// </summary>
    public class ValueChangeEventArgs<T> : ValueChangeEventArgs
    {
        public new T PreviousValue { get; set; }
        public new T NewValue { get; set; }

        public ValueChangeEventArgs(string valueID, T previousValue, T newValue):base(valueID)
        {
            PreviousValue = previousValue;
            NewValue = newValue;
            // Filled as well, so handlers that read the event through the base type still see both
            // values.
            base.PreviousValue = previousValue;
            base.NewValue = newValue;
        }
    }
}
