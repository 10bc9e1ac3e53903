using System;
using System.Collections.Generic;

namespace EZData
{
    /// <summary>
    /// A property whose value lives in the player's profile under a key (JALVANEXPlayer.PlayerData),
    /// so it is saved with the profile and read back from it. Until a key is set, or while no
    /// profile is loaded, it behaves as a plain property.
    /// </summary>
    public class JALVANEX_PlayerProperty<T> : Property<T>
    {
        private string m_key;
        private T m_default;
        private T m_lastSeen;

        public void SetDataKey(string key)
        {
            SetDataKey(key, null);
        }

        public void SetDataKey(string key, object def)
        {
            m_key = key;
            m_default = def == null ? default(T) : (T)Convert.ChangeType(def, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            m_lastSeen = GetValue();
            // Another profile brings other values: tell the listeners when this one differs.
            JALVANEXPlayer.OnPlayerChanged += OnPlayerChanged;
        }

        private static EvvolorNode Data
        {
            get { return AutoCreatedSingleton<JALVANEXPlayer>.Exists() ? AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData : null; }
        }

        /// <summary>The node of this property's key in the given player data.</summary>
        public EvvolorNode GetPlayerNodeFrom(EvvolorNode root)
        {
            return root[m_key];
        }

        public override T GetValue()
        {
            EvvolorNode node;
            if (m_key == null || Data == null)
            {
                return base.GetValue();
            }
            if (!Data.TryGetValue(m_key, out node) || node.Value == null)
            {
                return m_default;
            }
            return (T)node.GetValue<T>();
        }

        public override void SetValue(T value)
        {
            if (m_key == null || Data == null)
            {
                base.SetValue(value);
                return;
            }
            if (EqualityComparer<T>.Default.Equals(GetValue(), value))
            {
                return;
            }
            object boxed = value;
            if (boxed is bool)
            {
                Data[m_key].SetValue((bool)boxed ? 1 : 0);
            }
            else if (boxed is int)
            {
                Data[m_key].SetValue((int)boxed);
            }
            else
            {
                Data[m_key].SetValue(Convert.ToString(boxed, System.Globalization.CultureInfo.InvariantCulture));
            }
            AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
            m_lastSeen = value;
            RaiseChange();
        }

        private void OnPlayerChanged()
        {
            T value = GetValue();
            if (!EqualityComparer<T>.Default.Equals(m_lastSeen, value))
            {
                m_lastSeen = value;
                RaiseChange();
            }
        }
    }
}
