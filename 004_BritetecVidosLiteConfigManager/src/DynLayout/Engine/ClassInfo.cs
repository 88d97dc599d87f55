/*
 * How a layout name
 * (attribute "control") becomes a control. Each control class hands a ClassInfo with its name and
 * factories; DynControlCollection holds them by name for DynControlFactory. AttributeInfo names a
 * slave control and the attribute it was registered under in a control manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    [Flags]
    public enum DCProperties
    {
        None = 0,
        ValueString = 1,
        UserPrivileges = 2,
        CoverGroupOnError = 4,
        SelfManagedAudit = 8
    }

    /// <summary>
    /// What a user may do on a control (DynLayoutTools.DefaultControlUserPrivileges).
    /// </summary>
    [Flags]
    public enum DCUserPrivileges
    {
        None = 0,
        ReadSettings = 1,
        EditSettings = 2,
        LiveVideo = 4
    }

    public class ClassInfo
    {
        public delegate IDynControl CreateControlDelegate(Attributes attributes);

        public CreateControlDelegate createControl;
        public CreateControlDelegate createWebControl;

        public ClassInfo() { }

        public ClassInfo(string name, CreateControlDelegate factory)
        {
            Name = name;
            createControl = factory;
            createWebControl = factory;
        }

        public string Name { get; private set; }
        public DCProperties Properties { get; private set; }

        public void SetName(string name) { Name = name; }
        public void SetProperties(DCProperties properties) { Properties = properties; }

        public IDynControl CreateControl(Attributes attributes)
        {
            return createControl?.Invoke(attributes);
        }

        public IDynControl CreateWebControl(Attributes attributes)
        {
            return (createWebControl ?? createControl)?.Invoke(attributes);
        }
    }

    /// <summary>
    /// The registry of layout control names. It is filled once from every class of this assembly
    /// that implements IDynControl and declares a static GetClassInfo(), or else a static
    /// CreateDynControl(Attributes) whose control tells its ClassInfo.
    /// </summary>
    public static class DynControlCollection
    {
        private static Dictionary<string, ClassInfo> m_control;

        public static Dictionary<string, ClassInfo> Control
        {
            get
            {
                if (m_control == null) m_control = Collect();
                return m_control;
            }
        }

        private static Dictionary<string, ClassInfo> Collect()
        {
            var res = new Dictionary<string, ClassInfo>();
            var types = ProtocolManagerCollection.GetTypes(typeof(DynControlCollection).Assembly);
            // generic controls last: a name their concrete subclasses register stays with those
            foreach (var type in types.OrderBy(t => t.IsGenericTypeDefinition))
            {
                ClassInfo ci = null;
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly;
                try
                {
                    // a generic control (PrivacyMasks<T>) is asked through a type closed with a fitting view
                    var t = type.IsGenericTypeDefinition ? CloseGeneric(type, types) : type;
                    if (t == null || t.IsAbstract) continue;
                    var m = t.GetMethod("GetClassInfo", flags, null, Type.EmptyTypes, null);
                    // a class that only hands the ClassInfo of a generic control (Scheduler) counts too
                    if (!typeof(IDynControl).IsAssignableFrom(t) && (m == null || m.ReturnType != typeof(ClassInfo))) continue;
                    if (m != null && m.ReturnType == typeof(ClassInfo))
                        ci = (ClassInfo)m.Invoke(null, null);
                    else
                    {
                        // Classes that name themselves only in their ClassInfo property: ask one instance.
                        var create = t.GetMethod("CreateDynControl", flags, null, new[] { typeof(Attributes) }, null);
                        if (create != null && typeof(IDynControl).IsAssignableFrom(create.ReturnType))
                        {
                            using (var instance = (IDynControl)create.Invoke(null, new object[] { null }))
                                ci = instance?.ClassInfo;
                        }
                    }
                }
                catch (Exception)
                {
                    ci = null;
                }
                if (ci != null && !string.IsNullOrEmpty(ci.Name) && !res.ContainsKey(ci.Name))
                    res.Add(ci.Name, ci);
            }
            return res;
        }

        private static Type CloseGeneric(Type definition, Type[] types)
        {
            var args = definition.GetGenericArguments();
            if (args.Length != 1) return null;
            var constraints = args[0].GetGenericParameterConstraints();
            var fit = types.FirstOrDefault(c => Fits(c, constraints));
            return fit == null ? null : definition.MakeGenericType(fit);
        }

        private static bool Fits(Type c, Type[] constraints)
        {
            try
            {
                return c.IsClass && !c.IsAbstract && !c.IsGenericTypeDefinition && c.GetConstructor(Type.EmptyTypes) != null
                    && constraints.All(k => k.IsAssignableFrom(c));
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }

    public class AttributeInfo
    {
        public AttributeInfo(IDynControl targetIDynControl, string attributeName)
        {
            AttributeName = attributeName;
            TargetIDynControl = targetIDynControl;
        }

        public string AttributeName { get; private set; }
        public IDynControl TargetIDynControl { get; private set; }
    }
}
