using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Aspects;
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Game;

namespace Game
{
    /// <summary>
    /// This component is loading a profiling json file in order to apply different performance options.
    /// In First profiling on trias our specific decision was to decrease graphics settings on different devices.
    /// The structure of the profiling component is to implement a custom profiling component json then bind it to this script.
    /// The reason why it is useful to have a different component, is in order to modify quickly a value  without a heavy iteration process.
    /// Furthermore, you can delegate the task of profiling to a different programmer or designer.
    /// </summary>    
    [KeepInHeadlessMode( false ), Component( "Graphics/Performance" )]
    public sealed class DanceOffPerformanceProfile : PerformanceOptionApplierComponent
    {
        static readonly string jsonDevicePath = "DevicesProfile.json";
        static readonly string logCategoryName = "Performances";

        /// <summary>
        /// Numeric values 1 to 3 map to the profile names "Low", "Medium" and "High", which must
        /// exist as keys in the devices file. Unknown falls through to device detection.
        /// </summary>
        public enum EForceProfile : int
        {
            None    = 0,
            Low     = 1,
            Medium  = 2,
            High    = 3,
            Unknown = 4
        }

        /// <summary>
        /// Use this variable to have informations about current device profile
        /// </summary>
        public static string g_finaleNameDeviceProfile = "Unknown";
        /// <summary>
        /// Use this variable to have informations about current technique profile
        /// </summary>
        public static string g_finaleTypeDeviceProfile = "Unknown";

        #region Methods

        /// <summary>
        /// Initialize runs on both create and start, so a profile is loaded and applied twice for
        /// each component instance.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            Initialize();
        }

        public override void OnStart()
        {
            base.OnStart();
            Initialize();
        }

        /// <summary>
        /// Main Entry of the component
        /// 1. Decide wich flag profiling JSON configuration we should use. Including custom profiling technique decision.
        /// 2. Initialize by loading a json configuration depending on Device Model.
        /// 3. Apply custom performance option added during deveopment.
        /// </summary>
        public void Initialize()
        {
            LoadListProfile();
        }

        private void DebugPrintDeviceInformations( GameOptionManager GOM )
        {
        }

        /// <summary>
        /// A forced Low, Medium or High profile takes priority over the device model. None and
        /// Unknown both fall back to detection, and an empty or null model becomes "Default".
        /// </summary>
        private string GetDefinitiveJSONProfileName()
        {

            GameOptionManager GOM = World.GetApplicationSystem<GameOptionManager>();

            DebugPrintDeviceInformations( GOM );

            string nameProfile = "Unknown";

            if( g_forceProfile == EForceProfile.Unknown )
            {
            }
            else if( g_forceProfile != EForceProfile.None )
            {
                return CheckEnumProfile( g_forceProfile );
            }

            nameProfile = GOM.DeviceModel;
            if( nameProfile == "" || nameProfile == null )
                nameProfile = defaultProfile;

            return nameProfile;
        }

        /// <summary>
        /// The devices file maps a profile name to a technique file name relative to
        /// Config/Profiling/. If the devices file does not parse, nothing is applied and the global
        /// names keep their old values.
        /// </summary>
        private void LoadListProfile()
        {
            string pathConfigProfileJSON = ConfigProfileDevice;
            string pathDeviceProfile = pathConfigProfileJSON + jsonDevicePath;

            var GlobalProfileDevices = Json.LoadObject( AssetStream.ReadAllText( pathDeviceProfile ) );

            if( GlobalProfileDevices == null )
                return;

            string nameProfile = GetDefinitiveJSONProfileName();
            
            // The name is recorded before lookup, so it shows the requested profile even if the
            // lookup later falls back.
            g_finaleNameDeviceProfile = nameProfile;
            var s_jsonFile = GlobalProfileDevices.SafeGetString( nameProfile, "" );

            if( s_jsonFile != null && s_jsonFile != "" )
            {
                LoadAssociateProfile( pathConfigProfileJSON + s_jsonFile );

                // Debug ----- Used by user to verify what technique profile we found
                g_finaleTypeDeviceProfile = s_jsonFile;
            }
            else
            {
                // Fallback to default profile if missing.
                nameProfile = defaultProfile;

                // If "Default" is also missing, this yields an empty name and the folder path
                // itself is loaded. LoadAssociateProfile then returns without applying anything if
                // that does not parse.
                s_jsonFile = GlobalProfileDevices.SafeGetString( nameProfile, "" );
                LoadAssociateProfile( pathConfigProfileJSON + s_jsonFile );

                // Debug ----- Used by user to verify what technique profile we found
                g_finaleNameDeviceProfile = nameProfile;
                g_finaleTypeDeviceProfile = s_jsonFile;
            }
        }

