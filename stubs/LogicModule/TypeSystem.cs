// Stand-in for the logic engine's SDK (the engine and its SDK cannot be had here): the type service and the
// value objects that carry a node's ports, with only the members that the nodes and the host call.
using System;
using System.ComponentModel;

namespace LogicModule.ObjectModel.TypeSystem
{
    public interface ITypeService
    {
        BoolValueObject CreateBool(string portType, string name, bool? defaultValue = null);

        IntValueObject CreateInt(string portType, string name, int? defaultValue = null, string unit = null);

        DoubleValueObject CreateDouble(string portType, string name, double? defaultValue = null);

        EnumValueObject CreateEnum(string portType, string name, string[] modes, string initialValue);

        StringValueObject CreateString(string portType, string name);

        TimeSpanValueObject CreateTimeSpan(string portType, string name, TimeSpan? defaultValue);

        IValueObject CreateValueObject(string portType, string name, object defaultValue);
    }

    public interface IValueObject
    {
        event EventHandler<ValueChangedEventArgs> ValueSet;

        string Name { get; }

        bool WasSet { get; set; }

        void SetFromText(string text);
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public enum OutOfRangeBehavior
    {
        Refuse,
        Clamp
    }

    public abstract class ValueObject<T> : IValueObject
    {
        private T value;

        protected ValueObject(string name, object defaultValue)
        {
            Name = name;
            if (defaultValue != null)
            {
                value = (T)defaultValue;
                HasValue = true;
            }
        }

        public event EventHandler<ValueChangedEventArgs> ValueSet;

        public string Name { get; }

        public bool HasValue { get; private set; }

        public bool WasSet { get; set; }

        public T Value
        {
            get
            {
                return value;
            }
            set
            {
                var newValue = Check(value);
                var oldValue = HasValue ? (object)this.value : null;
                this.value = newValue;
                HasValue = true;
                WasSet = true;
                ValueSet?.Invoke(this, new ValueChangedEventArgs(oldValue, newValue));
            }
        }

        public void SetFromText(string text)
        {
            Value = Parse(text);
        }

        protected virtual T Parse(string text)
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
        }

        protected virtual T Check(T newValue)
        {
            return newValue;
        }

        public static implicit operator T(ValueObject<T> valueObject)
        {
            return valueObject.Value;
        }
    }

    public abstract class RangeValueObject<T>(string name, object defaultValue) : ValueObject<T>(name, defaultValue)
        where T : struct, IComparable<T>
    {
        public T? MinValue { get; set; }

        public T? MaxValue { get; set; }

        public OutOfRangeBehavior OutOfRangeBehavior { get; set; }

        protected override T Check(T newValue)
        {
            var min = MinValue ?? newValue;
            var max = MaxValue ?? newValue;
            if (newValue.CompareTo(min) >= 0 && newValue.CompareTo(max) <= 0)
            {
                return newValue;
            }
            if (OutOfRangeBehavior != OutOfRangeBehavior.Clamp)
            {
                throw new ArgumentOutOfRangeException(Name, newValue + " is out of range");
            }
            return newValue.CompareTo(min) < 0 ? min : max;
        }
    }

    public class BoolValueObject(string name, object defaultValue) : ValueObject<bool>(name, defaultValue);

    public class IntValueObject(string name, object defaultValue) : RangeValueObject<int>(name, defaultValue);

    public class DoubleValueObject(string name, object defaultValue) : RangeValueObject<double>(name, defaultValue);

    public class TimeSpanValueObject(string name, object defaultValue) : RangeValueObject<TimeSpan>(name, defaultValue);

    public class StringValueObject(string name, object defaultValue) : ValueObject<string>(name, defaultValue);

    public class EnumValueObject(string name, string[] allowedValues, object defaultValue) : ValueObject<string>(name, defaultValue)
    {
        protected override string Check(string newValue)
        {
            if (Array.IndexOf(allowedValues, newValue) < 0)
            {
                throw new ArgumentException(newValue + " is not a value of " + Name);
            }
            return newValue;
        }
    }

    public class AnyValueObject(string name, object defaultValue) : ValueObject<object>(name, defaultValue)
    {
        protected override object Parse(string text)
        {
            return text;
        }
    }
}
