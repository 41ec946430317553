/*
 * Creates objects by reflection: the Type overload tries each instance constructor, public or not,
 * and invokes the first whose parameter count and types accept the arguments. The string overload
 * resolves a name through the loaded assemblies, then hands the type to the Type overload.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Util
{
    /// <summary>
    /// Creates instances through any constructor, public or not, whose parameters accept the given
    /// arguments.
    /// </summary>
    public static class SuperActivator
    {
        const BindingFlags ConstructorFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static object CreateInstance(Type type, params object[] arguments)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            // A null params array is treated as no arguments.
            arguments = arguments ?? new object[0];
            // The first fitting constructor wins, in the order reflection returns them, which is
            // not guaranteed.
            foreach (var constructor in type.GetConstructors(ConstructorFlags))
            {
                var parameters = constructor.GetParameters();
                if (parameters.Length != arguments.Length)
                {
                    continue;
                }
                bool fits = true;
                for (int i = 0; i < parameters.Length && fits; i++)
                {
                    var p = parameters[i].ParameterType;
                    // A null argument fits a reference type or a Nullable<T>; for example, null
                    // fits int? but not int.
                    fits = arguments[i] == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(arguments[i]);
                }
                if (fits)
                {
                    return constructor.Invoke(arguments);
                }
            }
            // Structs usually expose no parameterless constructor to reflection, so this yields
            // the zeroed default value.
            if (arguments.Length == 0 && type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            throw new MissingMethodException($"No constructor of {type.FullName} takes ({string.Join(", ", arguments.Select(a => a?.GetType().Name ?? "null"))})");
        }

        /// <summary>
        /// Finds the type by full name (or by short name when no full name matches) in the loaded
        /// assemblies.
        /// </summary>
        public static object CreateInstance(string typeName, params object[] arguments)
        {
            // Type.GetType finds assembly-qualified names and types in the calling assembly or the
            // core library; the fallbacks try the full name in each assembly, then the first
            // short-name match.
            var type = Type.GetType(typeName);
            if (type == null)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                type = assemblies.Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                    ?? assemblies.SelectMany(SafeTypes).FirstOrDefault(t => t.Name == typeName);
            }
            if (type == null)
            {
                throw new TypeLoadException($"Type {typeName} not found");
            }
            return CreateInstance(type, arguments);
        }

        static Type[] SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // An assembly that only partly loads still contributes the types that did load;
                // the ones that failed are null here.
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