        /// <summary>
        /// The categories are applied in the order bool, int, double, string. A key present in two
        /// categories is applied twice, and the later one wins.
        /// </summary>
        private void LoadAssociateProfile( string pathDeviceProfile )
        {
            var jsonProfile = Json.LoadObject( AssetStream.ReadAllText( pathDeviceProfile ) );

            if( jsonProfile == null )
                return;

            JObject actualJSonTechProfile = jsonProfile;

            // Bool Array data
            if( actualJSonTechProfile != null )
                this.SwitchFunctionTechnique<bool>( actualJSonTechProfile, "bool", Convert.ToBoolean );

            // Int Array data
            if( actualJSonTechProfile != null )
                this.SwitchFunctionTechnique<int>( actualJSonTechProfile, "int", Convert.ToInt32 );

            // Double Array data
            if( actualJSonTechProfile != null )
                this.SwitchFunctionTechnique<double>( actualJSonTechProfile, "double", Convert.ToDouble );

            // String Array data
            if( actualJSonTechProfile != null )
                this.SwitchFunctionTechnique<string>( actualJSonTechProfile, "string", Convert.ToString );
        }

        /// <summary>
        /// Simple function computing a conversion between wanted function and applied function.
        /// </summary>
        /// <typeparam name="T">Automatic suffixed type</typeparam>
        /// <param name="jsonObj">Json Object (specific to the profiling device)</param>
        /// <param name="category">Name of the category that you want to apply on</param>
        /// <param name="funcName">Function pointer in order to convert it to your specific need</param>
        private void SwitchFunctionTechnique<T>( JObject jsonObj, string category, Func<T, T> funcName )
        {
            // A missing category or a non-object value is skipped silently. Each property inside
            // it is converted to T and then passed to ApplyPerformanceOption by name.
            var tokenJSON = jsonObj.Value<JToken>( category );

            if( tokenJSON is JObject )
            {
                JObject value = (JObject)tokenJSON;

                foreach( JProperty item in value.Properties() )
                {
                    // ChangeType throws if a value cannot convert to T, for example the text "abc"
                    // under "int". That aborts the remaining options in the loading pass.
                    object performanceOption = Convert.ChangeType( item.Value, typeof(T) );
                    this.ApplyPerformanceOption( item.Name, funcName( (T)performanceOption ) );
                }
            }
        }

        #endregion

        #region Private Profiling Functions

        private void LowEndSpecular( object value )
        {
            if( Convert.ToBoolean( value ) )
                ColladaFactory.AddShaderDefine( "LOW_END_SPECULAR" );
            else
                ColladaFactory.RemoveShaderDefine( "LOW_END_SPECULAR" );
        }

        /// <summary>
        /// The true and false branches set the same four targets, so switching profiles fully
        /// overrides an earlier low-end choice.
        /// </summary>
        private void LowEndMaterial( object value )
        {
            if( Convert.ToBoolean( value ) )
            {
                ColladaFactory.AddShaderDefine( "LOW_END" );
                IBLManagerComponent.LowEndMode = true;
                LightmapComponent.LowEndMode = true;
                OutlineManagerComponent.RenderTech = OutlineManagerComponent.OutlineRenderTech.ScreenSpace;
            }
            else
            {
                ColladaFactory.RemoveShaderDefine( "LOW_END" );
                IBLManagerComponent.LowEndMode = false;
                LightmapComponent.LowEndMode = false;
                OutlineManagerComponent.RenderTech = OutlineManagerComponent.OutlineRenderTech.StencilTest;
            }
        }

