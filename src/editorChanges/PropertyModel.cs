/*
 * Observable values and a list wrapper for the runtime editor. Property<T> holds a current value
 * and a default. It reports changes through OnChanged, tells whether the value differs from the
 * default, and can reset to or adopt the default. Its ToString routes Vector3 and Vector2 through
 * their converters and everything else through invariant-culture conversion. PropertyList<T> is an
 * ICollection over a List<T> that adds index and Last accessors and joins its elements with
 * spaces.
 */
using RuntimeEditor;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace AlriVex
{
    [System.Serializable]
    public class Property<T> {
        private T _value;
        private T _default;

        public delegate void ValueChanged(T value);
        /// <summary>
        /// Called with the new value on every Value set, on a ResetValue that changes something,
        /// and on Changed.
        /// </summary>
        public ValueChanged OnChanged;

        public Property(T value, T defaultValue) {
            _value = value;
            _default = defaultValue;
        }

        public Property(T value) {
            // The single-argument form makes the starting value its own default, so IsDifferent
            // starts false.
            _value = _default = value;
        }

        public T Value {
            get { return _value; }
            // OnChanged fires even when the new value equals the old one.
            set {
                _value = value;
                if (OnChanged != null)
                    OnChanged(_value);
            }
        }

        public T DefaultValue {
            get { return _default; }
        }

        public bool IsDifferent {
            // Calls Equals on the current value, so for a reference type it must not be null.
            get { return _value.Equals(_default) ? false : true; }
        }

        public void ResetValue() {
            // Fires OnChanged only if resetting actually changes the value.
            if (!_value.Equals(_default)) {
                _value = _default;
                if (OnChanged != null)
                    OnChanged(_value);
            }
        }

        public void MakeDefaultValue() {
            // Adopts the current value as the default, so IsDifferent becomes false until the next
            // change.
            _default = _value;
        }

        /// <summary>
        /// Lets callers raise OnChanged after mutating the value without assigning it.
        /// </summary>
        public void Changed() {
            if (OnChanged != null)
                OnChanged(_value);
        }

        public override string ToString() {
            if (typeof(T) == typeof(Vector3)) {
                // The value is already a Vector3 here, so ChangeType hands the boxed vector
                // through for the converter.
                return PropertyV3Converter.V3ToString((Vector3) System.Convert.ChangeType(_value, typeof(Vector3)));
              
            }

            if (typeof(T) == typeof(Vector2))
            {
                return PropertyV2Converter.V2ToString((Vector2)System.Convert.ChangeType(_value, typeof(Vector2)));

            }
            // Invariant culture keeps numbers like 1.5 formatted with a dot regardless of system
            // locale.
            return System.Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class PropertyList<T> : ICollection<T>
    {
        List<T> list;

        public PropertyList() {
            list = new List<T>();
        }

        public PropertyList(int capacity) {
            list = new List<T>(capacity);
        }

        public PropertyList(IEnumerable<T> collection) {
            list = new List<T>(collection);
        }

        // [targetInspector.property.arraySize Accessor
        public int Count {
            get { return list.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        // [targetInspector.property.GetArrayElementAtIndex(i)] Accessors
        public T this[int i] {
            get { return list[i]; }
            set { list[i] = value; }
        }

        public T Last {
            // Reads or writes the final element; on an empty list the index is -1 and List<T>
            // throws.
            get { return list[list.Count - 1]; }
            set { list[list.Count - 1] = value; }
        }

        public void Add(T item) {
            list.Add(item);
        }

        public void Clear() {
            list.Clear();
        }

        public bool Contains(T item) {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex) {
            list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator() {
            return list.GetEnumerator();
        }

        public bool Remove(T item) {
            return list.Remove(item);
        }

        public void RemoveAt(int index) {
            list.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return list.GetEnumerator();
        }

        public override string ToString() {
            // Python/Javascript/PHP/Ruby-style array.join(' ')
            // basically convert each element to string
            // and separate them with spaces
            StringBuilder result = new StringBuilder();
            // For example, elements 1, 2, 3 produce "1 2 3", and an empty list produces an empty
            // string.
            for (int i = 0; i < list.Count; ++i) {
                if (i != 0)
                    result.Append(' ');
                result.Append(list[i]);
            }
            return result.ToString();
        }
    }
}
