using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A component that contains all the metadata related to a game.
    /// This component must only be unique within a game definition
    /// A game may override some of the fields
    /// </summary>
    [Component("Game Definition/Game Definition", true)]
    [KeepInHeadlessMode(true)]
    public class GameDefinitionComponent : Component
    {
        //This is a shared files slot:
        //- For non DLC packs, it's the same as VersionName
        //- For DLC packs, it's defined in the DLC section of Glue.json
        private readonly string dlcSlot;

        /// <summary>
        /// The name of the game
        /// </summary>
        public string GameName { get; set; }

        /// <summary>
        /// Game profile, used to select install.config
        /// </summary>
        public string GameProfileSelector { get; set; }

        /// <summary>
        /// The PlatformID part of the store unique ID, extracted from ClientID
        /// </summary>
        [TemplateIgnore(true)]
        public string ClientID_PID
        {
            // Index 0 of the colon-separated ClientID; returns an empty string when ClientID has
            // no such part.
            get
            {
                return GetClientIDPart(0);
            }
            // Rewrites ClientID in place, padding missing parts with empty strings first.
            set
            {
                SetClientIDPart(0, value);
            }
        }

        /// <summary>
        /// The unique identifier part of the store unique ID, extracted from ClientID
        /// </summary>
        [TemplateIgnore(true)]
        public string ClientID_GGI
        {
            get
            {
                return GetClientIDPart(1);
            }
            set
            {
                SetClientIDPart(1, value);
            }
        }

        /// <summary>
        /// The Version part of the store unique ID, extracted from ClientID
        /// </summary>
        [TemplateIgnore(true)]
        public string ClientID_Version
        {
            get
            {
                return GetClientIDPart(2);
            }
            set
            {
                SetClientIDPart(2, value);
            }
        }

        /// <summary>
        /// The Platform part of the store unique ID, extracted from ClientID
        /// </summary>
        [TemplateIgnore(true)]
        public string ClientID_Platform
        {
            get
            {
                return GetClientIDPart(3);
            }
            set
            {
                SetClientIDPart(3, value);
            }
        }

        /// <summary>
        /// The Store part of the store unique ID, extracted from ClientID
        /// </summary>
        [TemplateIgnore(true)]
        public string ClientID_Store
        {
            get
            {
                return GetClientIDPart(4);
            }
            set
            {
                SetClientIDPart(4, value);
            }
        }

        /// <summary>
        /// The version of the game
        /// </summary>
        [TemplateIgnore(true)]
        public string Version { get; }

        /// <summary>
        /// Read from the "revision" entry of the glue config; empty when absent.
        /// </summary>
        [TemplateIgnore(true)]
        public string Revision { get; }

        /// <summary>
        /// The store specific ClientID of the game, read from the "clientID" entry of the glue config
        /// </summary>
        [TemplateIgnore(true)]
        public string ClientID { get; private set; }

        /// <summary>
        /// The bundle id of the game, read from the "bundleID" entry of the glue config
        /// </summary>
        [TemplateIgnore(true)]
        public string BundleId { get; }

        /// <summary>
        /// The game code of the game
        /// </summary>
        [TemplateIgnore(true)]
        public string GameCode { get; }

        /// <summary>
        /// This is a shared files slot:
        /// - For non DLC packs, it's the same as VersionName
        /// - For DLC packs, it's defined in the DLC section of Glue.json
        /// </summary>
        [TemplateIgnore(true)]
        public string DlcSlot
        {
            get
            {
                // An empty slot counts as unset, same as null, so an empty "slot" entry also falls
                // back to Version.
                if (!string.IsNullOrEmpty(dlcSlot))
                {
                    return dlcSlot;
                }

                return Version;
            }
        }

        /// <summary>
        /// Previous slot for this DLC
        /// </summary>
        [TemplateIgnore(true)]
        public string PreviousDlcSlot { get; }

        /// <summary>
        /// Engine framerate limitation
        /// </summary>
        public float FramerateLimit { get; set; }

        /// <summary>
        /// Editor framerate limitation
        /// </summary>
        public float EditorFramerateLimit { get; set; }

        /// <summary>
        /// Loading framerate limitation
        /// </summary>
        public float LoadingFramerateLimit { get; set; }

        /// <summary>
        /// Headless framerate limitation
        /// </summary>
        public float HeadlessFramerateLimit { get; set; }

        /// <summary>
        /// Physics engine fixed framerate
        /// The framerate at which the physics engine updates
        /// </summary>
        public float PhysicsFramerate { get; set; }

        /// <summary>
        /// Physics engine multithreading mode
        /// (true = physics is in a separate thread)
        /// </summary>
        public bool PhysicsMultithreaded { get; set; }

        /// <summary>
        /// Maximum number of physics frames per update
        /// </summary>
        public int PhysicsMaxFramesPerUpdate { get; set; }

        /// <summary>
        /// The number of frames to wait before the screen is set visible
        /// </summary>
        public int SkipRenderFrames { get; set; }

        /// <summary>
        /// Controls whether rendering should take place on its own thread (parallel to
        /// the update thread). If false (default), rendering and updates happen on the same
        /// thread.
        /// </summary>
        public bool RenderThreadEnabled { get; set; }

        /// <summary>
        /// Whether to use obfuscated names in the file system
        /// </summary>
        public bool UseObfuscatedFileSystem { get; set; }

        /// <summary>
        /// Define the Splashscreen filename (extension included)
        /// </summary>
        public string SplashScreenFilename { get; set; }

        /// <summary>
        /// List of layers to exclude when loading in headless mode
        /// </summary>
        public List<string> HeadlessLayersToExclude { get; set; } = new List<string>();

        /// <summary>
        /// Inhibits the use of Collada files (.dae) by the game logic
        /// </summary>
        public bool HeadlessInhibitCollada { get; set; }

        /// <summary>
        /// Glue.json equivalent for this game
        /// </summary>
        internal string GlueConfig { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GameDefinitionComponent()
        {
            GameName = "Game";
            GameProfileSelector = "game";

            // Negative framerate limits are the defaults for engine and editor, while loading and
            // headless get positive caps of 20 and 40.
            FramerateLimit = -1.0f;
            EditorFramerateLimit = -1;
            LoadingFramerateLimit = 20;
            HeadlessFramerateLimit = 40.0f;
            // The physics update rate is independent of the render limit; at most 4 physics frames
            // run per update, so a long frame catches up by no more than 4 / 30 s of simulation.
            PhysicsFramerate = 30.0f;

            PhysicsMaxFramesPerUpdate = 4;
            PhysicsMultithreaded = false;

            UseObfuscatedFileSystem = true;

            // The screen stays hidden for the first 2 frames by default.
            SkipRenderFrames = 2;

            RenderThreadEnabled = false;

            string path = PathsSettingsComponent.GlueFilePath;

            // The glue file is read while the component is constructed, so every instance depends
            // on PathsSettingsComponent.GlueFilePath being readable at that point.
            GlueConfig = AssetStream.ReadAllText(path, false);

            // The raw text is kept in GlueConfig as well, so the parsed values and the stored text
            // come from the same read.
            JObject glueData = Json.LoadObject(GlueConfig);

            // Missing entries default to an empty string, so ClientID is never null and the Split
            // calls in the part accessors do not fail on absent keys.
            ClientID = glueData.SafeGetString("clientID", "");
            BundleId = glueData.SafeGetString("bundleID", "");
            Revision = glueData.SafeGetString("revision", "");
            Version = glueData.SafeGetString("version", "");

            // gameCodes must be an object keyed by device type; any other shape, or a missing key
            // for the current device, leaves GameCode empty.
            if (glueData.TryGetValue("gameCodes", out JToken value) && value is JObject)
            {
                GameCode = (value as JObject).SafeGetString(PlatformInfo.GetDeviceType(), "");
            }
            else
            {
                GameCode = "";
            }

            // The slot fields are read only when a "dlc" entry exists; they are read from inside
            // "dlc".
            if (glueData["dlc"] is JObject dlcData)
            {
                PreviousDlcSlot = dlcData.SafeGetString("previousSlot", "");
                // Left null for non-DLC configs, which makes DlcSlot fall back to Version.
                dlcSlot = dlcData.SafeGetString("slot", "");
            }
        }

        /// <summary>
        /// Get a part from the store unique ID
        /// </summary>
        private string GetClientIDPart(int id)
        {
            //Store unique ID structure: PlatformID + ':' + ExtendedGameName + ':' + Version + ':' + Platform + ':' + Store;

            string[] parts = ClientID.Split(new char[] { ':' });

            // A ClientID with fewer parts, including an empty ClientID, yields "" for the missing
            // indices rather than throwing.
            if (id >= parts.Length)
            {
                return "";
            }

            return parts[id];
        }

        /// <summary>
        /// Set a part from the store unique ID
        /// </summary>
        private void SetClientIDPart(int id, string part)
        {
            //Store unique ID structure: PlatformID + ':' + ExtendedGameName + ':' + Version + ':' + Platform + ':' + Store;

            string[] parts = ClientID.Split(new char[] { ':' });

            if (parts.Length <= id)
            {
                // Pads with empty parts so index id exists, e.g. ClientID "A:B" with id 4 becomes
                // "A:B:::" before the assignment.
                parts = parts.Concat(Enumerable.Repeat("", id - parts.Length + 1)).ToArray();
            }

            parts[id] = part;

            // Setting a part always rebuilds the whole ClientID, so a setter call on a short ID
            // lengthens it permanently even when the value is empty.
            ClientID = string.Join(":", parts);
        }
    }
}
