// Part of the engine stand-in: copies a component's fields into its clone when Instantiate clones a GameObject, as
// the engine's serialization does: for the game's classes the public and [SerializeField] fields of serializable
// types (Objects, values, strings, arrays and lists of them, [Serializable] classes, deep), for the engine's own
// components every field but the [NonSerialized] ones. References to objects of the cloned hierarchy are pointed at
// their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies the fields of a component into its clone.
    /// </summary>
    internal static class SerializedCopy
    {
        /// <summary>
        /// CopyFields walks the class chain up to Component and copies each serialized field; Copy
        /// deep-copies lists, arrays and [Serializable] objects to a depth limit and points Objects
        /// at their clones.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private const int MaximumDepth = 7;

        internal static void CopyFields(Object source, Object target, Dictionary<Object, Object> clones)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(SerializedCopy.Fields))
                {
                    if (engineType ? !field.IsNotSerialized : SerializedCopy.IsSerialized(field))
                    {
                        object value = field.GetValue(source);
                        field.SetValue(target, engineType && !(value is Object) ? value : SerializedCopy.Copy(value, clones, 0));
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            return !field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && SerializedCopy.IsSerializedType(field.FieldType);
        }

        private static bool IsSerializedType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && SerializedCopy.IsSerializedType(type.GetElementType());
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return SerializedCopy.IsSerializedType(type.GetGenericArguments()[0]);
            }

            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || (type.IsClass && !type.IsAbstract && !type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly);
        }

        private static object Copy(object value, Dictionary<Object, Object> clones, int depth)
        {
            Object reference = value as Object;
            if ((object)reference != null)
            {
                Object clone;
                return clones.TryGetValue(reference, out clone) ? clone : reference;
            }

            // A null stays null here, unlike the engine, which gives a null [Serializable] class
            // field an empty instance.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }

            if (depth >= SerializedCopy.MaximumDepth)
            {
                return null;
            }

            Type type = value.GetType();
            IList list = value as IList;
            if (list != null)
            {
                IList copy = type.IsArray ? Array.CreateInstance(type.GetElementType(), list.Count) : (IList)Activator.CreateInstance(type);
                for (int index = 0; index < list.Count; index++)
                {
                    object item = SerializedCopy.Copy(list[index], clones, depth + 1);
                    if (type.IsArray)
                    {
                        copy[index] = item;
                    }
                    else
                    {
                        copy.Add(item);
                    }
                }

                return copy;
            }

            // Copies keep the runtime type, unlike the engine, which serializes a plain field by
            // its declared type.
            object instance = type.GetConstructor(SerializedCopy.Fields, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            for (Type level = type; level != typeof(object); level = level.BaseType)
            {
                foreach (FieldInfo field in level.GetFields(SerializedCopy.Fields))
                {
                    if (SerializedCopy.IsSerialized(field))
                    {
                        field.SetValue(instance, SerializedCopy.Copy(field.GetValue(value), clones, depth + 1));
                    }
                }
            }

            return instance;
        }
    }
}
