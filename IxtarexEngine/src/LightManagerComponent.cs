/*
 * Feeds dynamic lights to shaders as global material parameter arrays, one array per light
 * attribute. OnCreate registers or reuses the parameters and allocates arrays of MaxLightCount
 * entries, so MaxLightCount must be set before creation. Before each render that has a camera,
 * lights are ranked relative to the camera position. The first LightCount slots are then filled
 * and every array is pushed to its parameter. In the type array, 0 marks an unused slot, and 1, 2
 * and 3 mark point, spot and directional lights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Collections;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [ComponentAttribute("Graphics/LightManager", true)]
    public class LightManagerComponent : Component
    {
        /// <summary>
        /// Global shader parameters, each paired by position in the list with the array below that
        /// holds its values.
        /// </summary>
        IMaterialParameter typeParameter;
        IMaterialParameter positionParameter;
        IMaterialParameter directionParameter;
        IMaterialParameter colorParameter;
        IMaterialParameter intensityParameter;
        IMaterialParameter pointRadiusParameter;
        IMaterialParameter coneParameter;
        IMaterialParameter falloffRadiusParameter;

        float[] types;
        Vector3[] positions;
        Vector3[] directions;
        Vector3[] colors;
        float[] intensities;
        float[] pointRadii;
        Vector2[] cones;
        float[] falloffRadii;

        private static readonly int DefaultMaxLightCount = 4;
        private int maxLightCount = DefaultMaxLightCount;
        /// <summary>
        /// Number of slots filled each frame, kept between 0 and maxLightCount.
        /// </summary>
        private int lightCount = DefaultMaxLightCount;
        [System.ComponentModel.Browsable(false)]
        public int MaxLightCount
        {
            get => maxLightCount;
            set
            {
                if (!Created)
                {
                    // At least one slot is kept, and lightCount shrinks to fit, so setting a max
                    // of 2 drops a count of 4 to 2.
                    maxLightCount = GameMath.Max(1, value);
                    if (lightCount > maxLightCount) lightCount = maxLightCount;
                }
                else
                {
                    throw new InvalidOperationException("Cannot change max light count after the component has been created. You must manually override the property in template.");
                }
            }
        }

        public int LightCount
        {
            get { return lightCount; }
            set
            {
                var lc = GameMath.Clamp(value, 0, MaxLightCount);
                if (lightCount != lc)
                {
                    // Clearing every type when the count changes leaves no old light active in
                    // slots that are no longer written. Before creation the array is null, so
                    // nothing is cleared.
                    types?.Populate(0);
                    lightCount = lc;
                }
            }
        }

        protected override void OnCreate()
        {
            InitParameters();
            base.OnCreate();
        }

        void InitParameters()
        {
            // Arrays are sized by MaxLightCount here, which is why that property is locked once
            // created.
            typeParameter = GetOrAddGlobalParameter("lightType", typeof(float), MaxLightCount);
            types = new float[MaxLightCount];

            positionParameter = GetOrAddGlobalParameter("lightPosition", typeof(Vector3), MaxLightCount);
            positions = new Vector3[MaxLightCount];

            directionParameter = GetOrAddGlobalParameter("lightDirection", typeof(Vector3), MaxLightCount);
            directions = new Vector3[MaxLightCount];

            colorParameter = GetOrAddGlobalParameter("lightColor", typeof(Vector3), MaxLightCount);
            colors = new Vector3[MaxLightCount];

            intensityParameter = GetOrAddGlobalParameter("lightIntensity", typeof(float), MaxLightCount);
            intensities = new float[MaxLightCount];

            pointRadiusParameter = GetOrAddGlobalParameter("lightPointRadius", typeof(float), MaxLightCount);
            pointRadii = new float[MaxLightCount];

            coneParameter = GetOrAddGlobalParameter("lightCone", typeof(Vector2), MaxLightCount);
            cones = new Vector2[MaxLightCount];

            falloffRadiusParameter = GetOrAddGlobalParameter("lightFalloffRadius", typeof(float), MaxLightCount);
            falloffRadii = new float[MaxLightCount];

            types?.Populate(0);
        }

        static IMaterialParameter GetOrAddGlobalParameter(string name, Type type, int count = 1)
        {
            var ret = Material.GetGlobalParameter(name);
            // A parameter already registered under the name is reused rather than added a second
            // time.
            if (!ret.IsValid) ret = Material.AddGlobalParameter(name, type, count);
            return ret;
        }

        void UpdateLightParameters(LightComponent light, int index)
        {
            // A missing light, or one with zero or negative intensity, becomes an unused slot of
            // type 0. Otherwise its position, linear colour, intensity and the normalized downward
            // axis of its object are written before the type-specific values.
            if (light != null && light.LightIntensity > 0)
            {
                positions[index] = light.GameObject.WorldPosition;
                colors[index] = light.LightColor.ToLinearGamma().ToVector3();
                intensities[index] = light.LightIntensity;
                directions[index] = Vector3.Normalize(-light.GameObject.Up);
                if (light is DirectionalLightComponent)
                {
                    types[index] = 3;
                    // Directional lights have no falloff, hence the infinite radius.
                    falloffRadii[index] = float.PositiveInfinity;
                }
                else if (light is PointLightComponent p)
                {
                    types[index] = 1;
                    pointRadii[index] = p.PointRadius;
                    falloffRadii[index] = p.LightRadius;
                }
                else if (light is SpotLightComponent s)
                {
                    types[index] = 2;
                    // These are the cosines of the half-angles: a 60 degree inner cone and a 90
                    // degree outer cone give about 0.866 and 0.707.
                    cones[index] = new Vector2(GameMath.Cos(s.InnerConeAngle / 2), GameMath.Cos(s.OuterConeAngle / 2));
                    falloffRadii[index] = s.LightRadius;
                }
                else
                {
                    types[index] = 0;
                }
            }
            else
            {
                types[index] = 0;
            }
        }

        void UpdateAllLightParameters(IEnumerable<LightComponent> lights)
        {
            var i = 0;
            foreach (var light in lights)
            {
                // With LightCount 4 and two lights, slots 0 and 1 are filled, and the tail loop
                // marks slots 2 and 3 unused.
                UpdateLightParameters(light, i++);
                if (i >= LightCount) break;
            }
            for (; i < LightCount; ++i) UpdateLightParameters(null, i);
        }

        void ApplyLightParameters()
        {
            typeParameter.SetValue(types);
            positionParameter.SetValue(positions);
            directionParameter.SetValue(directions);
            colorParameter.SetValue(colors);
            intensityParameter.SetValue(intensities);
            pointRadiusParameter.SetValue(pointRadii);
            coneParameter.SetValue(cones);
            falloffRadiusParameter.SetValue(falloffRadii);
        }

        IEnumerable<LightComponent> SelectLights(Vector3 position)
        {
            // Only active lights with Dynamic usage are candidates; they go to PartialSort with
            // LightCount and LightComparator.
            return World.EnumerateActiveComponents<LightComponent>(ComponentGroupOptions.None)
                .Where(l => l.LightUsage == LightComponent.Usage.Dynamic)
                .PartialSort(LightCount, (a, b) => LightComparator(position, a, b));
        }

        private int LightComparator(Vector3 position, LightComponent a, LightComponent b)
        {
            // Priority decides first: a priority light compares greater than one without it.
            // Otherwise contributions at the position are compared, scaled by 1000 before the int
            // cast, so differences under 0.001 count as equal.
            if (a.HasPriority && !b.HasPriority) return 1;
            if (!a.HasPriority && b.HasPriority) return -1;
            return (int)((a.Contribution(position) - b.Contribution(position)) * 1000);
        }

        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            // Slot 0 is marked unused before anything else. Parameters are refilled and pushed
            // only when the render has a camera.
            types[0] = 0;
            if (renderInfo.Camera != null)
            {
                var selected = SelectLights(renderInfo.Camera.GameObject.WorldPosition);
                UpdateAllLightParameters(selected);
                ApplyLightParameters();
            }
        }
    }
}
