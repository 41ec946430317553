/*
 * Holds the log options shown in the editor and pushes them into the static Log settings. On
 * creation the properties are seeded from Log's current state and then overridden by
 * Config/Log.json, read from the save location or the assets, before being applied. The Apply verb
 * re-applies the current values. In the editor only, it also writes them back to that file using
 * the same keys the loader reads. The IFastAccess region gets and sets the seven settings by
 * integer token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;

using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex
{
    [Component("Settings/LogSettingsComponent", true), KeepInHeadlessMode(true)]
    public class LogSettingsComponent : AbstractSettingsComponent, IFastAccess
    {
        /// <summary>
        /// Relative path used both for the save stream and for the asset fallback.
        /// </summary>
        const String SettingsFilename = "Config/Log.json";
        #region Settings
        /// <summary>
        /// Each boolean here enables one optional log level; Fatal and Error are enabled regardless
        /// in ApplyImpl.
        /// </summary>
        [Browsable(true)]
        [TemplateIgnore(true)]
        public Boolean Warning { get; set; } = true;
        [Browsable(true)]
        [TemplateIgnore(true)]
        public Boolean Debug { get; set; } = true;
        [Browsable(true)]
        [TemplateIgnore(true)]
        public Boolean Info { get; set; } = true;
        [Browsable(true)]
        [TemplateIgnore(true)]
        public Boolean Server { get; set; } = true;
        /// <summary>
        /// Inverted into Log.DisableLogFileMemberLine; unlike the level flags it is not seeded from
        /// Log, so without a file it stays true.
        /// </summary>
        [Browsable(true)]
        [TemplateIgnore(true)]
        public Boolean FileMemberLine { get; set; } = true;
        /// <summary>
        /// Passed straight to Log.LogFilesFilter; a missing or malformed files entry loads as an
        /// empty list.
        /// </summary>
        [Browsable(true)]
        [TemplateIgnore(true)]
        public List<String> Files { get; set; } = new List<string>();
        [Browsable(true)]
        [TemplateIgnore(true)]
        public List<String> Members { get; set; } = new List<string>();
        #endregion Settings

        /// <summary>
        /// Applies before saving, so the running log reflects the edit even outside the editor,
        /// where nothing is written.
        /// </summary>
        [Verb]
        public void Apply()
        {
            ApplyImpl();
            SaveSettings();
        }

        #region Implementation
        /// <summary>
        /// Loads before applying, so the first apply uses the file's values rather than the
        /// property defaults.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            
            LoadSettings();
            ApplyImpl();
        }

        /// <summary>
        /// Example: Warning and Info on, Debug and Server off gives Fatal | Error | Warning | Info.
        /// </summary>
        private void ApplyImpl()
        {
            Log.DisableLogFileMemberLine = !FileMemberLine;
            Log.EnabledLevels = Ixtarex.Logs.LogLevel.Fatal | Ixtarex.Logs.LogLevel.Error
                | (Warning ? Ixtarex.Logs.LogLevel.Warning : 0) | (Debug ? Ixtarex.Logs.LogLevel.Debug : 0)
                | (Info ? Ixtarex.Logs.LogLevel.Info : 0) | (Server ? Ixtarex.Logs.LogLevel.Server : 0);
            Log.LogFilesFilter = Files;
            Log.LogMembersFilter = Members;
        }

        private void SaveSettings()
        {
            // Outside the editor, changes last only for the session.
            if (MainLoop.IsEditor)
            {
                JObject root = new JObject();
                root["warning"] = Warning;
                root["debug"] = Debug;
                root["info"] = Info;
                root["server"] = Server;
                root["file_member_line"] = FileMemberLine;
                root["files"] = JToken.FromObject(Files);
                root["members"] = JToken.FromObject(Members);
                FileUtils.WriteJsonInFile(SettingsFilename, root);
            }
        }

        /// <summary>
        /// Seeding from Log first means that keys absent from the file keep the log's current
        /// state, and a missing file returns with exactly those values. The list keys differ: a
        /// file that lacks files or members sets an empty list for it.
        /// </summary>
        private void LoadSettings()
        {
            Warning = Log.TestLogCategory(Ixtarex.Logs.LogLevel.Warning);
            Debug = Log.TestLogCategory(Ixtarex.Logs.LogLevel.Debug);
            Info = Log.TestLogCategory(Ixtarex.Logs.LogLevel.Info);
            Server = Log.TestLogCategory(Ixtarex.Logs.LogLevel.Server);
            Files = Log.LogFilesFilter;
            Members = Log.LogMembersFilter;
            
            JToken token = LoadJsonFromFile();
            if (token == null)
                return;

            Warning = LoadValue(token, "warning", Warning);
            Debug = LoadValue(token, "debug", Debug);
            Info = LoadValue(token, "info", Info);
            Server = LoadValue(token, "server", Server);
            FileMemberLine = LoadValue(token, "file_member_line", FileMemberLine);
            Files = LoadValue(token, "files");
            Members = LoadValue(token, "members");
        }

        /// <summary>
        /// Prefers a readable copy at the save location and only then falls back to the asset of
        /// the same name; returns null when neither yields text.
        /// </summary>
        private JToken LoadJsonFromFile()
        {
            String input = null;
            using (SaveStream stream = SaveStream.OpenRead(SettingsFilename))
            {
                if (stream.IsOpen)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        input = reader.ReadToEnd();
                    }
                }
            }

            if (input == null && GlfStream.Exists(SettingsFilename))
            {
                input = AssetStream.ReadAllText(SettingsFilename, false);
            }

            if (input != null)
            {
                return Json.Load(input);
            }
            return null;
        }

        /// <summary>
        /// A missing key keeps defaultValue, and any lookup or conversion exception, such as a
        /// string that is not a boolean, is swallowed with the same result; e.g. {"debug": false}
        /// changes only Debug.
        /// </summary>
        private Boolean LoadValue(JToken token, String tag, Boolean defaultValue)
        {
            Boolean result = defaultValue;
            try
            {
                var tok = token[tag];
                if (tok != null)
                    result = (Boolean)tok;
            }
            catch (Exception)
            { }
            return result;
        }

        /// <summary>
        /// The finally block guarantees a non-null list: absent keys, non-array values and failed
        /// conversions all give an empty list.
        /// </summary>
        private List<String> LoadValue(JToken token, String tag)
        {
            List<String> result = null;
            try
            {
                var tok = token[tag];
                if (tok != null && tok is JArray)
                    result = tok.ToObject<List<String>>();
            }
            catch (Exception)
            { }
            finally
            {
                if (result == null)
                    result = new List<String>();
            }
            return result;
        }
        #endregion Implementation

        #region IFastAccess

        /// <summary>
        /// Shared by all instances and built on the first token request.
        /// </summary>
        static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Tokens 1 to 7 follow the declaration order of the settings; a nonzero level is passed
        /// down with the level reduced by one.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            {
                switch (token)
                {
                    default:
                        throw new FastAccessException(token);

                    #region Tokens
                    case 1:
                        Warning = (Boolean)value;
                        break;
                    case 2:
                        Debug = (Boolean)value;
                        break;
                    case 3:
                        Info = (Boolean)value;
                        break;
                    case 4:
                        Server = (Boolean)value;
                        break;
                    case 5:
                        FileMemberLine = (Boolean)value;
                        break;
                    case 6:
                        Files = (System.Collections.Generic.List<System.String>)value;
                        break;
                    case 7:
                        Members = (System.Collections.Generic.List<System.String>)value;
                        break;
                    #endregion Tokens
                }
            }
            else
            {
                SetFastValue(token, level - 1, value);
            }
        }

        /// <summary>
        /// The Synchronized attribute on this static method locks on the type around the lazy
        /// build. Found names get the level packed into bits 24 and up, e.g. Files at level 0 stays
        /// 6; unknown names go to AbstractSettingsComponent with level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        static protected new int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(7)
                {
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.LogSettingsComponent", "Warning")] = 1,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.LogSettingsComponent", "Debug")] = 2,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.LogSettingsComponent", "Info")] = 3,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.LogSettingsComponent", "Server")] = 4,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.LogSettingsComponent", "FileMemberLine")] = 5,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.LogSettingsComponent", "Files")] = 6,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.LogSettingsComponent", "Members")] = 7
                };
            }
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
            {
                token = AbstractSettingsComponent.GetFastAccessToken(fastTokenKey, level + 1);
            }
            else
            {
                token |= (level << 24);
            }
            return token;
        }

        /// <summary>
        /// Boolean settings come back boxed; an unknown level-0 token throws FastAccessException.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    default:
                        throw new FastAccessException(token);

                    #region Tokens
                    case 1:
                        return Warning;
                    case 2:
                        return Debug;
                    case 3:
                        return Info;
                    case 4:
                        return Server;
                    case 5:
                        return FileMemberLine;
                    case 6:
                        return Files;
                    case 7:
                        return Members;
                    #endregion Tokens
                }
            }
            else
            {
                return GetFastValue(token, level - 1);
            }
        }

        #endregion IFastAccess
    }
}