        /// <summary>
        /// The setting is inverted: true removes the SSS_ON define and false adds it.
        /// </summary>
        private void DisableScattering( object value )
        {
            if( Convert.ToBoolean( value ) )
                ColladaFactory.RemoveShaderDefine( "SSS_ON" );
            else
                ColladaFactory.AddShaderDefine( "SSS_ON" );
        }
        
        private void DisableVFX( object value )
        {
            VFXPerformancesProfile.GlobalEnabled = !Convert.ToBoolean( value );
        }
        
        private void FPSMenuLimiter( object value )
        {
            // The frame-rate values are read as float whatever category they came from, so "int":
            // {"maxMenuFramerateLimit": 30} becomes 30f.
            FPSLimiter.MaxMenuFramerateLimit = Convert.ToSingle( value );
        }

        private void FPSGameplayLimiter( object value )
        {
            FPSLimiter.MaxGameplayFramerateLimit = Convert.ToSingle( value );
        }

        private void FPSDefaultLimiter( object value )
        {
            FPSLimiter.MaxDefaultFramerateLimit = Convert.ToSingle( value );
        }

        /// <summary>
        /// This function contain all the custom function created for the profiling
        /// Notice you can delete the other default value created automatically based on PerformanceOptionApplierComponent base component.
        /// </summary>
        public override void ApplyPerformanceOption( string setting, object value )
        {
            // Keys not listed here go to the base component, so a profile can mix these custom
            // options with the base options.
            switch( setting )
            {
                case "danceOffDisableScattering":
                    // Call function DisableScattering
                    DisableScattering( value );
                    break;
                case "lowEndMaterial":
                    LowEndMaterial( value );
                    break;
                case "lowEndSpecular":
                    LowEndSpecular(value);
                    break;
                case "danceOffDisableVFX":
                    DisableVFX( value );
                    break;
                case "maxMenuFramerateLimit":
                    FPSMenuLimiter( value );
                    break;
                case "maxGameplayFramerateLimit":
                    FPSGameplayLimiter( value );
                    break;
                case "maxDefaultFramerateLimit":
                    FPSDefaultLimiter( value );
                    break;
                default:
                    base.ApplyPerformanceOption(setting, value);
                    break;
            }
        }

        #endregion

        #region Public Functions

        private string CheckEnumProfile( EForceProfile profile )
        {
            if( profile == EForceProfile.None ) return "None";
            if( profile == EForceProfile.Low ) return "Low";
            if( profile == EForceProfile.Medium ) return "Medium";
            if( profile == EForceProfile.High ) return "High";

            return "Unknown";
        }
        
        #region Methods for demoVideo Purpose

        static readonly string ConfigProfileDevice = "Config/Profiling/";
        static readonly string defaultProfile = "Default";

        private static EForceProfile g_forceProfile = EForceProfile.None;

        private static DanceOffPerformanceProfile perfProfile = null;

        /// <summary>
        /// The first component found under the world root is reused from then on. If none is found,
        /// perfProfile stays null and Initialize throws.
        /// </summary>
        private static void CallbackInitializePerfProfile()
        {
            GetStaticComponent<DanceOffPerformanceProfile>( ref perfProfile );
            perfProfile.Initialize();
        }

        /// <summary>
        /// Stop forcing the profile and use the device profile again.
        /// </summary>
        public static void Force_DEFAULT_Profile()
        {
            DanceOffPerformanceProfile.g_forceProfile = EForceProfile.None;
            CallbackInitializePerfProfile();
        }
        
        /// <summary>
        /// Force the profile to LOW
        /// </summary>
        public static void Force_LOW_Profile()
        {
            DanceOffPerformanceProfile.g_forceProfile = EForceProfile.Low;
            CallbackInitializePerfProfile();
        }

        /// <summary>
        /// Force the profile to Medium
        /// </summary>
        public static void Force_MEDIUM_Profile()
        {
            DanceOffPerformanceProfile.g_forceProfile = EForceProfile.Medium;
            CallbackInitializePerfProfile();
        }

        /// <summary>
        /// Force the profile to High
        /// </summary>
        public static void Force_HIGH_Profile()
        {
            DanceOffPerformanceProfile.g_forceProfile = EForceProfile.High;
            CallbackInitializePerfProfile();
        }

