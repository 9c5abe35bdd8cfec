/*
 * Extension methods that read and write fields and properties, and call methods, on any object by
 * name. Each one looks up public and non-public, instance and static members of the object's
 * runtime type.
 */
using System.Reflection;

namespace CrowdControl
{
    internal static class ReflectionEx
    {
        /// <summary>
        /// A lookup that finds nothing returns null, so the helpers then throw
        /// NullReferenceException. A name shared by overloaded methods makes GetMethod throw
        /// AmbiguousMatchException.
        /// </summary>
        const BindingFlags BINDING_FLAGS =
            BindingFlags.NonPublic
            | BindingFlags.Public
            | BindingFlags.Instance
            | BindingFlags.Static;

        public static void SetField(this object obj, string prop, object val)
        {
            obj.GetType().GetField(prop, BINDING_FLAGS).SetValue(obj, val);
        }

        public static T GetField<T>(this object obj, string prop)
        {
            // The (T) cast throws InvalidCastException when the stored value is not a T.
            return (T)obj.GetType().GetField(prop, BINDING_FLAGS).GetValue(obj);
        }

        public static void SetProperty(this object obj, string prop, object val)
        {
            obj.GetType().GetProperty(prop, BINDING_FLAGS).SetValue(obj, val);
        }

        public static T GetProperty<T>(this object obj, string prop)
        {
            return (T)obj.GetType().GetProperty(prop, BINDING_FLAGS).GetValue(obj);
        }

        public static void CallMethod(this object obj, string methodName, params object[] vals)
        {
            obj.GetType().GetMethod(methodName, BINDING_FLAGS).Invoke(obj, vals);
        }

        public static T CallMethod<T>(this object obj, string methodName, params object[] vals)
        {
            return (T)obj.GetType().GetMethod(methodName, BINDING_FLAGS).Invoke(obj, vals);
        }
    }
}
