/*
 * Marks a child object as a keyframe of the TravelingCameraComponent on its parent object. It
 * holds the keyframe's FOV, speed and interpolation choices. Editor verbs copy the current editor
 * view into the keyframe, ask the parent's traveling camera to jump to it, or insert a midpoint
 * keyframe after it. The keyframe order comes from the parent component's Keyframes list, so each
 * verb first finds this component's index there.
 */
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.ComponentModel;
using System.Linq;

namespace Game
{
    [Scriptable]
    [Component("Game Specific/Camera/Traveling Camera Keyframe")]
    [KeepInHeadlessMode(false)]
    public class TravelingCameraKeyframeComponent : Component
    {
        /// <summary>
        /// Chooses how position or rotation is eased between keyframes. Instant is presumably a
        /// jump, and the rest are easing curves.
        /// </summary>
        public enum SpeedInterpolation
        {
            Instant,
            Linear,
            SmoothStep,
            SmootherStep
        }

        [Scriptable]
        public event EventHandler TravelingReached;
        /// <summary>
        /// Raises TravelingReached, and does nothing when no handler is attached.
        /// </summary>
        public void OnReached()
        {
            TravelingReached?.Invoke(this, EventArgs.Empty);
        }

        [Category("Interpolation")]
        public bool UseCubicInterpolation { get; set; } = true;

        [Category("Interpolation")]
        public bool UseQuadrangleInterpolation { get; set; } = true;

        [Category("Interpolation")]
        public float FOV { get; set; } = 89.73f;

        [Category("Speed in units per seconds")]
        [Description("Units per seconds")]
        public float Speed { get; set; } = 1.0f;

        [Category("Speed in units per seconds")]
        [Description("The interpolation of the position")]
        public SpeedInterpolation PositionInterpolation { get; set; } = SpeedInterpolation.Linear;
        
        [Category("Speed in units per seconds")]
        [Description("The interpolation of the rotation")]
        public SpeedInterpolation RotationInterpolation { get; set; } = SpeedInterpolation.SmoothStep;
        
        internal Quaternion rotationControlPoint;

        [Verb("Move Keyframe to Editor View")]
        public void GoToEditorView()
        {
            // Before the game starts, uses the first camera on an editor-only object; once
            // started, uses the main camera.
            var camera = !Started 
                ? World.Root.AllComponents.OfType<CameraComponent>().Where(x => x.GameObject.IsEditorOnly()).FirstOrDefault()
                : World.MainCamera;
            // Falls back to the main camera when no editor-only camera exists.
            if (camera == null)
            {
                camera = World.MainCamera;
            }

            GameObject.WorldPosition = camera.GameObject.WorldPosition;
            GameObject.WorldRotation = camera.GameObject.WorldRotation;
            // Marks local position and rotation as overridden so the copied transform is treated
            // as set on this object.
            GameObject.SetPropertyOverriden(nameof(GameObject.LocalPosition), true);
            GameObject.SetPropertyOverriden(nameof(GameObject.LocalRotation), true);
            // The camera's FOV is copied in degrees.
            FOV = camera.FOV.Degrees;
        }
        
        [Verb("Move Game Camera to Keyframe")]
        public void GoToCamera()
        {
            var cameraObj = GameObject.Parent;
            var travelingCamera = cameraObj?.AllComponents.OfType<TravelingCameraComponent>().FirstOrDefault();
            if (travelingCamera != null)
            {
                // IndexOf gives -1 if this keyframe is not in the list.
                travelingCamera.GoToKeyframe = travelingCamera.Keyframes.IndexOf(this);
            }
        }
        
        [Verb("Subdivide Path")]
        public void Subdivide()
        {
            var cameraObj = GameObject.Parent;
            var travelingCamera = cameraObj?.AllComponents.OfType<TravelingCameraComponent>().FirstOrDefault();
            if (travelingCamera != null)
            {
                var index = travelingCamera.Keyframes.IndexOf(this);
                // Subdividing needs a following keyframe, so the last keyframe or one not in the
                // list does nothing.
                if (index != -1 && index + 1 < travelingCamera.Keyframes.Count)
                {
                    // Samples the path halfway toward the next keyframe. The tuple holds position,
                    // rotation and FOV.
                    var newPos = travelingCamera.ComputeNextPosition(index + 1, 0.5f);

                    var newObject = GameObject.Parent.AddGameObject(null, null, newPos.Item1, newPos.Item2);
                    newObject.SetPropertyOverriden(nameof(GameObject.LocalPosition), true);
                    newObject.SetPropertyOverriden(nameof(GameObject.LocalRotation), true);
                    var kf = newObject.AddComponent<TravelingCameraKeyframeComponent>();
                    // Takes the midpoint of the two speeds. For example, 2 and 4 give 2 + (4 - 2)
                    // * 0.5 = 3.
                    kf.Speed = travelingCamera.Keyframes[index].Speed + 
                               (travelingCamera.Keyframes[index + 1].Speed - travelingCamera.Keyframes[index].Speed) * 0.5f;
                    kf.FOV = newPos.Item3;
                    // Inserting at index + 1 places the new keyframe between the two it was
                    // sampled from.
                    travelingCamera.Keyframes.Insert(index + 1, kf);
                    // Marks the list as overridden so the inserted keyframe is kept as a change to
                    // the camera component.
                    travelingCamera.SetPropertyOverriden(nameof(travelingCamera.Keyframes), true);
                }
            }
        }
    }
}
