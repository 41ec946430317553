using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.Gofers
{
    public class Gofer : IGofer
    {

        public string ID
        {
            get;
            set;
        }

        private DisplayObjectContainer node;
        public DisplayObjectContainer Node {
            get=>node;
            set => SetNode(value);
        }

        /// <summary>
        /// Every assignment to Node, including null or the same node again, calls OnNodeSet, so
        /// overrides must tolerate being called more than once.
        /// </summary>
        private void SetNode(DisplayObjectContainer value)
        {
            node = value;
            OnNodeSet(value);
        }

        /// <summary>
        /// Hook for subclasses to resolve dependencies once the gofer is attached to the display
        /// tree.
        /// </summary>
        protected virtual void OnNodeSet(DisplayObjectContainer value)
        {
            
        }

    }

    public static class GofersExtensions
    {
        /// <summary>
        /// Recursive search method to find a desired Gofer type T up the UI node Display Tree.
        /// Use this method when more than one gofer of the same type could exist at the same time in the tree.
        /// For example when using sub menus, having a tracking gofers in both the main menu and the sub menu.
        /// </summary>
        /// <typeparam name="T">Gofer Type or Interface being looked for</typeparam>
        public static T GetGofer<T>(this DisplayObject from, string id="") where T : IGofer
        {
            // Walks from the given object up through its parents, so the nearest matching gofer
            // wins over one higher in the tree.
            while (from != null)
            { 
                if (from is IGofersNode)
                {
                    var gofers = (from as IGofersNode).Gofers;

                    if (gofers != null)
                    {
                        foreach (var gofer in gofers)
                        {
                            if (gofer is T)
                            {
                                // An empty or null id matches any gofer of type T; otherwise the
                                // ID must match exactly.
                                if (string.IsNullOrEmpty(id) || gofer.ID == id)
                                {
                                    return (T)gofer;
                                }
                            }
                        }
                    }
                }

                from = from.Parent;
            }

            // Returns null for reference types when nothing is found up to the root.
            return default(T);
        }
         public static T GetGofer<T>(this IGofer from, string id = "") where T : IGofer
        {
            // Throws if this gofer's Node is still unset, because the search starts from that
            // node.
            return from.Node.GetGofer<T>(id);
        }
    }
}
