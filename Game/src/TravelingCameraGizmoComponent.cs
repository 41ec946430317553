/*
 * Editor-only mesh that draws a traveling camera's keyframe path: a cube and a green forward arrow
 * for each keyframe, and between consecutive keyframes either a straight white line or, for
 * non-linear interpolation, a polyline of NumSegments pieces sampled from the camera's own
 * position computation. UpdateMesh clears and rebuilds every part, so it has to be called again
 * after keyframes move. The material is created on the first build and disposed on destroy.
 */
using Ixtarex.Engine;
using System;

namespace Game
{
    [Component("Game Specific/Environment/TravelingCamera Gizmo", true)]
    [KeepInHeadlessMode(false)]
    public class TravelingCameraGizmoComponent : MeshComponent
    {
        public bool ShowArrow { get; set; } = true;
        public int NumSegments { get; set; } = 10;
        public Color32 Color { get; set; }
        public TravelingCameraComponent Camera { get; set; }
        /// <summary>
        /// Step in interpolation time, 1 / NumSegments, e.g. 0.1 for 10 segments. It is set only
        /// when the material is created, so it reflects NumSegments at the first build.
        /// </summary>
        float divisor = 0;

        BasicMaterial material = null;

        public TravelingCameraGizmoComponent()
        {
            // Named and flagged as an editor object in the constructor.
            GameObject.Name = "Editor.TravelingCameraGizmo";
            GameObject.SetFlag(Ixtarex.Engine.GameObject.FlagsType.Editor, true);
            Color = Color32.Red;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (material != null)
            {
                material.Dispose();
                material = null;
            }
        }

        public void UpdateMesh()
        {
            ClearParts();
            GeneratePath();
        }

        void GeneratePath()
        {
            if (material == null)
            {
                material = new BasicMaterial(Ixtarex.Engine.MaterialStates.Alpha);
                material.AmbiantLightColor = Color32.White;
                material.DiffuseColor = Color32.White;

                divisor = (float)1 / NumSegments;
            }
            // With no keyframes, a zero-size cube is still added at the local origin.
            if (Camera.Keyframes.Count == 0)
            {
                GeometryFactory.CreateCube(this, Vector3.Zero, 0, Color, material);
            }

            for (int i = 0; i < Camera.Keyframes.Count; i++)
            {
                // A null slot is skipped, and no segment from the previous keyframe is drawn
                // into it.
                if (Camera.Keyframes[i] == null) continue;
                // World positions are converted to local space because parts are built in this
                // object's space.
                var position = GameObject.WorldToObject(Camera.Keyframes[i].GameObject.WorldPosition);
                // The first keyframe's cube is twice the size of the others (0.3 against 0.15) to
                // mark where the path starts.
                GeometryFactory.CreateCube(this, position, i == 0 ? 0.3f : 0.15f, Color, material);
                GeometryFactory.CreateArrow(this, position, GameObject.WorldToObject(Camera.Keyframes[i].GameObject.WorldPosition + Camera.Keyframes[i].GameObject.Front * 1.5f), Color32.Green, material, 0.15f, 0.1f);
                if (i + 1 < Camera.Keyframes.Count && Camera.Keyframes[i + 1] != null)
                {
                    // The next keyframe's interpolation mode decides the shape of the segment
                    // leading into it.
                    if (Camera.Keyframes[i + 1].PositionInterpolation != TravelingCameraKeyframeComponent.SpeedInterpolation.Linear)
                    {
                        for (int n = 0; n < NumSegments; n++)
                        {
                            var lerpPrev = GameObject.WorldToObject(Camera.ComputeNextPosition(i + 1, divisor * n).Item1);
                            // Samples are taken at t = n·divisor and the step after it; with 10
                            // segments, n = 9 covers 0.9 to 1.0.
                            var lerpNext = GameObject.WorldToObject(Camera.ComputeNextPosition(i + 1, divisor * n + divisor).Item1);

                            // Green markers are drawn only at inner samples; the segment's first
                            // sample, at n = 0, gets none.
                            if (n != 0) GeometryFactory.CreateCube(this, lerpPrev, 0.05f, Color32.Green, material);
                            GeometryFactory.CreateLine(this, lerpPrev, lerpNext, Color, material);
                        }
                    }
                    else
                    {
                        var worldPos = Camera.Keyframes[i].GameObject.WorldPosition;
                        var nextWorldPos = Camera.Keyframes[i + 1].GameObject.WorldPosition;
                        GeometryFactory.CreateLine(this, GameObject.WorldToObject(worldPos), GameObject.WorldToObject(nextWorldPos), Color32.White, material);
                    }
                }

            }
        }
    }
}
