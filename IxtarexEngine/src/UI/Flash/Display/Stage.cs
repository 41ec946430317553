using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// The root of an SWFComponent's display list. It owns the screen viewport and advances every
    /// object on it that asks for Advance.
    /// </summary>
    public class Stage : DisplayObjectContainer
    {
        HashSet<DisplayObject> advancing = new HashSet<DisplayObject>();

        public event EventHandler StageResized;

        public Stage(SWFComponent component)
        {
            Component = component;
            Stage = this;
        }

        public SWFComponent Component { get; private set; }

        public World World
        {
            get { return Component?.World; }
        }

        /// <summary>
        /// The screen area the stage covers, in pixels.
        /// </summary>
        public Rectangle GlobalViewport { get; private set; }

        /// <summary>
        /// StageResized is raised only when the size really changes.
        /// </summary>
        public void Resize(int width, int height)
        {
            if (GlobalViewport.Width == width && GlobalViewport.Height == height)
                return;

            GlobalViewport = new Rectangle(0, 0, width, height);
            InvalidateCache();

            StageResized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Advances the objects that were advancing when the frame began; an object added during
        /// an Advance call starts on the next frame.
        /// </summary>
        internal void DoAdvance(ref TimeSpan dt)
        {
            DisplayObject[] objects = new DisplayObject[advancing.Count];
            advancing.CopyTo(objects);

            foreach (DisplayObject obj in objects)
            {
                if (obj.Advancing)
                    obj.Advance(ref dt);
            }
        }

        internal void OnDisplayObjectAdvancingStatusChanged(DisplayObject displayObject, bool isAdvancing)
        {
            if (isAdvancing)
                advancing.Add(displayObject);
            else
                advancing.Remove(displayObject);
        }

        /// <summary>
        /// An object leaving the stage stops advancing on it, whatever it asked for.
        /// </summary>
        internal void OnHierarchyChanged(DisplayObject displayObject, bool added)
        {
            if (!added)
                advancing.Remove(displayObject);
        }

        /// <summary>
        /// The object hit by the camera ray through a screen point, as a touch there would hit it.
        /// </summary>
        public DisplayObject GetObjectUnderPoint(Vector2 globalPos)
        {
            Line3 ray = new Line3();
            ray.Start = new Vector3(GlobalViewport.Width / 2, GlobalViewport.Height / 2, -Component.CameraDistance);
            ray.End = new Vector3(globalPos.X, globalPos.Y, 0);

            return GetTopMost(Matrix.Identity, ray, SelectionFlags.None);
        }

        public override void Dispose()
        {
            base.Dispose();
            RemoveAllChildren();
            advancing.Clear();
        }
    }
}
