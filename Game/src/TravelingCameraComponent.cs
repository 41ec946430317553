/*
 * Moves the camera's GameObject along an ordered list of keyframe components, blending position,
 * rotation and field of view one segment at a time. StartTravelingFrom or Travel calls
 * SetNextTravelingStep, which snaps the camera to the current keyframe and works out how long the
 * segment lasts in milliseconds; ResumeTraveling then sets the playing flag. OnUpdate adds up
 * elapsed time and asks ComputeNextPosition for the pose, then moves on to the next segment or
 * stops once the segment factor reaches 1. The two keyframe indices, timeSpent and
 * timeNeededToNextKeyframe are the state shared by these calls. In the editor, OnEditorUpdate runs
 * the inspector commands, renames keyframes, adds colliders and refreshes the gizmo and total
 * duration when a hash of keyframe data changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Ixtarex.Templates;

namespace Game
{
    [Scriptable]
    [Component("Game Specific/Camera/Traveling Camera", false)]
    [KeepInHeadlessMode(false)]
    public class TravelingCameraComponent : CameraComponent
    {
        [Browsable(false)]
        public string CallbackStep;

        #region Variables
        [Category("Travel Path")]
        public List<TravelingCameraKeyframeComponent> Keyframes { get; set; } = new List<TravelingCameraKeyframeComponent>();
        [Category("Travel Path")]
        public float SpeedMultiplier { get; set; } = 1.0f;

        /// <summary>
        /// When true, reaching a keyframe goes straight on to the next one; when false, OnUpdate
        /// pauses travel at every keyframe reached.
        /// </summary>
        public bool AutoTravel { get; set; } = false;

        /// <summary>
        /// Start and end keyframes of the running segment; nextKeyframeIndex can equal
        /// Keyframes.Count after the last segment, which StopTraveling reports as the end.
        /// </summary>
        protected int currentKeyframeIndex;
        protected int nextKeyframeIndex;
        /// <summary>
        /// Milliseconds spent in the current segment; it can start above zero when time left over
        /// from the previous segment is carried in.
        /// </summary>
        float timeSpent = 0f;
        /// <summary>
        /// Segment duration in milliseconds, floored at 1e-06 by SetNextTravelingStep; it is 0 only
        /// before any segment has been prepared.
        /// </summary>
        float timeNeededToNextKeyframe = 0f;

        [Category("Timeline")]
        public bool IsPlaying { get { return _isPlaying; } }
        bool _isPlaying = false;

        /// <summary>
        /// Created on demand by OnEditorUpdate.
        /// </summary>
        TravelingCameraGizmoComponent displayGizmo;
        string frameName = "Keyframe {0}";

        #endregion

        #region Event
        [Scriptable]
        public event EventHandler TravelingStarted;

        public class TravelingStoppedArgs : EventArgs
        {
            public bool HasReachedEnd { get; set; }
        }

        [Scriptable]
        public event EventHandler<TravelingStoppedArgs> TravelingStopped;

        #endregion
        #region Control

        [Verb("Restart")]
        [Category("Timeline")]
        public void RestartTraveling()
        {
            StartTravelingFrom(0);
        }

        [Verb("Resume")]
        [Category("Timeline")]
        public void ResumeTraveling()
        {
            if (!IsPlaying)
            {
                // Only a duration still below the 1e-06 floor, meaning no segment was ever
                // prepared, restarts from keyframe 0; otherwise playback continues the current
                // segment with its elapsed time kept.
                if (timeNeededToNextKeyframe < 1e-06f)
                {
                    RestartTraveling();
                    return;
                }
                _isPlaying = true;
                TravelingStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        [Verb("Pause")]
        [Category("Timeline")]
        public void StopTraveling()
        {
            if (IsPlaying)
            {
                _isPlaying = false;
                // With 3 keyframes, a stop after advancing the target to index 3 reports
                // HasReachedEnd as true.
                TravelingStopped?.Invoke(this, new TravelingStoppedArgs()
                {
                    HasReachedEnd = nextKeyframeIndex == Keyframes.Count
                });
            }
        }
        #endregion

        #region Update
        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnUpdate()
        {
            if (IsPlaying)
            {
                base.OnUpdate();

                // Time is counted in milliseconds: world time while playing, application time
                // otherwise, such as during editor preview driven from OnEditorUpdate.
                if (World.PlayMode == Ixtarex.Engine.PlayMode.Playing)
                {
                    timeSpent += World.DeltaTime.Milliseconds;
                }
                else
                {
                    timeSpent += GameApplication.Instance.ApplicationDeltaTime.Milliseconds;
                }

                // Looping lets one long frame cross several short segments under AutoTravel, each
                // time carrying the overflow into the next segment.
                while (true)
                {
                    var factor = timeSpent / timeNeededToNextKeyframe;
                    var result = ComputeNextPosition(nextKeyframeIndex, factor);

                    GameObject.WorldPosition = result.Item1;
                    GameObject.WorldRotation = result.Item2;
                    if (FOV.Degrees != result.Item3)
                    {
                        FOV = Angle.FromDegrees(result.Item3);
                    }

                    // For example, with 1500 ms spent on a 1000 ms segment, the next segment
                    // starts 500 ms in. SetNextTravelingStep stops travel past the last keyframe,
                    // so the IsPlaying check then ends the loop.
                    if (factor >= 1)
                    {
                        currentKeyframeIndex = nextKeyframeIndex;
                        if (AutoTravel)
                        {
                            SetNextTravelingStep(++nextKeyframeIndex, timeSpent - timeNeededToNextKeyframe);
                        }
                        else
                        {
                            StopTraveling();
                            break;
                        }
                        if (IsPlaying) continue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Clamps the index to the first or last keyframe, so neighbour lookups such as nextIndex -
        /// 2 or nextIndex + 1 work at the ends of the path. The list must not be empty, because
        /// First and Last throw on an empty sequence.
        /// </summary>
        GameObject GetTravelPointAt(int index)
        {
            if (index >= Keyframes.Count)
                return Keyframes.Last().GameObject;
            else if (index <= 0)
                return Keyframes.First().GameObject;

            return Keyframes[index].GameObject;

        }

        /// <summary>
        /// Snaps the camera to the current keyframe's pose and FOV, calls its OnReached, and then
        /// prepares the segment toward nextIndex.
        /// </summary>
        void SetNextTravelingStep(int nextIndex, float startTime = 0)
        {
            nextKeyframeIndex = nextIndex;
            timeSpent = startTime;

            var from = GetTravelPointAt(currentKeyframeIndex);
            var oldKeyFrame = from.GetComponent<TravelingCameraKeyframeComponent>();
            oldKeyFrame.OnReached();
            GameObject.WorldPosition = from.WorldPosition;
            GameObject.WorldRotation = from.WorldRotation;
            FOV = Angle.FromDegrees(oldKeyFrame.FOV);

            if (nextKeyframeIndex < Keyframes.Count)
            {
                var to = GetTravelPointAt(nextIndex);
                var s = oldKeyFrame.Speed;
                var e = Keyframes[nextIndex].Speed;

                // Squad control points are written onto both keyframes of the segment, using the
                // neighbours from the clamped lookup, so ComputeNextPosition can read them.
                if (Keyframes[nextIndex].UseQuadrangleInterpolation)
                {
                    var pfrom = GetTravelPointAt(nextIndex - 2);
                    var pto = GetTravelPointAt(nextIndex + 1);

                    oldKeyFrame.rotationControlPoint = Quaternion.GetInnerQuadrangle(pfrom.WorldRotation, from.WorldRotation, to.WorldRotation, -0.15f);
                    Keyframes[nextIndex].rotationControlPoint = Quaternion.GetInnerQuadrangle(from.WorldRotation, to.WorldRotation, pto.WorldRotation, -0.15f);
                }

                if (Keyframes[nextIndex].PositionInterpolation != TravelingCameraKeyframeComponent.SpeedInterpolation.Instant)
                {
                    // Distance is divided by the average of the start and end speeds. Example:
                    // distance 10, speeds 2 and 4, multiplier 1 gives 10 / 3 s, about 3333 ms.
                    timeNeededToNextKeyframe = from.WorldPosition.Distance(to.WorldPosition) / ((s + (e - s) * 0.5f) * SpeedMultiplier) * 1000;
                }
                else
                {
                    // For an Instant segment, the target keyframe's Speed is a wait in seconds, so
                    // 2 gives 2000 ms.
                    timeNeededToNextKeyframe = Keyframes[nextIndex].Speed * 1000;
                }

                // The floor keeps the factor division in OnUpdate from dividing by zero when two
                // keyframes share a position.
                if (timeNeededToNextKeyframe < 1e-06f)
                    timeNeededToNextKeyframe = 1e-06f;

            }
            else
            {
                StopTraveling();
            }
        }

        /// <summary>
        /// Does nothing with no keyframes. Starting from the last keyframe only snaps to it,
        /// because SetNextTravelingStep stops and no target remains.
        /// </summary>
        public void StartTravelingFrom(int index)
        {
            if (Keyframes.Count > 0)
            {
                // The target is index + 1, and the segment starts from keyframe index.
                currentKeyframeIndex = index;
                SetNextTravelingStep(index + 1);
                Main = true;
                if (nextKeyframeIndex < Keyframes.Count)
                    ResumeTraveling();
            }
        }

        [Verb]
        public void TTT()
        {
            Travel(0,1);
        }

        /// <summary>
        /// The segment runs from currentKeyframeIndex to indexTo, which need not be adjacent
        /// indices.
        /// </summary>
        public void Travel(int indexTo, int indexFrom = -1)
        {
            // A negative indexFrom keeps the current pose; otherwise the camera jumps to that
            // keyframe first, and currentKeyframeIndex is set to it.
            if (indexFrom >= 0)
            {
                SetPosition(indexFrom);
                currentKeyframeIndex = indexFrom;
            }

            SetNextTravelingStep(indexTo);
            ResumeTraveling();
        }

        /// <summary>
        /// Copies position and rotation only; the FOV is left unchanged.
        /// </summary>
        public void SetPosition(int keyFrameIndex)
        {
            var from = GetTravelPointAt(keyFrameIndex);

            GameObject.WorldPosition = from.WorldPosition;
            GameObject.WorldRotation = from.WorldRotation;
        }

        /// <summary>
        /// Turns the linear segment factor into an eased one. Instant, and any unlisted value,
        /// jumps from 0 to 1 only when the factor reaches 1.
        /// </summary>
        protected float GetInterpolatedFactor(TravelingCameraKeyframeComponent.SpeedInterpolation interp, float factor)
        {

            switch (interp)
            {
                case TravelingCameraKeyframeComponent.SpeedInterpolation.SmoothStep:
                    return GameMath.SmoothStep(factor);

                case TravelingCameraKeyframeComponent.SpeedInterpolation.SmootherStep:
                    return GameMath.SmootherStep(factor);

                case TravelingCameraKeyframeComponent.SpeedInterpolation.Linear:
                    return GameMath.Clamp01(factor);

                case TravelingCameraKeyframeComponent.SpeedInterpolation.Instant:
                default:
                    return factor >= 1 ? 1 : 0;
            }
        }

        /// <summary>
        /// Returns the position, rotation and FOV for the given progress through the segment from
        /// currentKeyframeIndex to nextIndex.
        /// </summary>
        public Tuple<Vector3, Quaternion, float> ComputeNextPosition(int nextIndex, float factor)
        {
            var from = GetTravelPointAt(currentKeyframeIndex);
            var to = GetTravelPointAt(nextIndex);


            var oldKeyFrame = from.GetComponent<TravelingCameraKeyframeComponent>();
            var newKeyFrame = to.GetComponent<TravelingCameraKeyframeComponent>();


            //this will make accelerate and decelerate
            var speed = oldKeyFrame.Speed + (newKeyFrame.Speed - oldKeyFrame.Speed) * 0.5f;
            if (newKeyFrame.PositionInterpolation != TravelingCameraKeyframeComponent.SpeedInterpolation.Instant)
            {
                // Scales progress so speed ramps from the start keyframe's speed. Example: speeds
                // 2 and 4 give an average of 3; at factor 0.5, Lerp(2, 3, 0.5) / 3 makes it about
                // 0.417, and at factor 1 it stays exactly 1.
                factor *= GameMath.Lerp(oldKeyFrame.Speed, speed, GameMath.Clamp01(factor)) / speed;
            }
            var posFactor = GetInterpolatedFactor(newKeyFrame.PositionInterpolation, factor);
            var rotFactor = GetInterpolatedFactor(newKeyFrame.RotationInterpolation, factor);

            Vector3 position;
            // This is a Catmull-Rom style cubic whose outer points come from the neighbours of
            // nextIndex, scaled by each keyframe's LocalScale; a scale of 1 uses the neighbour
            // itself. It gives p1 at 0 and p3 at 1. The neighbours are the keyframes before and
            // after the segment only when it joins consecutive indices.
            if (newKeyFrame.UseCubicInterpolation && newKeyFrame.PositionInterpolation != TravelingCameraKeyframeComponent.SpeedInterpolation.Instant)
            {
                var pfrom = GetTravelPointAt(nextIndex - 2);
                var pto = GetTravelPointAt(nextIndex + 1);

                var p1 = from.WorldPosition;
                var p2 = p1 + (pfrom.WorldPosition - p1) * from.LocalScale;
                var p3 = to.WorldPosition;
                var p4 = p3 + (pto.WorldPosition - p3) * to.LocalScale;

                var v0 = 2 * p1;
                var v1 = p3 - p2;
                var v2 = 2 * p2 - 5 * p1 + 4 * p3 - p4;
                var v3 = -p2 + 3 * p1 - 3 * p3 + p4;

                position = 0.5f * (v0 + v1 * (posFactor) + v2 * (posFactor) * (posFactor) + v3 * (posFactor) * (posFactor) * (posFactor));

            }
            else
            {
                position = GameMath.Lerp(from.WorldPosition, to.WorldPosition, posFactor);
            }

            Quaternion rotation;
            if (newKeyFrame.UseQuadrangleInterpolation && newKeyFrame.RotationInterpolation != TravelingCameraKeyframeComponent.SpeedInterpolation.Instant)
            {
                // Uses the control points that SetNextTravelingStep stored on both keyframes.
                rotation = Quaternion.Squad(from.WorldRotation, to.WorldRotation, oldKeyFrame.rotationControlPoint, newKeyFrame.rotationControlPoint, rotFactor);
            }
            else
            {
                rotation = Quaternion.Slerp(from.WorldRotation, to.WorldRotation, rotFactor);
            }

            // FOV follows the rotation easing, not the position easing.
            return Tuple.Create(position, rotation, GameMath.Lerp(oldKeyFrame.FOV, newKeyFrame.FOV, rotFactor));
        }
        #endregion

        #region Editor

        /// <summary>
        /// Snapshot of the list, compared by count to find keyframes removed in the inspector.
        /// </summary>
        IEnumerable<TravelingCameraKeyframeComponent> _editorCopy;
        int lastHash;

        /// <summary>
        /// -1 means there is no pending jump; any other value is handled in OnEditorUpdate.
        /// </summary>
        [TemplateIgnore(true)]
        [Category("Timeline")]
        [DisplayName("Go To Keyframe")]
        public int GoToKeyframe { get; set; } = -1;

        [DisplayName("Insert Keyframe At")]
        [TemplateIgnore(true)]
        [Category("Travel Path")]
        public int InsertKeyframeAt { get; set; } = -1;

        [TemplateIgnore(true)]
        [Category("Timeline")]
        [DisplayName("Force Total Duration To")]
        public double ForceTotalDurationSeconds { get; set; } = 0;

        /// <summary>
        /// Seconds, as computed by ComputeTotalTravelDuration.
        /// </summary>
        public double totalTravelDuration { get; private set; } = 0;

        [InfoText]
        [Browsable(true)]
        [DisplayName("Total Duration")]
        [Category("Timeline")]
        public string TotalDuration
        {
            get
            {
                // For example, 2.5 becomes "2 seconds and 500 ms".
                var seconds = (int)totalTravelDuration;
                var millis = (int)((totalTravelDuration - seconds) * 1000);
                return seconds.ToString() + " seconds and " + millis.ToString() + " ms";
            }
        }

        [TemplateIgnore(true)]
        [Category("Travel Path")]
        public bool Debug { get; set; } = false;



        public override void OnEditorUpdate()
        {
            base.OnEditorUpdate();

            #region Editor update
            // Editor work is skipped when headless, and after start unless Debug is set.
            if (World.Headless || (Started && !Debug))
            {
                return;
            }

            if (displayGizmo == null)
            {
                // The gizmo lives on a sibling object made without undo and not kept on load.
                var go = GameObject.Parent.AddGameObject(null, null, null, null, CreateOptions.NoUndo);
                displayGizmo = go.AddComponent<TravelingCameraGizmoComponent>();
                displayGizmo.Camera = this;
                go.KeepOnLoad = false;
            }
            #region Kf operations

            if (InsertKeyframeAt != -1)
            {
                // Before start, the new keyframe takes the pose of the first editor-only camera;
                // after start it takes the main camera's pose.
                var cam = !Started
                   ? World.Root.AllComponents.OfType<CameraComponent>().Where(x => x.GameObject.IsEditorOnly()).FirstOrDefault()
                   : World.MainCamera;
                if (cam == null)
                {
                    cam = World.MainCamera;
                }

                var go = GameObject.Parent.AddGameObject(null, string.Format(frameName, Keyframes.Count + 1), cam.GameObject.WorldPosition, cam.GameObject.WorldRotation);
                // Out-of-range positions append at the end. The Count + 1 name is replaced by the
                // zero-based renaming loop below.
                Keyframes.Insert(Math.Min(InsertKeyframeAt, Keyframes.Count), go.AddComponent<TravelingCameraKeyframeComponent>());

                InsertKeyframeAt = -1;
                GameObject.SetPropertyOverriden(nameof(Keyframes), true);

            }

            // When the count differs from the snapshot, every snapshot keyframe missing from the
            // list has its GameObject destroyed.
            if (_editorCopy != null && _editorCopy.Count() != Keyframes.Count)
            {
                foreach (var item in _editorCopy)
                {
                    if (!Keyframes.Contains(item))
                    {
                        item.GameObject.Destroy();
                    }
                }
                GameObject.SetPropertyOverriden(nameof(Keyframes), true);
                _editorCopy = new List<TravelingCameraKeyframeComponent>(Keyframes);
            }

            if (GoToKeyframe != -1)
            {
                // StartTravelingFrom snaps the pose, and the old playing flag is put back so a
                // paused jump only previews. While paused, GoToKeyframe stays set and is applied
                // again on every editor update.
                var isPlaying = _isPlaying;
                StartTravelingFrom(GoToKeyframe);
                _isPlaying = isPlaying ;
                if(isPlaying)
                    GoToKeyframe = -1;
            }

            if (ForceTotalDurationSeconds != 0)
            {
                // Example: a total of 10 s forced to 5 s gives a ratio of 2, so the doubled
                // multiplier halves every computed segment time.
                var ratio = totalTravelDuration / ForceTotalDurationSeconds;
                SpeedMultiplier *= (float)ratio;
                ForceTotalDurationSeconds = 0;
                GameObject.SetPropertyOverriden(nameof(SpeedMultiplier), true);
            }
            #endregion

            // A combined hash of the multiplier and each keyframe's transform, speed and
            // interpolation settings; a change triggers the refresh below.
            var objectHash = SpeedMultiplier.GetHashCode();

            int kfIdx = 0;

            // The loop walks a copy, so removing null or destroyed entries from Keyframes inside
            // it is allowed.
            foreach (var kf in Keyframes.ToList())
            {
                if (kf != null && !kf.GameObject.Destroyed && !kf.GameObject.IsDisposed())
                {
                    #region Keyframe function
                    kf.GameObject.SetName(string.Format(frameName, kfIdx++));

                    objectHash ^= kf.GameObject.LocalPosition.GetHashCode() ^
                        kf.PositionInterpolation.GetHashCode() ^
                        kf.Speed.GetHashCode() ^
                        kf.UseCubicInterpolation.GetHashCode() ^
                        kf.GameObject.LocalRotation.GetHashCode() ^
                        kf.GameObject.LocalScale.GetHashCode();

                    // Each keyframe gets one small box collider on the Editor collision layer,
                    // added only if none exists.
                    if (!kf.GameObject.AllComponents.OfType<LegacyAxisBoxColliderComponent>().Any())
                    {

                        var colObj = kf.GameObject.AddGameObject(null, null, null, null, CreateOptions.NoUndo);

                        var coll = colObj.AddComponent<LegacyAxisBoxColliderComponent>();

                        coll.AxisBox = AxisBox3.FromPointSize(Vector3.Zero, 0.2f);
                        coll.CollisionLayer = CollisionLayer.Editor;

                        colObj.KeepOnLoad = false;
                    }
                    #endregion
                }
                else
                {
                    Keyframes.Remove(kf);

                }
            }

            if (objectHash != lastHash && displayGizmo != null)
            {

                displayGizmo.UpdateMesh();
                lastHash = objectHash;
                ComputeTotalTravelDuration();
                // A change outside play mode stops the preview.
                if (World.PlayMode != PlayMode.Playing)
                {
                    _isPlaying = false;
                }
                _editorCopy = new List<TravelingCameraKeyframeComponent>(Keyframes);
            }

            // Outside play mode, editor updates drive OnUpdate so a running preview keeps moving.
            if (World.PlayMode != PlayMode.Playing)
            {
                if (IsPlaying)
                {
                    OnUpdate();
                }
            }
            #endregion
        }

        /// <summary>
        /// Uses the same per-segment formula as SetNextTravelingStep, but in seconds, and only for
        /// consecutive pairs of keyframes; a null list gives 0.
        /// </summary>
        public void ComputeTotalTravelDuration()
        {
            totalTravelDuration = 0;
            if (Keyframes?.Count> 0)
            {
                for (int i = 0; i < Keyframes.Count - 1; i++)
                {
                    var kfFrom = Keyframes[i];
                    if (kfFrom != null && Keyframes[i + 1] != null)
                    {
                        var kfTo = Keyframes[i + 1];
                        var oldKeyFrame = kfFrom.GetComponent<TravelingCameraKeyframeComponent>();
                        var s = oldKeyFrame.Speed;

                        var newKeyFrame = kfTo.GetComponent<TravelingCameraKeyframeComponent>();
                        var e = newKeyFrame.Speed;

                        if (newKeyFrame.PositionInterpolation != TravelingCameraKeyframeComponent.SpeedInterpolation.Instant)
                            totalTravelDuration += kfFrom.GameObject.WorldPosition.Distance(kfTo.GameObject.WorldPosition) / ((s + (e - s) * 0.5f) * SpeedMultiplier);
                        else
                            totalTravelDuration += newKeyFrame.Speed;
                    }
                }
            }
        }

        /// <summary>
        /// Appends a keyframe at the current view pose and marks its position and rotation as
        /// overridden.
        /// </summary>
        [Verb]
        [Category("Camera Editor")]
        public void AddSnapshotFromView()
        {
            var cam = !Started
                   ? World.Root.AllComponents.OfType<CameraComponent>().Where(x => x.GameObject.IsEditorOnly()).FirstOrDefault()
                   : World.MainCamera;
            if (cam == null)
            {
                cam = World.MainCamera;
            }

            var go = GameObject.Parent.AddGameObject(null, string.Format(frameName, Keyframes.Count + 1), cam.GameObject.WorldPosition, cam.GameObject.WorldRotation);
            go.SetPropertyOverriden(nameof(go.LocalPosition), true);
            go.SetPropertyOverriden(nameof(go.LocalRotation), true);
            Keyframes.Add(go.AddComponent<TravelingCameraKeyframeComponent>());

            this.SetPropertyOverriden(nameof(Keyframes),true);

        }
        #endregion
    }
}
