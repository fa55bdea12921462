// Part of the Unity stand-in: Unity's serialization rules (which fields are serialized), shared by Instantiate's
// field copy and JsonUtility.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializationRules
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        static readonly Assembly s_StubsAssembly = typeof(SerializationRules).Assembly;

        internal static bool IsStandIn(Type t) => t.Assembly == s_StubsAssembly;

        /// <summary>The fields Unity serializes on a type: public or [SerializeField], not static, const, readonly or
        /// [NonSerialized], of a serializable type; inherited private ones included (base classes first).</summary>
        internal static FieldInfo[] SerializedFields(Type type) => s_Fields.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
            {
                if (c == typeof(MonoBehaviour) || c == typeof(Behaviour) || c == typeof(Component) || c == typeof(Object) || c == typeof(ScriptableObject)) break;
                chain.Insert(0, c);
            }
            var result = new List<FieldInfo>();
            foreach (Type c in chain)
            {
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializableType(f.FieldType, true)) continue;
                    result.Add(f);
                }
            }
            return result.ToArray();
        });

        internal static bool IsListType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsListType(t) ? t.GetGenericArguments()[0] : null;

        internal static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if ((t.IsArray && t.GetArrayRank() == 1) || IsListType(t))
                return allowCollection && IsSerializableType(ElementType(t), false);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System."))) return false;
            if (IsStandIn(t) && t.IsValueType) return true;
            return t.GetCustomAttribute<SerializableAttribute>(false) != null;
        }

        /// <summary>Creates an instance the way Unity's serializer does: through the parameterless constructor if there is one.</summary>
        internal static object CreateInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Copies a value as Instantiate does: Objects through the clone map, serializable classes (and their dictionary entries), arrays and lists deeply.</summary>
        internal static object CloneValue(object value, IDictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return value;
            if (depth > 10) return null;
            if (t.IsArray)
            {
                var src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CloneValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (IsListType(t))
            {
                var dst = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) dst.Add(CloneValue(item, map, depth + 1));
                return dst;
            }
            if (t.IsValueType && IsStandIn(t)) return value;
            if (!IsSerializableType(t, false)) return value;
            // The copy takes the value's runtime type, so a derived instance stays derived; for a
            // plain serialized field Unity copies by the field's declared type. A runtime type
            // that is not serializable returns the same reference instead, so both objects share
            // it.
            object copy = CreateInstance(t);
            CopySerializedFields(value, copy, map, depth + 1);
            // A serializable dictionary (RotaryHeart's) serializes its entries.
            if (value is IDictionary entries)
                foreach (DictionaryEntry e in entries) ((IDictionary)copy)[e.Key] = CloneValue(e.Value, map, depth + 1);
            return copy;
        }

        /// <summary>Gives a new script the state Unity's serializer gives it: a serialized field left null becomes an
        /// empty string, array or list, or a new instance of its serializable class (filled the same way).</summary>
        internal static void FillDefaults(object obj, int depth = 0)
        {
            if (depth > 7 || IsStandIn(obj.GetType())) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
                object value = f.GetValue(obj);
                if (value != null)
                {
                    if (t != typeof(string) && ElementType(t) == null) FillDefaults(value, depth + 1);
                    continue;
                }
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (IsListType(t)) value = Activator.CreateInstance(t);
                else
                {
                    value = CreateInstance(t);
                    FillDefaults(value, depth + 1);
                }
                f.SetValue(obj, value);
            }
        }

        internal static void CopySerializedFields(object src, object dst, IDictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }
    }
}
