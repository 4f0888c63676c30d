/*
 * Stand-in for Unity's Object.Instantiate, written from the plug-in's callers. A GameObject (or a
 * component's GameObject) is copied with its whole hierarchy: new GameObjects, each component copied
 * field by field (MemberwiseClone), and references to objects and components inside the copied
 * hierarchy remapped to their copies, also inside arrays, List<T>s and [Serializable] plain
 * objects/structs, which are copied too. The root copy is named "<name>(Clone)", sits at the scene
 * root at the original's position, and gets Awake/OnEnable when active. Other objects (sprites,
 * textures, assets) are copied shallowly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloning
    {
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static object shallow(object value) => memberwise.Invoke(value, null);

        internal static Object instantiate(Object original)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)shallow(original);
                copy.renew();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> copies = new List<Component>();
            GameObject root = cloneTree(source, null, map, copies);
            root.name = source.name + "(Clone)";
            root.transform.position = source.transform.position;
            foreach (Component copy in copies)
                if (!(copy is Transform)) remapFields(copy, copy.GetType(), map);
            Engine.sync(root);
            return (Object)map[original];
        }

        static GameObject cloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> copies)
        {
            GameObject go = new GameObject(source.name, true);
            go.selfActive = source.selfActive;
            map[source] = go;
            foreach (Component c in source.components)
            {
                if (c.destroyed) continue;
                // Every field of the copy starts as the original's, private and non-serialized
                // ones included, and remapFields then goes over them all; Unity's Instantiate
                // copies only serialized fields and leaves the rest at the values the new
                // instance's constructor and field initializers give.
                Component copy = (Component)shallow(c);
                copy.renew();
                copy.setOwner(go);
                copy.awakened = false;
                if (copy is Behaviour b)
                {
                    b.enabledState = false;
                    b.started = false;
                }
                if (copy is Transform t)
                {
                    t.children = new List<Transform>();
                    t.parentTransform = parent;
                    parent?.children.Add(t);
                }
                go.components.Add(copy);
                map[c] = copy;
                copies.Add(copy);
            }
            Engine.register(go);
            foreach (Transform child in source.transform.children)
                cloneTree(child.gameObject, go.transform, map, copies);
            return go;
        }

        // The fields below Component/Behaviour (and the stand-in's own bookkeeping there) are copied.
        static void remapFields(object target, Type type, Dictionary<object, object> map)
        {
            foreach (FieldInfo field in fields(type))
            {
                object value = field.GetValue(target);
                object copy = copyValue(value, map);
                if (!ReferenceEquals(copy, value)) field.SetValue(target, copy);
            }
        }

        static FieldInfo[] fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(flags));
            return fieldCache[type] = list.ToArray();
        }

        static object copyValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null here, while Unity's serializer fills a null field of a
            // [Serializable] class type with a new instance in the clone.
            if (value == null) return null;
            if (value is Object unity) return map.TryGetValue(unity, out object mapped) ? mapped : value;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate || value is Type || value is MemberInfo) return value;
            if (map.TryGetValue(value, out object done)) return done;
            if (value is Array array)
            {
                if (array.Rank != 1) return value;
                Array copy = (Array)array.Clone();
                map[value] = copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(copyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value) copy.Add(copyValue(item, map));
                return copy;
            }
            bool serializable = type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System");
            if (type.IsValueType)
            {
                if (!serializable) return value;
                object boxed = shallow(value);
                remapFields(boxed, type, map);
                return boxed;
            }
            // Unity does not serialize references to non-serializable classes or to dictionaries,
            // so its clone gets the field's initial value; here the copy shares the original's
            // object.
            if (!serializable) return value;
            object clone = shallow(value);
            map[value] = clone;
            remapFields(clone, type, map);
            return clone;
        }
    }
}
