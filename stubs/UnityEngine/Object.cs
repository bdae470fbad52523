// Stand-in for the engine (Unity): objects, game objects, components and behaviours. Their life
// cycle is run by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        private string m_Name = string.Empty;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        /// <summary>
        /// A destroyed object equals null, as the callers expect.
        /// </summary>
        public static bool operator ==(Object A, Object B)
        {
            if (ReferenceEquals(A, B)) return true;
            if (ReferenceEquals(B, null)) return A.m_Destroyed;
            if (ReferenceEquals(A, null)) return B.m_Destroyed;
            return false;
        }
        public static bool operator !=(Object A, Object B) { return !(A == B); }
        public static implicit operator bool(Object Item) { return Item != null; }
        public override bool Equals(object Other) { return (Other is Object) ? this == (Object)Other : (Other == null && m_Destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Game objects and components go at the end of the frame; other objects at once.
        /// </summary>
        public static void Destroy(Object Item)
        {
            // Only game objects and components are queued here; any other object counts as
            // destroyed at once, unlike Unity, which delays every destruction until after the
            // current Update loop.
            if (Item is GameObject || Item is Component) EngineHost.s_PendingDestroy.Add(Item);
            else if (!ReferenceEquals(Item, null)) Item.m_Destroyed = true;
        }

        /// <summary>
        /// Copies the hierarchy of a game object or of a component's object under the parent, with
        /// the references inside the copied hierarchy pointing at the copies.
        /// </summary>
        public static T Instantiate<T>(T Original, Transform Parent) where T : Object
        {
            // Any original that is neither a game object nor a component fails this cast, unlike
            // Unity, which can also instantiate other objects such as scriptable objects or
            // materials.
            GameObject Source = (Original as GameObject) ?? ((Component)(Object)Original).gameObject;
            Dictionary<Object, Object> Copies = new Dictionary<Object, Object>();
            EngineHost.s_Suspended++;
            GameObject Copy;
            try
            {
                Copy = CopyHierarchy(Source, Copies);
                foreach (KeyValuePair<Object, Object> Pair in Copies.ToArray())
                {
                    if (Pair.Key is Component && !(Pair.Key is Transform)) CopyFields(Pair.Key, Pair.Value, Copies);
                }
                Copy.name = Source.name + "(Clone)";
                Copy.transform.SetParent(Parent, false);
            }
            finally
            {
                EngineHost.s_Suspended--;
            }
            EngineHost.Refresh(Copy);
            return (T)Copies[Original];
        }
        public static T Instantiate<T>(T Original) where T : Object { return Instantiate(Original, null); }

        /// <summary>
        /// The components of type T on the active objects of the scene.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are found here, unlike Unity, which also returns other loaded
            // objects of the type, such as scriptable objects.
            return EngineHost.s_Objects.Where(Item => Item.m_Live).SelectMany(Item => Item.m_Components.OfType<T>()).ToArray();
        }
        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        private static GameObject CopyHierarchy(GameObject Source, Dictionary<Object, Object> Copies)
        {
            GameObject Copy = new GameObject(Source.name, Source.transform is RectTransform ? new Type[] { typeof(RectTransform) } : new Type[0]);
            Copy.m_ActiveSelf = Source.m_ActiveSelf;
            Copy.tag = Source.tag;
            Copies[Source] = Copy;
            Copies[Source.transform] = Copy.transform;
            Copy.transform.CopyLocal(Source.transform);
            foreach (Component Item in Source.m_Components.Where(Item => !(Item is Transform)))
            {
                Copies[Item] = Copy.AddComponent(Item.GetType());
            }
            foreach (Transform Child in Source.transform.m_Children)
            {
                CopyHierarchy(Child.gameObject, Copies).transform.SetParent(Copy.transform, false);
            }
            return Copy;
        }

        /// <summary>
        /// The engine's own components copy all their state; scripts copy what the engine
        /// serializes: public fields and [SerializeField] fields.
        /// </summary>
        private static void CopyFields(Object Source, Object Copy, Dictionary<Object, Object> Copies)
        {
            for (Type Type = Source.GetType(); Type != typeof(Component) && Type != typeof(MonoBehaviour); Type = Type.BaseType)
            {
                bool EngineType = Type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo Field in Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool Serialized = EngineType || (Field.IsPublic && !Field.IsDefined(typeof(NonSerializedAttribute))) || Field.IsDefined(typeof(SerializeField));
                    if (!Serialized) continue;
                    // Values that are not engine objects or arrays of them are assigned as they
                    // are, so a list or a serializable class field ends up shared by the original
                    // and the copy, unlike Unity, which gives the copy its own deep copy of
                    // serialized data.
                    object Value = Field.GetValue(Source);
                    if (Value is Object && Copies.ContainsKey((Object)Value))
                    {
                        Value = Copies[(Object)Value];
                    }
                    else if (Value is Object[])
                    {
                        Array Items = (Array)((Array)Value).Clone();
                        for (int Index = 0; Index < Items.Length; Index++)
                        {
                            Object Item = (Object)Items.GetValue(Index);
                            if (!ReferenceEquals(Item, null) && Copies.ContainsKey(Item)) Items.SetValue(Copies[Item], Index);
                        }
                        Value = Items;
                    }
                    Field.SetValue(Copy, Value);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_Live;
        internal EngineHost.SceneData m_Scene;
        private readonly Transform m_Transform;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string Name, params Type[] Components)
        {
            name = Name;
            m_Scene = EngineHost.s_CurrentScene;
            m_Transform = Components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineHost.s_Objects.Add(this);
            foreach (Type Item in Components.Where(Item => Item != typeof(RectTransform) && Item != typeof(Transform)))
            {
                AddComponent(Item);
            }
            EngineHost.Refresh(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }
        /// <summary>
        /// Prefabs live outside the scene: they are never woken, updated or hit.
        /// </summary>
        internal bool IsInScene { get { return !m_Destroyed && m_Transform.root.gameObject.m_Scene != null; } }

        public void SetActive(bool Value)
        {
            if (m_ActiveSelf == Value) return;
            m_ActiveSelf = Value;
            EngineHost.Refresh(this);
        }

        public Component AddComponent(Type Type)
        {
            // Any RequireComponent attributes on the type are ignored here, unlike Unity, which
            // also adds the required components.
            Component Item = (Component)Activator.CreateInstance(Type, true);
            Item.m_GameObject = this;
            m_Components.Add(Item);
            if (Item is MonoBehaviour)
            {
                EngineHost.s_Behaviours.Add((MonoBehaviour)Item);
                if (m_Live && EngineHost.s_Suspended == 0) EngineHost.Wake((MonoBehaviour)Item);
            }
            return Item;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>() { return m_Components.Where(Item => !Item.m_Destroyed).OfType<T>().FirstOrDefault(); }
        /// <summary>
        /// The object itself is searched even when inactive; its children only when active, unless
        /// IncludeInactive is set.
        /// </summary>
        public T GetComponentInChildren<T>(bool IncludeInactive = false)
        {
            List<T> Found = m_Components.Where(Component => !Component.m_Destroyed).OfType<T>().ToList();
            foreach (Transform Child in m_Transform.m_Children) Collect(Child.gameObject, IncludeInactive, Found);
            return Found.FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>(bool IncludeInactive = false)
        {
            List<T> Found = new List<T>();
            Collect(this, IncludeInactive, Found);
            return Found.ToArray();
        }

        private static void Collect<T>(GameObject Item, bool IncludeInactive, List<T> Found)
        {
            if (Item.m_Destroyed || (!IncludeInactive && !Item.activeInHierarchy)) return;
            Found.AddRange(Item.m_Components.Where(Component => !Component.m_Destroyed).OfType<T>());
            foreach (Transform Child in Item.m_Transform.m_Children) Collect(Child.gameObject, IncludeInactive, Found);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool IncludeInactive = false) { return m_GameObject.GetComponentInChildren<T>(IncludeInactive); }
        public T[] GetComponentsInChildren<T>(bool IncludeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(IncludeInactive); }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour && m_GameObject.m_Live)
                {
                    if (value) EngineHost.Wake((MonoBehaviour)this);
                    else EngineHost.Disable((MonoBehaviour)this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_EnableNotified;
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator Routine) { return EngineHost.StartCoroutine(this, Routine); }
        public void StopCoroutine(Coroutine Routine)
        {
            if (Routine != null) Routine.m_Done = true;
        }
        public void StopAllCoroutines() { EngineHost.StopCoroutines(this); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T Instance = (T)Activator.CreateInstance(typeof(T), true);
            Instance.name = typeof(T).Name;
            return Instance;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float Seconds) { m_Seconds = Seconds; }
    }

    /// <summary>
    /// A running coroutine: nested enumerators run inside it, so stopping it stops them too.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        private object m_Wait;
        private int m_YieldFrame;
        private float m_ResumeTime;

        internal bool IsReady
        {
            get
            {
                if (m_Done || EngineHost.FrameCount <= m_YieldFrame) return false;
                if (m_Wait is WaitForSeconds) return Time.time >= m_ResumeTime;
                if (m_Wait is AsyncOperation) return ((AsyncOperation)m_Wait).isDone;
                if (m_Wait is Coroutine) return ((Coroutine)m_Wait).m_Done;
                return true;
            }
        }

        internal void Resume()
        {
            while (!m_Done)
            {
                IEnumerator Top = m_Stack.Peek();
                bool Moved;
                try
                {
                    Moved = Top.MoveNext();
                }
                catch (Exception Error)
                {
                    Debug.LogException(Error);
                    m_Done = true;
                    return;
                }
                if (m_Done) return;
                if (!Moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) m_Done = true;
                    continue;
                }
                if (Top.Current is IEnumerator)
                {
                    m_Stack.Push((IEnumerator)Top.Current);
                    continue;
                }
                m_Wait = Top.Current;
                m_YieldFrame = EngineHost.FrameCount;
                if (m_Wait is WaitForSeconds) m_ResumeTime = Time.time + ((WaitForSeconds)m_Wait).m_Seconds;
                return;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped, unlike Unity, whose RangeAttribute keeps them as its min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float Min, float Max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped, so AddComponent cannot act on it, unlike Unity, which keeps it and
        /// adds that component too.
        /// </summary>
        public RequireComponent(Type Type) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
