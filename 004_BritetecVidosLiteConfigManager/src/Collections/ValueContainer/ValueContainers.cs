/*
 * Value containers that
 * gather one value per device of a selection. Setting Value adds a sample; MultipleValue tells
 * that the devices disagree, Value gives the first sample, ValueMin the smallest, ValueCount how
 * many were added and String the common value as text (empty when there is none).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Collections.ValueContainer
{
    public abstract class ValueContainerBase<T>
    {
        private readonly List<T> m_values = new List<T>();

        public object Tag { get; set; }

        public T Value
        {
            get { return m_values.Count > 0 ? m_values[0] : default(T); }
            set
            {
                if (m_values.Count > 0 && !AreEqual(m_values[0], value))
                    MultipleValue = true;
                m_values.Add(value);
            }
        }

        public bool MultipleValue { get; private set; }

        public int ValueCount { get { return m_values.Count; } }

        public T ValueMin { get { return m_values.Count > 0 ? m_values.Min() : default(T); } }

        public virtual string String
        {
            get { return m_values.Count > 0 && !MultipleValue ? Convert.ToString(m_values[0], CultureInfo.InvariantCulture) : string.Empty; }
        }

        public void Reset()
        {
            m_values.Clear();
            MultipleValue = false;
        }

        public virtual void FromString(string text)
        {
            Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        protected virtual bool AreEqual(T a, T b)
        {
            return EqualityComparer<T>.Default.Equals(a, b);
        }
    }

    public class Int32ValueContainer : ValueContainerBase<int> { }

    public class UInt16ValueContainer : ValueContainerBase<ushort> { }

    public class UInt32ValueContainer : ValueContainerBase<uint> { }

    public class ByteValueContainer : ValueContainerBase<byte> { }

    public class BoolValueContainer : ValueContainerBase<bool> { }

    public class StringValueContainer : ValueContainerBase<string>
    {
        public override void FromString(string text)
        {
            Value = text;
        }
    }

    public class ObjectValueContainer : ValueContainerBase<object>
    {
        protected override bool AreEqual(object a, object b)
        {
            return Equals(a, b);
        }
    }

    public class ByteArrayValueContainer : ValueContainerBase<byte[]>
    {
        protected override bool AreEqual(byte[] a, byte[] b)
        {
            return a == b || (a != null && b != null && a.SequenceEqual(b));
        }
    }

    /// <summary>
    /// Counts how many devices reported each value.
    /// </summary>
    public class ArrayValueContainer<T>
    {
        public Dictionary<T, int> Items { get; } = new Dictionary<T, int>();

        public void Add(T value)
        {
            Items.TryGetValue(value, out int count);
            Items[value] = count + 1;
        }
    }
}
