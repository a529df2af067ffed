// Stand-in for Unity's Object: names, destruction at the end of the frame, Instantiate and the
// Find*ByType calls, with Unity's rule that a destroyed object equals null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Whether the Find calls also return objects on inactive game objects.</summary>
    public enum FindObjectsInactive { Exclude, Include }

    /// <summary>The order the Find calls return objects in; the stand-in keeps creation order.</summary>
    public enum FindObjectsSortMode { None, InstanceID }

    /// <summary>Base of every engine object.</summary>
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objectName = "";
        internal bool destroyed;

        /// <summary>The object's name; a component shares its game object's name.</summary>
        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        /// <summary>A copy of an asset such as a material, with an id of its own.</summary>
        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            return copy;
        }

        public override int GetHashCode() => id;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>A destroyed object counts as null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        /// <summary>Destroys the object at the end of the frame, or after <paramref name="t"/> seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj.destroyed) return;
            if (t > 0f) Engine.DestroyLater(obj, Time.time + t);
            else Engine.QueueDestroy(obj);
        }

        /// <summary>Destroys the object now.</summary>
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        /// <summary>Copies a game object, or a component's whole game object, with its children.</summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false);

        /// <summary>Copies under a parent, keeping the original's local placement unless told otherwise.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
            => (T)Engine.Clone(original, parent, worldPositionStays);

        /// <summary>Copies and places the copy.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var copy = (T)Engine.Clone(original, parent, false);
            var tr = copy as Transform ?? (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            tr.SetPositionAndRotation(position, rotation);
            return copy;
        }

        /// <summary>The first live object of the type on an active game object.</summary>
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();

        /// <summary>The first live object of the type.</summary>
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectsByType<T>(inactive, FindObjectsSortMode.None).FirstOrDefault();

        /// <summary>Every live object of the type on an active game object.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sort);

        /// <summary>Every live object of the type, in creation order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
        {
            var found = new List<T>();
            foreach (var go in Engine.Objects.ToArray())
            {
                if (go.destroyed || (inactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)) continue;
                if (go is T asObject) { found.Add(asObject); continue; }
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }
}
