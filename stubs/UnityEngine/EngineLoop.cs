// The Unity player's frame loop, which the tests and the start drive: one call to Frame() runs one
// frame at a fixed time step.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<KeyValuePair<Object, float>> ms_destroys = new List<KeyValuePair<Object, float>>();

        /// <summary>The time step of one frame, in seconds.</summary>
        public static float FrameTime = 1f / 30f;

        internal static void ScheduleDestroy(Object obj, float time)
        {
            ms_destroys.Add(new KeyValuePair<Object, float>(obj, time));
        }

        private static IEnumerable<MonoBehaviour> Running()
        {
            return GameObject.SceneObjects(false).SelectMany(go => go.Components).OfType<MonoBehaviour>().Where(mb => mb.IsRunning).ToArray();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.Advance(FrameTime);
            UnityPlayer.UnityApp.RunPending();
            Application.LoadPendingLevel();
            foreach (Component c in GameObject.SceneObjects(false).SelectMany(go => go.Components).ToArray())
            {
                if (Object.IsAlive(c) && c.gameObject.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled))
                {
                    c.EngineFrame(Time.deltaTime);
                }
            }
            Triggers.Step();
            foreach (MonoBehaviour mb in Running().Where(mb => !mb.m_started))
            {
                mb.m_started = true;
                mb.CallMessage("Start", null);
            }
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
            // times per frame depending on the elapsed time.
            Send("FixedUpdate");
            Send("Update");
            foreach (MonoBehaviour mb in GameObject.SceneObjects(false).SelectMany(go => go.Components).OfType<MonoBehaviour>().ToArray())
            {
                if (Object.IsAlive(mb) && mb.gameObject.activeInHierarchy)
                {
                    mb.RunInvokes();
                    mb.RunCoroutines(false);
                }
            }
            Send("LateUpdate");
            foreach (MonoBehaviour mb in GameObject.SceneObjects(false).SelectMany(go => go.Components).OfType<MonoBehaviour>().ToArray())
            {
                mb.RunCoroutines(true);
            }
            foreach (KeyValuePair<Object, float> due in ms_destroys.Where(d => d.Value <= Time.time).ToArray())
            {
                ms_destroys.Remove(due);
                Object.DestroyImmediate(due.Key);
            }
            Input.EndFrame();
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour mb in Running())
            {
                if (mb.m_started && mb.IsRunning)
                {
                    mb.CallMessage(message, null);
                }
            }
        }

        /// <summary>Sends a message to every script of every active object (the player's lifecycle calls).</summary>
        public static void SendToAll(string message, object value)
        {
            foreach (MonoBehaviour mb in GameObject.SceneObjects(false).SelectMany(go => go.Components).OfType<MonoBehaviour>().ToArray())
            {
                if (Object.IsAlive(mb))
                {
                    mb.CallMessage(message, value);
                }
            }
        }

        /// <summary>Destroys every object and starts the clock again, as a fresh player would.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.AllObjects().Where(g => g.transform.parent == null).ToArray())
            {
                Object.DestroyImmediate(go);
            }
            ms_destroys.Clear();
            Time.Reset();
            Application.ResetLevels();
            UnityPlayer.UnityApp.Reset();
        }
    }
}
