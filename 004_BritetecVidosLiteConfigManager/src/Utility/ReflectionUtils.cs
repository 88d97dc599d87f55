/*
 * Reading properties by name.
 * GetPropertyValue follows a path of property (or field) names from an object. Get lists the
 * public properties of some types (interfaces included), with the properties of their
 * non-simple property types below them, for the filter's property search (PropertySolver):
 * Properties by full name ("Type.A.B"), PropertiesLowerCase by lower-case name (first one wins).
 * A property's value is read once per target and kept until ClearCache(target).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Get walks the public properties of the given types into ReflectionProperty objects, each
    /// holding the chain of PropertyInfo from the root type. GetValue follows that chain on a
    /// target and caches the result per target. GetPropertyValue resolves names at run time
    /// instead.
    /// </summary>
    public static class ReflectionUtils
    {
        /// <summary>
        /// Longest path Get builds: a root property plus at most two nested ones, as in
        /// "Type.A.B.C".
        /// </summary>
        private const int MaxDepth = 3;

        public class ReflectionList
        {
            /// <summary>
            /// When two paths produce the same full name, the first one added stays.
            /// </summary>
            public Dictionary<string, ReflectionProperty> Properties { get; } = new Dictionary<string, ReflectionProperty>();
            /// <summary>
            /// A short name such as "name" maps to the first path found with that last name, which
            /// may be nested under another property.
            /// </summary>
            public Dictionary<string, ReflectionProperty> PropertiesLowerCase { get; } = new Dictionary<string, ReflectionProperty>();
        }

        public class ReflectionProperty
        {
            private readonly Type m_rootType;
            private readonly PropertyInfo[] m_path;
            /// <summary>
            /// Holds one value per target. The weak table does not keep a target alive, so an
            /// unused target can be collected.
            /// </summary>
            private readonly ConditionalWeakTable<object, object> m_cache = new ConditionalWeakTable<object, object>();

            public ReflectionProperty(Type rootType, PropertyInfo[] path)
            {
                m_rootType = rootType;
                m_path = path;
                Name = path.Last().Name;
                FullName = rootType.Name + "." + string.Join(".", path.Select(p => p.Name));
                // Nullable types count as their underlying type, so int? is numeric and bool? is
                // bool.
                Type type = Nullable.GetUnderlyingType(path.Last().PropertyType) ?? path.Last().PropertyType;
                IsBool = type == typeof(bool);
                // Example: int, double and byte are numeric; decimal is not primitive, so it is
                // not counted.
                IsNumeric = type.IsPrimitive && type != typeof(bool) && type != typeof(char);
            }

            public string Name { get; }
            public string FullName { get; }
            public bool IsBool { get; }
            public bool IsNumeric { get; }

            public bool IsAssignableFrom(object target)
            {
                return target != null && m_rootType.IsInstanceOfType(target);
            }

            /// <summary>The value on the target (null when the target is not of the type or a step is null).</summary>
            public object GetValue(object target)
            {
                if (!IsAssignableFrom(target))
                    return null;
                // A cached null is returned too, so a path that gave null stays null until
                // ClearCache(target).
                if (m_cache.TryGetValue(target, out object cached))
                    return cached;
                object value = target;
                try
                {
                    foreach (PropertyInfo property in m_path)
                    {
                        // Each step reads from the previous value, and the first null ends the
                        // walk as the result.
                        value = property.GetValue(value);
                        if (value == null)
                            break;
                    }
                }
                catch (TargetInvocationException)
                {
                    // A getter that throws gives null, which is then cached like any other value.
                    value = null;
                }
                m_cache.Add(target, value);
                return value;
            }

            public void ClearCache(object target)
            {
                if (target != null)
                    m_cache.Remove(target);
            }
        }

        public static ReflectionList Get(Type[] types)
        {
            ReflectionList list = new ReflectionList();
            // Every type starts with an empty path, and the results of all types go into one list.
            foreach (Type type in types)
                AddProperties(list, type, type, new List<PropertyInfo>());
            return list;
        }

        private static void AddProperties(ReflectionList list, Type rootType, Type type, List<PropertyInfo> path)
        {
            foreach (PropertyInfo property in PublicProperties(type))
            {
                // Skips indexers and any property whose type already occurs on the path. For
                // example, a Parent property of the root type is listed once but not walked into
                // again.
                if (property.GetIndexParameters().Length > 0 || path.Any(p => p.PropertyType == property.PropertyType))
                    continue;
                // Each property gets a fresh copy of the path, so sibling properties never share
                // or extend each other's list.
                List<PropertyInfo> propertyPath = new List<PropertyInfo>(path) { property };
                ReflectionProperty item = new ReflectionProperty(rootType, propertyPath.ToArray());
                if (!list.Properties.ContainsKey(item.FullName))
                    list.Properties.Add(item.FullName, item);
                string lower = item.Name.ToLower();
                if (!list.PropertiesLowerCase.ContainsKey(lower))
                    list.PropertiesLowerCase.Add(lower, item);
                // Only types IsComplex accepts are walked into, and only while the path is shorter
                // than MaxDepth.
                if (propertyPath.Count < MaxDepth && IsComplex(property.PropertyType))
                    AddProperties(list, rootType, property.PropertyType, propertyPath);
            }
        }

        private static IEnumerable<PropertyInfo> PublicProperties(Type type)
        {
            IEnumerable<PropertyInfo> properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // GetProperties on an interface leaves out the properties of the interfaces it
            // extends, so they are added here.
            if (type.IsInterface)
                properties = properties.Concat(type.GetInterfaces().SelectMany(i => i.GetProperties(BindingFlags.Public | BindingFlags.Instance)));
            return properties.Where(p => p.CanRead);
        }

        private static bool IsComplex(Type type)
        {
            // Simple values, enums, nullables and anything enumerable, strings and lists included,
            // are leaves and are not walked into.
            return !(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid) || Nullable.GetUnderlyingType(type) != null
                || typeof(System.Collections.IEnumerable).IsAssignableFrom(type));
        }

        /// <summary>The value at the end of a path of property or field names, from names[start] on; null when a step is missing or null.</summary>
        public static object GetPropertyValue(object obj, string[] names, int start = 0)
        {
            object value = obj;
            // A null names array, or a start at or past the end, returns obj itself; the first
            // null value stops the loop.
            for (int i = start; names != null && i < names.Length && value != null; i++)
            {
                Type type = value.GetType();
                // Each name is looked up on the runtime type of the current value, so a derived
                // type's own property can be reached.
                PropertyInfo property = type.GetProperty(names[i], BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    value = property.GetValue(value);
                    continue;
                }
                // A name that is neither a readable public instance property without an index nor
                // a public instance field gives null.
                FieldInfo field = type.GetField(names[i], BindingFlags.Public | BindingFlags.Instance);
                if (field == null)
                    return null;
                value = field.GetValue(value);
            }
            return value;
        }
    }
}
