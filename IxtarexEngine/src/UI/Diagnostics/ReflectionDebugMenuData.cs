/*
 * Collects the debug menu's entries once, on the first read of Instance, by reflection over
 * ComponentAssemblies.Assemblies. Every type's static methods that carry DebugAttribute and take
 * no parameters are grouped into Sections by their section name, and DebugMenu later lists
 * SectionNames and invokes the methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Engine.UI.Diagnostics
{
    /// <summary>
    /// The debug menu's entries: every static method of the component assemblies marked
    /// [Debug(section)], grouped by section, read once.
    /// </summary>
    public class ReflectionDebugMenuData
    {
        static ReflectionDebugMenuData instance;

        public static ReflectionDebugMenuData Instance
        {
            get
            {
                if (instance == null)
                    instance = new ReflectionDebugMenuData();
                return instance;
            }
        }

        /// <summary>
        /// Sections is set by its property initializer before this body runs, so the loops can fill
        /// it.
        /// </summary>
        ReflectionDebugMenuData()
        {
            // The menu invokes methods with a null target, so only static ones are read, whether
            // public or not.
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (Assembly assembly in ComponentAssemblies.Assemblies)
            {
                foreach (System.Type type in assembly.GetTypes())
                {
                    foreach (MethodInfo method in type.GetMethods(flags))
                    {
                        DebugAttribute debug = method.GetCustomAttribute<DebugAttribute>();
                        // The menu passes no arguments, so methods with parameters are skipped.
                        if (debug == null || method.GetParameters().Length != 0)
                            continue;

                        List<MethodInfo> methods;
                        if (!Sections.TryGetValue(debug.Section, out methods))
                        {
                            methods = new List<MethodInfo>();
                            Sections.Add(debug.Section, methods);
                        }
                        methods.Add(method);
                    }
                }
            }
        }

        /// <summary>
        /// Section name to its methods, in the order found.
        /// </summary>
        public Dictionary<string, List<MethodInfo>> Sections { get; } = new Dictionary<string, List<MethodInfo>>();

        public IEnumerable<string> SectionNames
        {
            // Keys are sorted by name, so discovery order does not affect the menu.
            get { return Sections.Keys.OrderBy(name => name); }
        }
    }
}
