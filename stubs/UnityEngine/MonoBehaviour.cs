// Stand-in for Unity's MonoBehaviour: the messages the engine sends (found by name, as Unity does),
// coroutines, Invoke, and the WP8 player build's serialization members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public interface IUnitySerializable
    {
        void Unity_Serialize();
        void Unity_Deserialize();
        void Unity_RemapPPtrs();
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal bool m_done;
        internal bool m_endOfFrame;
        internal int m_yieldFrame;
        internal float m_resumeTime;
        internal Coroutine m_waitFor;
        internal WWW m_waitForWWW;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        internal bool Ready
        {
            get
            {
                if (m_waitFor != null)
                {
                    return m_waitFor.m_done;
                }
                if (m_waitForWWW != null)
                {
                    return m_waitForWWW.isDone;
                }
                return Time.frameCount > m_yieldFrame && Time.time >= m_resumeTime;
            }
        }

        /// <summary>Runs the routine to its next yield and records what it waits for.</summary>
        internal void Step()
        {
            m_waitFor = null;
            m_waitForWWW = null;
            m_endOfFrame = false;
            m_resumeTime = 0f;
            bool more;
            try
            {
                more = m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                m_done = true;
                m_owner.m_coroutines.Remove(this);
                return;
            }
            m_yieldFrame = Time.frameCount;
            object current = m_routine.Current;
            if (current is WaitForSeconds)
            {
                m_yieldFrame = -1;
                m_resumeTime = Time.time + ((WaitForSeconds)current).m_seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                m_endOfFrame = true;
            }
            else if (current is Coroutine)
            {
                m_waitFor = (Coroutine)current;
            }
            else if (current is IEnumerator)
            {
                m_waitFor = m_owner.StartCoroutine((IEnumerator)current) ?? new Coroutine(m_owner, null) { m_done = true };
            }
            else if (current is WWW)
            {
                m_waitForWWW = (WWW)current;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<string, MethodInfo> ms_methods = new Dictionary<string, MethodInfo>();

        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        private readonly List<InvokeEntry> m_invokes = new List<InvokeEntry>();
        internal bool m_started;

        private class InvokeEntry
        {
            public string Method;
            public float Time;
            public float Repeat;
        }

        public MonoBehaviour()
        {
        }

        /// <summary>The constructor the WP8 player build gives its script classes.</summary>
        public MonoBehaviour(UIntPtr dummy)
        {
        }

        public virtual void Unity_Serialize()
        {
        }

        public virtual void Unity_Deserialize()
        {
        }

        public virtual void Unity_RemapPPtrs()
        {
        }

        public virtual void UnityFastInvoke_Start()
        {
        }

        public static void HandleFastCallException(Exception e)
        {
            Debug.LogException(e);
        }

        /// <summary>
        /// The script's method of that name taking at most one argument; of two overloads, the one
        /// taking the argument when a value is sent, the parameterless one otherwise (as Invoke).
        /// </summary>
        internal static MethodInfo FindMethod(Type type, string name, bool withValue = true)
        {
            string key = type.FullName + ":" + name + ":" + withValue;
            MethodInfo found;
            if (!ms_methods.TryGetValue(key, out found))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        .OrderBy(m => m.GetParameters().Length == (withValue ? 1 : 0) ? 0 : 1)
                        .FirstOrDefault();
                }
                ms_methods[key] = found;
            }
            return found;
        }

        /// <summary>Calls a message by name; false when the script has no such method.</summary>
        internal bool CallMessage(string name, object value)
        {
            MethodInfo method = FindMethod(GetType(), name, value != null);
            if (method == null)
            {
                return false;
            }
            try
            {
                object result = method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
                if (result is IEnumerator && gameObject.activeInHierarchy)
                {
                    StartCoroutine((IEnumerator)result);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal override void OnEngineAwake()
        {
            CallMessage("Awake", null);
        }

        internal override void OnEngineEnable()
        {
            CallMessage("OnEnable", null);
        }

        internal override void OnEngineDisable()
        {
            CallMessage("OnDisable", null);
        }

        internal override void OnEngineDeactivate()
        {
            StopAllCoroutines();
        }

        internal override void SendDestroy()
        {
            StopAllCoroutines();
            m_invokes.Clear();
            if (m_awake)
            {
                CallMessage("OnDestroy", null);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            m_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = FindMethod(GetType(), methodName, value != null);
            object routine = method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            return StartCoroutine((IEnumerator)routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.m_done = true;
                m_coroutines.Remove(routine);
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_coroutines.Where(c => c.m_routine != null && c.m_routine.GetType().Name.StartsWith("<" + methodName + ">")).ToArray())
            {
                StopCoroutine(c);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_coroutines.ToArray())
            {
                c.m_done = true;
            }
            m_coroutines.Clear();
        }

        public void Invoke(string methodName, float time)
        {
            m_invokes.Add(new InvokeEntry { Method = methodName, Time = Time.time + time, Repeat = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            m_invokes.Add(new InvokeEntry { Method = methodName, Time = Time.time + time, Repeat = repeatRate });
        }

        public void CancelInvoke()
        {
            m_invokes.Clear();
        }

        public bool IsInvoking()
        {
            return m_invokes.Count > 0;
        }

        internal void RunInvokes()
        {
            foreach (InvokeEntry entry in m_invokes.ToArray())
            {
                if (entry.Time > Time.time || !m_invokes.Contains(entry))
                {
                    continue;
                }
                if (entry.Repeat > 0f)
                {
                    entry.Time += entry.Repeat;
                }
                else
                {
                    m_invokes.Remove(entry);
                }
                CallMessage(entry.Method, null);
            }
        }

        internal void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in m_coroutines.ToArray())
            {
                if (!c.m_done && c.m_endOfFrame == endOfFrame && (endOfFrame || c.Ready) && IsAlive(this) && gameObject.activeInHierarchy)
                {
                    c.Step();
                }
            }
        }
    }
}
