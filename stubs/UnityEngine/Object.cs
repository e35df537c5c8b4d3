// Stand-in for the Unity engine: the scene's objects, their components and transforms, with only
// the members that the game calls. No rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static List<Object> s_Objects = new List<Object>();

        public string name = "";

        public Object() { s_Objects.Add(this); }

        /// <summary>Every object of that type still in the scene, in the order made.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            // Unlike Unity, whose FindObjectsOfType skips inactive objects, this stub returns
            // inactive ones too, in the order they were made.
            return s_Objects.FindAll(o => type.IsInstanceOfType(o)).ToArray();
        }

        /// <summary>Takes the object out of the scene; a GameObject takes its components and children with it.</summary>
        public static void Destroy(Object obj)
        {
            // Removal is immediate here, whereas Unity destroys the object after the current
            // frame's Update loop. A destroyed object here also does not compare equal to null, as
            // it does in Unity.
            s_Objects.Remove(obj);
            GameObject go = obj as GameObject;
            if (go == null)
                return;
            foreach (Component c in go.m_Components)
                s_Objects.Remove(c);
            while (go.transform.GetChildCount() > 0)
                Destroy(go.transform.GetChild(0).gameObject);
            go.transform.parent = null;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        public int layer = 0;
        public bool active = true;
        public Transform transform;
        public GameObject gameObject { get { return this; } }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(Type type) { return m_Components.Find(c => type.IsInstanceOfType(c)); }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

        public void SetActiveRecursively(bool state)
        {
            active = state;
            for (int i = 0; i < transform.GetChildCount(); i++)
                transform.GetChild(i).gameObject.SetActiveRecursively(state);
        }

        /// <summary>An active object by name, or by a path "A/B/C" through the children of A.</summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            foreach (Object o in FindObjectsOfType(typeof(GameObject)))
            {
                GameObject go = (GameObject)o;
                if (go.name != names[0])
                    continue;
                for (int n = 1; go != null && n < names.Length; n++)
                    go = go.transform.Find(names[n]);
                if (go != null && go.active)
                    return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub: changing it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>Position and rotation kept relative to the parent, so children follow it.</summary>
    public class Transform : Component
    {
        Transform m_Parent;
        List<Transform> m_Children = new List<Transform>();
        public Vector3 localPosition;
        Quaternion m_LocalRotation = Quaternion.identity;

        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                Vector3 pos = position;
                Quaternion rot = rotation;
                if (m_Parent != null) m_Parent.m_Children.Remove(this);
                m_Parent = value;
                if (m_Parent != null) m_Parent.m_Children.Add(this);
                position = pos;
                rotation = rot;
            }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.position + m_Parent.rotation * localPosition; }
            set { localPosition = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * (value - m_Parent.position); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }
        public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }
        public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }

        public int GetChildCount() { return m_Children.Count; }
        public Transform GetChild(int index) { return m_Children[index]; }

        internal GameObject Find(string name)
        {
            Transform child = m_Children.Find(c => c.gameObject.name == name);
            return child == null ? null : child.gameObject;
        }

        /// <summary>Turns the object about a world axis through its own position, by an angle in radians.</summary>
        public void RotateAround(Vector3 axis, float angle)
        {
            rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation;
        }
    }
}