        /// <summary>
        /// This function is made in order to find the component with generics type.
        /// </summary>
        /// <typeparam name="T">Type of component</typeparam>
        /// <param name="componentRef">Component return</param>
        private static void GetStaticComponent<T>( ref T componentRef )
        {
            GameObject rootScene = GameApplication.Instance.World.Root;
            IEnumerable<T> result = rootScene.AllComponents.OfType<T>();
            // OfType never returns null. An empty scene leaves componentRef unchanged rather than
            // exiting here.
            if( result == null )//Make sure that we have at least one result component in the scene
                return;

            foreach( T comp in result )
            {
                componentRef = comp;
                break;
            }
        }

        /// <summary>
        /// Keeps the given component as the profile reference if none is set yet.
        /// </summary>
        /// <param name="comp">Component to keep</param>
        private static void InitializeReferenceComponentScene( DanceOffPerformanceProfile comp )
        {
            if( comp != null && perfProfile == null )
                perfProfile = comp;
        }





        /// <summary>
        /// The shadow-map component is cached after the first successful lookup. Later toggles
        /// reuse it without searching again.
        /// </summary>
        static ShadowMapComponent g_shadowMap = null;
        static bool g_activeShadowMap = false;
        static bool g_activeShadows = false;
        static bool g_lowEnd = false;

        public static bool Active_Shadows_Components
        {
            get {
                return g_activeShadows;
            }
            set {
                g_activeShadows = value;

                // Only casters present right now are toggled. Components created later keep their
                // own Enabled state.
                IEnumerable<TagShadowCaster> result = GameApplication.Instance.World.Root.AllComponents.OfType<TagShadowCaster>();

                foreach( TagShadowCaster comp in result )
                {
                    // Make sure that we have the válid component and that we are dealing with the proper gameobject
                    if( comp != null && comp.GameObject != null )
                        comp.Enabled = g_activeShadows;
                }
            }
        }

        public static bool Active_ShadowMap
        {
            get {
                return g_activeShadowMap;
            }
            set {
                g_activeShadowMap = value;

                if( g_shadowMap == null )
                    GetStaticComponent<ShadowMapComponent>( ref g_shadowMap );

                if( g_shadowMap != null )
                    g_shadowMap.Enabled = g_activeShadowMap;
            }
        }

        static Dictionary<MaterialComponent, string> g_MaterialsDefault;
        public static bool Low_End
        {
            get {
                return g_lowEnd;
            }
            set {
                g_lowEnd = value;

                // Each original technique is stored before it is replaced. "Alpha" maps to
                // "LowEndAlpha" and everything else maps to "LowEnd".
                if( g_lowEnd == true )
                {
                    if( g_MaterialsDefault == null )
                        g_MaterialsDefault = new Dictionary<MaterialComponent, string>();

                    string techniqueName = "LowEnd";
                    string techniqueNameAlpha = "LowEndAlpha";

                    ComponentGroup group = GameApplication.Instance.World.GetGroup<MaterialComponent>();

                    foreach( var comp in group.Components )
                    {
                        MaterialComponent material = (MaterialComponent)comp;
                        // A material already stored keeps its original technique and is skipped,
                        // so setting true twice without false in between changes nothing.
                        if( g_MaterialsDefault.ContainsKey( material ) )
                            continue;
                        g_MaterialsDefault.Add( material, material.Technique );
                        material.Technique = material.Technique == "Alpha" ? techniqueNameAlpha : techniqueName;
                    }
                }
                else
                {
                    if( g_MaterialsDefault == null )
                        g_MaterialsDefault = new Dictionary<MaterialComponent, string>();

                    // Each stored technique is restored only where it differs, then the map is
                    // cleared so the next true starts fresh.
                    foreach( KeyValuePair<MaterialComponent, string> comp in g_MaterialsDefault )
                    {
                        if( comp.Value != null && comp.Value != comp.Key.Technique )
                            comp.Key.Technique = comp.Value;
                    }

                    g_MaterialsDefault.Clear();
                }
            }
        }
        #endregion

        #endregion
    }
}
