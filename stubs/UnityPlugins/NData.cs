// Stand-in for the NData package's data contexts (namespace EZData): a property keeps its value
// and raises OnChange when it changes; a collection keeps its items and one selected item; a
// variable context holds a sub-context. Scenes reach them by path (see ResolvePath).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace EZData
{
    public delegate void NotifyPropertyChanged();

    public class Context
    {
        public Context()
        {
        }

        /// <summary>The constructor the WP8 player build gives its classes.</summary>
        public Context(UIntPtr dummy)
        {
        }

        /// <summary>
        /// Follows a dotted path from this context, as NData bindings do: a name N is the
        /// property N (or its NProperty / NEzVariableContext field), and on a collection
        /// SelectedItem is the selected item and a number the item at that index. A variable
        /// context or property met on the way is stepped into through its value.
        /// </summary>
        public object ResolvePath(string path)
        {
            object current = this;
            foreach (string part in path.Split('.'))
            {
                if (current is IProperty)
                {
                    current = ((IProperty)current).Value;
                }
                if (current == null)
                {
                    return null;
                }
                current = Member(current, part);
            }
            return current;
        }

        internal static object Member(object owner, string name)
        {
            Type type = owner.GetType();
            int index;
            if (int.TryParse(name, NumberStyles.None, CultureInfo.InvariantCulture, out index))
            {
                MethodInfo getItem = type.GetMethod("GetItem", new[] { typeof(int) });
                return getItem != null ? getItem.Invoke(owner, new object[] { index }) : null;
            }
            foreach (string candidate in new[] { name + "EzVariableContext", name + "Property", name })
            {
                PropertyInfo prop = type.GetProperty(candidate, BindingFlags.Public | BindingFlags.Instance);
                if (prop != null && prop.GetIndexParameters().Length == 0)
                {
                    return prop.GetValue(owner);
                }
                FieldInfo field = type.GetField(candidate, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            return null;
        }
    }

    public interface IProperty
    {
        object Value { get; }
    }

    public class Property<T> : IProperty
    {
        private T m_value;

        public event NotifyPropertyChanged OnChange;

        public Property()
        {
        }

        public virtual T GetValue()
        {
            return m_value;
        }

        public virtual void SetValue(T value)
        {
            if (EqualityComparer<T>.Default.Equals(m_value, value))
            {
                return;
            }
            m_value = value;
            RaiseChange();
        }

        protected void RaiseChange()
        {
            if (OnChange != null)
            {
                OnChange();
            }
        }

        object IProperty.Value
        {
            get { return GetValue(); }
        }
    }

    public class VariableContext<T> : Context, IProperty where T : Context
    {
        private T m_value;

        public VariableContext(T value)
        {
            m_value = value;
        }

        public T Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
            }
        }

        object IProperty.Value
        {
            get { return m_value; }
        }
    }

    public class Collection<T> : Context where T : Context
    {
        private readonly List<T> m_items = new List<T>();
        private readonly bool m_autoSelect;
        private int m_selectedIndex = -1;

        public Collection(bool autoSelect)
        {
            m_autoSelect = autoSelect;
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public T GetItem(int index)
        {
            return index >= 0 && index < m_items.Count ? m_items[index] : null;
        }

        public void Add(T item)
        {
            m_items.Add(item);
            if (m_autoSelect && m_selectedIndex < 0)
            {
                SelectItem(0);
            }
        }

        public void Clear()
        {
            m_items.Clear();
            SelectItem(-1);
        }

        public void SelectItem(int index)
        {
            m_selectedIndex = index >= 0 && index < m_items.Count ? index : -1;
        }

        public int SelectedIndex
        {
            get { return m_selectedIndex; }
        }

        public T SelectedItem
        {
            get { return GetItem(m_selectedIndex); }
        }

        public bool HasSelection
        {
            get { return m_selectedIndex >= 0; }
        }
    }
}
