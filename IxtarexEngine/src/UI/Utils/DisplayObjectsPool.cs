using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Utils
{
    /// <summary>
    /// Keeps freed display objects per type and hands them out again instead of building new ones.
    /// </summary>
    public class DisplayObjectsPool<T> where T : DisplayObject
    {
        Dictionary<Type, Stack<T>> free = new Dictionary<Type, Stack<T>>();

        /// <summary>
        /// A freed object of the type, or a new one (from its .ui file when it has one).
        /// </summary>
        public T GetObject(Type type, params object[] args)
        {
            Stack<T> objects;
            if (free.TryGetValue(type, out objects) && objects.Count > 0)
                return objects.Pop();

            return Create(type, args);
        }

        /// <summary>
        /// Builds an object ahead of use and keeps it free.
        /// </summary>
        public void CreateObject(Type type, params object[] args)
        {
            FreeObject(Create(type, args));
        }

        public void FreeObject(T obj)
        {
            Stack<T> objects;
            if (!free.TryGetValue(obj.GetType(), out objects))
            {
                objects = new Stack<T>();
                free.Add(obj.GetType(), objects);
            }
            if (!objects.Contains(obj))
                objects.Push(obj);
        }

        static T Create(Type type, object[] args)
        {
            if (typeof(DisplayObjectContainer).IsAssignableFrom(type))
                return DisplayObject.Create(type, args) as T;
            return SuperActivator.CreateInstance(type, args) as T;
        }
    }
}
