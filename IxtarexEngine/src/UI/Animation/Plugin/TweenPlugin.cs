using System;
using System.Collections.Generic;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    /// <summary>
    /// Tweens a value that is not a plain member of the target (AutoAlpha, ColorTransform):
    /// a tween property of the plugin's name goes through its SetFromTo and SetValue. A plugin
    /// takes part only once activated.
    /// </summary>
    public abstract class TweenPlugin
    {
        static Dictionary<string, TweenPlugin> activePlugins = new Dictionary<string, TweenPlugin>();

        protected string propertyName;

        public string PropertyName
        {
            get { return propertyName; }
        }

        /// <summary>
        /// Activating a plugin again replaces the instance registered under its name.
        /// </summary>
        public static void Activate(Type pluginType)
        {
            TweenPlugin plugin = (TweenPlugin)Activator.CreateInstance(pluginType);
            lock (activePlugins)
            {
                activePlugins[plugin.propertyName] = plugin;
            }
        }

        public static bool IsPluginProperty(string name)
        {
            lock (activePlugins)
            {
                return activePlugins.ContainsKey(name);
            }
        }

        public static TweenPlugin GetPlugin(string name)
        {
            lock (activePlugins)
            {
                TweenPlugin plugin;
                activePlugins.TryGetValue(name, out plugin);
                return plugin;
            }
        }

        /// <summary>
        /// Works out the start and end values from what the tween specifies (null when a side is
        /// not given) and the target's current state.
        /// </summary>
        public abstract void SetFromTo(object target, Tween tween, object specifiedFrom, object specifiedTo, out object from, out object to);

        public abstract void SetValue(object target, Tween tween, object from, object to, double ratio, double linearRatio);
    }
}
