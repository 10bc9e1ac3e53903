using System;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// What the scene builders make objects with: scenes and prefabs are engine assets, so the host
    /// builds, in code, just the objects, components and fields that the scripts look up. Art is
    /// blank: sprites carry only their names.
    /// </summary>
    public static class SceneKit
    {
        /// <summary>A new object under parent (at the origin, scale one).</summary>
        public static GameObject Obj(string name, Transform parent, bool active = true)
        {
            GameObject go = new GameObject(name);
            go.SetActive(active);
            if (parent != null)
            {
                go.transform.parent = parent;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
            }
            return go;
        }

        /// <summary>
        /// An object whose components are added and filled while it is inactive, then switched on,
        /// so their Awake sees their fields, as a loaded scene's objects do.
        /// </summary>
        public static GameObject Build(string name, Transform parent, Action<GameObject> fill)
        {
            GameObject go = Obj(name, parent, false);
            fill(go);
            go.SetActive(true);
            return go;
        }

        public static UILabel Label(string name, Transform parent, string text)
        {
            UILabel label = Obj(name, parent).AddComponent<UILabel>();
            label.text = text;
            return label;
        }

        public static UISprite Sprite(string name, Transform parent, string spriteName)
        {
            UISprite sprite = Obj(name, parent).AddComponent<UISprite>();
            sprite.spriteName = spriteName;
            return sprite;
        }

        /// <summary>A label that shows the value at path in the nearest root context.</summary>
        public static UILabel Text(string name, Transform parent, string path)
        {
            GameObject go = Obj(name, parent);
            go.AddComponent<UILabel>();
            go.AddComponent<NguiTextBinding>().Path = path;
            return go.GetComponent<UILabel>();
        }

        /// <summary>A tappable area: a box collider of the given size around the object.</summary>
        public static void Collider(GameObject go, float width, float height)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(width, height, 1f);
        }

        /// <summary>A button that calls method on target when tapped, as an NGUI button message does.</summary>
        public static GameObject Button(string name, Transform parent, GameObject target, string method)
        {
            GameObject go = Obj(name, parent);
            Collider(go, 100f, 60f);
            UIButtonMessage message = go.AddComponent<UIButtonMessage>();
            message.target = target;
            message.functionName = method;
            return go;
        }

        /// <summary>A button bound in NData to the context method at path.</summary>
        public static GameObject Command(string name, Transform parent, string path)
        {
            GameObject go = Obj(name, parent);
            Collider(go, 100f, 60f);
            go.AddComponent<NguiCommandBinding>().Path = path;
            return go;
        }

        /// <summary>
        /// A prefab: built once, as an asset outside the scene, and kept under its Resources path;
        /// the scripts and scenes instantiate copies of it.
        /// </summary>
        public static GameObject Prefab(string path, Func<GameObject> build)
        {
            GameObject prefab = UnityEngine.Resources.Load(path) as GameObject;
            if (prefab == null)
            {
                UnityEngine.Resources.Register(path, () => build());
                prefab = UnityEngine.Resources.Load(path) as GameObject;
            }
            return prefab;
        }

        /// <summary>A silent clip of one second.</summary>
        public static AudioClip Clip(string name)
        {
            return AudioClip.Create(name, 44100, 1, 44100, false, false);
        }

        /// <summary>A silent sound effect prefab: an object with an audio source that plays once.</summary>
        public static GameObject Sfx(string name)
        {
            return Prefab("Sfx/" + name, () =>
            {
                GameObject go = new GameObject(name);
                go.AddComponent<AudioSource>().clip = Clip(name);
                go.AddComponent<SelfDestruct>().m_deathTime = 1f;
                return go;
            });
        }
    }
}
