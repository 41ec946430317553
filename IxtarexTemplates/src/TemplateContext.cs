using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Templates
{
    /// <summary>
    /// The state that <see cref="TemplateActivator"/> uses while it turns templates into objects and
    /// back: converters, type resolvers and named values (such as the "World" that new objects join).
    /// </summary>
    public class TemplateContext
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<ITemplateConverter> converters = new List<ITemplateConverter>();
        readonly List<ITemplateTypeResolver> typeResolvers = new List<ITemplateTypeResolver>();

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        static readonly List<ITemplateConverter> defaultConverters = new List<ITemplateConverter>();

        public TemplateContext() : this(true) { }

        /// <param name="ignoreUnknownMembers">When true, a property in the template that the created
        /// type does not have (for example from an older save) is skipped; when false it throws a
        /// <see cref="TemplateException"/>.</param>
        public TemplateContext(bool ignoreUnknownMembers)
        {
            IgnoreUnknownMembers = ignoreUnknownMembers;
        }

        public bool IgnoreUnknownMembers { get; set; }

        /// <summary>
        /// Gets or sets a named value; a missing name reads as null and setting null removes it.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object value;
                values.TryGetValue(name, out value);
                return value;
            }
            set
            {
                if (value == null)
                    values.Remove(name);
                else
                    values[name] = value;
            }
        }

        public IEnumerable<ITemplateConverter> Converters
        {
            get { return converters; }
        }

        public void AddConverter(ITemplateConverter converter)
        {
            converters.Add(converter);
        }

        public void AddTypeResolver(ITemplateTypeResolver resolver)
        {
            typeResolvers.Add(resolver);
        }

        /// <summary>
        /// Adds a converter that every context uses after its own (a library adds those of its
        /// types, once).
        /// </summary>
        public static void AddDefaultConverter(ITemplateConverter converter)
        {
            lock (defaultConverters)
            {
                if (!defaultConverters.Any(c => c.GetType() == converter.GetType()))
                {
                    defaultConverters.Add(converter);
                }
            }
        }

        /// <summary>
        /// Returns the first converter added that handles <paramref name="type"/>, else the first
        /// default converter that does, or null.
        /// </summary>
        public ITemplateConverter GetConverter(Type type)
        {
            lock (defaultConverters)
            {
                return converters.FirstOrDefault(c => c.CanConvert(type)) ?? defaultConverters.FirstOrDefault(c => c.CanConvert(type));
            }
        }

        /// <summary>
        /// Resolves a declared type name: the resolvers added to this context first, then a type of
        /// that full name, then a type of that short name in the loaded assemblies.
        /// </summary>
        public Type ResolveType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            foreach (var resolver in typeResolvers)
            {
                var type = resolver.ResolveType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            return FindType(typeName);
        }

        /// <summary>
        /// Finds a type by full or short name in the loaded assemblies. The first match in
        /// assembly load order wins and is cached.
        /// </summary>
        public static Type FindType(string typeName)
        {
            lock (typeCache)
            {
                Type type;
                if (typeCache.TryGetValue(typeName, out type) && type != null)
                {
                    return type;
                }
                type = Type.GetType(typeName, false);
                if (type == null)
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assembly.IsDynamic) continue;
                        type = assembly.GetType(typeName, false);
                        if (type != null) break;
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            types = e.Types.Where(t => t != null).ToArray();
                        }
                        type = types.FirstOrDefault(t => t.Name == typeName && !t.IsNested);
                        if (type != null) break;
                    }
                }
                if (type != null)
                {
                    typeCache[typeName] = type;
                }
                return type;
            }
        }
    }

    /// <summary>
    /// Turns templates into objects of the types it handles, and such objects back into templates,
    /// in place of the reflection rules of <see cref="TemplateActivator"/>.
    /// </summary>
    public interface ITemplateConverter
    {
        bool CanConvert(Type type);

        object ToObject(TObject template, Type type, TemplateContext context);

        TNode ToTemplate(object instance, TemplateContext context);
    }

    /// <summary>
    /// Maps a declared type name (the "@type" attribute) to a type.
    /// </summary>
    public interface ITemplateTypeResolver
    {
        /// <summary>
        /// Returns the type for <paramref name="typeName"/>, or null to let the next resolver try.
        /// </summary>
        Type ResolveType(string typeName);
    }

    /// <summary>
    /// Resolves type names through a fixed name-to-type table.
    /// </summary>
    public class DictionaryTemplateTypeResolver : ITemplateTypeResolver
    {
        readonly IDictionary<string, Type> mapping;

        public DictionaryTemplateTypeResolver(IDictionary<string, Type> mapping)
        {
            this.mapping = mapping;
        }

        public Type ResolveType(string typeName)
        {
            Type type;
            mapping.TryGetValue(typeName, out type);
            return type;
        }
    }
}
