/*
 * Generates animation preset templates for each dancer from MIDI beat data, one music at a time. A
 * verb calls GenerateAll, which parses the current music's MIDI into time-sorted events, creates a
 * folder object and walks the dancers. Each dictionary not yet generated for that music goes to
 * Load, which merges the events with the pattern actions. OnUpdate then calls LoadNext while
 * loading is set, working through the events across frames and capturing one preset per new action
 * offset through the animation binder and cache. When the events run out, the presets are saved as
 * a template and the next dancer, then the next music, follows until EndLoading resets the
 * indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Gameplay.Beat2Bone
{
    [Component("B2B/ Generator", false)]
    [KeepInHeadlessMode(false)]
    public class BeatToBoneGeneratorComponent : TableComponent
	{
        /// <summary>
        /// Presets captured for the current dictionary, keyed by the id from GetDicoPresetId;
        /// SetDictionary clears it, and LoadNext uses it to skip actions already captured.
        /// </summary>
        public Dictionary<string, BaseAnimationPreset> AnimPresets = new Dictionary<string, BaseAnimationPreset>();
        /// <summary>
        /// Events of the current run sorted by Time: the MIDI animations and switches plus every
        /// pattern action; currentEventId indexes into it.
        /// </summary>
        private List<BeatEvent> allEvents;
        /// <summary>
        /// While true, each OnUpdate advances the run through allEvents; Load ignores new requests
        /// until it is cleared.
        /// </summary>
        private bool loading = false;
        private int currentEventId = 0;
        /// <summary>
        /// Last ANIMATION event reached in allEvents; LoadNext builds the preset id of the actions
        /// that follow from it.
        /// </summary>
        private BeatAnimation currentAnimation = null;
        private string currentDico = null;
        /// <summary>
        /// True when the next new action must first pose the binder; the capture then runs on the
        /// following update.
        /// </summary>
        private bool skipNextFrame = true;
        private BeatToBonePresetDicoInfo currentPresetInfo = null;
        /// <summary>
        /// Dictionaries already generated for the current music; reset for each music so a
        /// dictionary shared by several dancers is saved once per music.
        /// </summary>
        private List<string> generatedDicosNames = new List<string>();

        private MidiParserComponent midiParserComponent;
        private SequencerComponent sequencerComponent;
        private CharactersComponent charactersComponent;

        public string B2BTemplateHolderPath { get; set; } = "Templates/B2B/BeatToBoneTemplate.tx";

        private List<MusicData> midisList;

        private int currentMidiIndex = 0;
        private int currentDancerIndex = 0;
        private MidiLoadedEventArgs currentLoadedMidiData;
        private State CurrentState = State.NONE;

        private GameObject currentFolderObject;
        private Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();

        public event EventHandler<B2BLoadedEventArgs> OnLoadEnded;

        private DateTime b2bLoadingBeginTime;
        private DateTime overallLoadingBeginTime;

        public string MidiIdOverride { get; set; } = null;

        public AnimationCacheComponent animationCache { get; set; }
        public AnimationBinderComponent animationBinder { get; set; }
        BeatToBoneDataCollection beatToBoneDataCollection { get; set; }

        /// <summary>
        /// Name of the saved template object, e.g. music id "12" and dictionary "Hip" give "12
        /// Hip"; it reads currentDancerIndex, so it must be used before that index advances.
        /// </summary>
        private string CurrentDancerObjectId
        {
            get
            {
                var dancer = charactersComponent.DancersData.ElementAt(currentDancerIndex);
                return CurrentMusicId + " " + dancer.AnimationDico;
            }
        }

        private string CurrentMusicId
        {
            get
            {
                // The override, when set, takes precedence over the list index.
                return string.IsNullOrEmpty(MidiIdOverride) ? midisList.ElementAt(currentMidiIndex)?.Id : MidiIdOverride;
            }
        }


        /// <summary>
        /// One LoadNext per update while a run is active, so generation is spread over frames.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (loading)
                LoadNext();
        }

        private enum State
        {
            NONE,
            LOADING_MIDI,
            LOADING_B2B
        }

        protected override void OnCreate()
        {
            base.OnCreate();


            sequencerComponent = World.LevelComponents.GetComponent<SequencerComponent>();
            charactersComponent = World.SceneComponents.GetComponent<CharactersComponent>();
            midisList = World.SceneComponents.GetComponent<StageListComponent>().GetMusicsList();
            midiParserComponent = World.LevelComponents.GetComponent<MidiParserComponent>();
        }

        private void GenerateAll()
        {
            overallLoadingBeginTime = DateTime.Now;
            LoadNextMidi();
        }

        private void LoadNextMidi()
        {
            // Ends only when the list is exhausted in normal mode; with an override, the
            // overridden music is loaded whatever the index.
            if (currentMidiIndex >= midisList.Count && string.IsNullOrEmpty(MidiIdOverride))
            {
                EndLoading();
            }
            else
            {
                // A new list for each music, so every dictionary gets a template under each
                // music's folder.
                generatedDicosNames = new List<string>();
                CurrentState = State.LOADING_MIDI;
                LoadCurrentMidi();
                currentDancerIndex = 0;
                var musicData = GetCurrentMusicData();

                if (musicData == null)
                {
                    EndLoading();
                    return;
                }
                // Every template created for this music is parented under this folder object.
                currentFolderObject = GameObject.AddGameObject();
                currentFolderObject.Name = musicData.Id + "_" + musicData.Name;

                GenerateNextDancerB2B();
            }
        }

        private void LoadCurrentMidi()
        {
           var musicData = GetCurrentMusicData();
            if (musicData == null)
            {
                EndLoading();
                return;
            }
            var midiParser = World.EnumerateActiveComponents<MidiParserComponent>().FirstOrDefault();
            var midiPlayers = GetPlayersForMidiLoading();

            // The parser gets players built from the dancers; its animations and switches are
            // merged and sorted by time, and the result is kept in currentLoadedMidiData for every
            // dancer of this music.
            MidiParserComponent.LoadedData midiData = midiParser.Load(sequencerComponent, musicData.MidiPath, midiPlayers);

            var localPatterns = midiData.BeatPatterns;

            var localEvents = new List<BeatEvent>();
            localEvents.AddRange(midiData.Animations);
            localEvents.AddRange(midiData.Switches);
            localEvents = localEvents.OrderBy(x => x.Time).ToList();

            currentLoadedMidiData = new MidiLoadedEventArgs(localPatterns, localEvents);
        }

        private void GenerateNextDancerB2B()
        {
            CurrentState = State.LOADING_B2B;
            // After the last dancer, a single overridden music stops here; otherwise the next
            // music index is loaded.
            if (currentDancerIndex >= charactersComponent.DancersData.Count)
            {
                if (!string.IsNullOrEmpty(MidiIdOverride))
                {
                    EndLoading();
                }
                else
                {
                    ++currentMidiIndex;
                    LoadNextMidi();
                }
                return;
            }

            var dancerInfo = charactersComponent.DancersData.ElementAt(currentDancerIndex);
            // A dictionary already produced for this music is not generated again: nothing is
            // saved and the next dancer follows at once.
            if (generatedDicosNames.Contains(dancerInfo.AnimationDico))
            {
                OnB2BLoaded(false);
                return;
            }

            b2bLoadingBeginTime = DateTime.Now;
            Load(currentLoadedMidiData.Patterns, currentLoadedMidiData.Events, dancerInfo.AnimationDico);
        }

        /// <summary>
        /// Runs when a dancer's events are exhausted or its dictionary is skipped; the template is
        /// saved before currentDancerIndex is incremented because its name and path read that
        /// index.
        /// </summary>
        private void OnB2BLoaded(bool saveFile = true)
        {
            if (saveFile)
            {
                CreateAndSaveTemplate(currentPresetInfo);
            }
            generatedDicosNames.Add(currentDico);
            currentDancerIndex++;

            GenerateNextDancerB2B();
        }

        /// <summary>
        /// Resets the indices and flags so a later GenerateAll starts again from the first music
        /// and dancer.
        /// </summary>
        private void EndLoading()
        {
            currentMidiIndex = 0;
            currentEventId = 0;
            currentDancerIndex = 0;
            loading = false;
            CurrentState = State.NONE;
        }



        /// <summary>
        /// Instantiates the holder template, parents it under the music folder and attaches the
        /// captured presets, then serializes it to TemplatesFolderPath + music id + "/" +
        /// dictionary + ".tx".
        /// </summary>
        private void CreateAndSaveTemplate(BeatToBonePresetDicoInfo presetInfo)
        {
            var newObject = GameObject.AddGameObjectFromFile(B2BTemplateHolderPath);
            newObject.Parent = currentFolderObject;

            newObject.Name = CurrentDancerObjectId;
            var holderComponent = newObject.GetComponent<BeatToBoneTemplateHolderComponent>();
            holderComponent.PresetInfo = presetInfo;

            var dancerInfo = charactersComponent.DancersData.ElementAt(currentDancerIndex);

            var templateObject = TObject.FromObject(newObject);
            string templatePath = BeatToBoneLoaderComponent.TemplatesFolderPath + CurrentMusicId + "/" + dancerInfo.AnimationDico + ".tx";

            templateObject.Save(templatePath);
        }

        /// <summary>
        /// Starts a new capture for one dictionary: clears local and cached presets, limits the
        /// binder to that dictionary and creates a new preset info so each template holds only its
        /// own presets.
        /// </summary>
        public void SetDictionary(string dicoName)
        {
            currentDico = dicoName;

            AnimPresets = new Dictionary<string, BaseAnimationPreset>();
            animationCache.ResetPresets();
            animationBinder.Dictionaries = new List<string>() { dicoName };
            currentPresetInfo = new BeatToBonePresetDicoInfo();
        }

        public void Load(List<BeatPattern> beatPatterns, List<BeatEvent> beatEvents, string dico)
        {
            // Ignored while a run is in progress.
            if (loading)
                return;

            SetDictionary(dico);
            currentEventId = 0;
            currentAnimation = null;
            skipNextFrame = true;
            // The table is fetched once and kept for later runs.
            if(beatToBoneDataCollection == null)
            {
                beatToBoneDataCollection = GetTable<BeatToBoneDataCollection>(BeatToBoneLoaderComponent.BeatToBoneTableName);
            }

            allEvents = beatEvents.ToList();

            // Pattern actions are appended and the whole list is sorted by Time again; OrderBy is
            // stable, so at equal times the MIDI events stay ahead of the pattern actions.
            beatPatterns.ForEach(x => allEvents.AddRange(x.Actions));
            allEvents = allEvents.OrderBy(x => x.Time).ToList();

            loading = true;
        }

        /// <summary>
        /// An ANIMATION event is recorded in one update, and a new action takes two updates (pose,
        /// then capture). Actions whose preset id already exists are skipped with an immediate
        /// recursive call, so they cost no frame.
        /// </summary>
        private void LoadNext()
        {
            var curEvent = allEvents.ElementAt(currentEventId);
            switch (curEvent.EventType)
            {
                case BeatEvent.Type.ANIMATION:
                    currentAnimation = curEvent as BeatAnimation;
                    break;

                case BeatEvent.Type.ACTION:
                    BeatAction action = curEvent as BeatAction;
                    var dicoPresetId = GetDicoPresetId(currentAnimation, action, currentDico);
                    if (!AnimPresets.ContainsKey(dicoPresetId))
                    {
                        // First visit: set clip, time and mirroring on the binder and return
                        // without advancing, so the same event is handled again on the next
                        // update.
                        if (skipNextFrame)
                        {
                            SetBinderValues(action);
                            skipNextFrame = false;
                            return;
                        }
                        // Second visit: capture the pose, then fall through to reset skipNextFrame
                        // and advance.
                        LoadBoneFromBeat(action);
                    }
                    else
                    {
                        IncrementEvent();

                        // If the run has ended, loading is false unless OnB2BLoaded already
                        // started the next dancer's run, in which case the recursion continues
                        // into that run from event 0.
                        if(loading)
                            LoadNext();
                        return;
                    }
                    break;
            }

            skipNextFrame = true;
            IncrementEvent();
        }

        private void IncrementEvent()
        {
            if (!loading)
                return;

            currentEventId++;

            // loading is cleared before OnB2BLoaded so that Load accepts the next dancer's run it
            // starts.
            if (currentEventId >= allEvents.Count)
            {
                loading = false;
                OnB2BLoaded();
            }
        }

        private void SetBinderValues(BeatAction action)
        {
            var currentAnim = action.Animation;
            // Clip names take the form "move_" + AnimationId, as in LoadBoneFromBeat and
            // GetDicoPresetId.
            var clipName = "move_" + currentAnim.AnimationId;
            var dicoPresetId = GetDicoPresetId(currentAnim, action, currentDico);
            float timeMs = GetTimeToDefaultTimeMsInAnim(action, currentAnim);

            if (!string.IsNullOrEmpty(clipName))
                animationBinder.CurrentClipName = clipName;
            // A negative time leaves the binder's current time unchanged.
            if(timeMs >= 0)
            {
                animationBinder.TimeMS = timeMs;
            }
           

            animationBinder.Mirrored = currentAnim.IsMirror;
        }

        /// <summary>
        /// Offset of the action from its animation's start, taken from the TimeSpan Milliseconds
        /// component (0 to 999) and scaled by the BPM-derived time scale; e.g. 500 ms with a scale
        /// of 1.2 gives 600.
        /// </summary>
        private float GetTimeToDefaultTimeMsInAnim(BeatAction action, BeatAnimation currentAnim)
        {
            float animTimeMs = (action.Time - currentAnim.Time).Milliseconds;
            float animOriginalBPM = MidiParserComponent.GetTimeScaleFromDefault(currentAnim.BPM);
            return animTimeMs * animOriginalBPM;
        }

        private void LoadBoneFromBeat(BeatAction action)
        {
            var currentAnim = action.Animation;

            var clipName = "move_" + currentAnim.AnimationId;
            var dicoPresetId = GetDicoPresetId(currentAnim, action, currentDico);

            BaseAnimationPreset preset = null;

            float curTimeMs = GetTimeToDefaultTimeMsInAnim(action, currentAnim);

            if (!AnimPresets.ContainsKey(dicoPresetId))
            {
                // The cache records a preset for the clip at that time under the preset id; it is
                // then looked up by id and stored locally, so repeats are skipped, and in the
                // preset info that gets saved.
                animationCache.AddPresetAtTimeMS(clipName, curTimeMs, dicoPresetId, currentAnim.IsMirror);
                preset = animationCache.SavedPresets.FirstOrDefault(x => x.Id == dicoPresetId);
                AnimPresets[dicoPresetId] = preset;
                currentPresetInfo.Presets[dicoPresetId] = preset;

            }
        }

        /// <summary>
        /// Key for a captured pose: dictionary, clip and rounded offset, plus "mir" when mirrored;
        /// e.g. dictionary "D", AnimationId 7, 250 ms and mirrored give "D_move_7_250mir".
        /// </summary>
        private string GetDicoPresetId(BeatAnimation currentAnim, BeatAction action, string dicoName)
        {
            float animTimeMs = (float)Math.Round((action.Time - currentAnim.Time).Milliseconds);
            string clipName = "move_" + currentAnim.AnimationId;

            return dicoName + "_" + clipName + "_" + animTimeMs + (currentAnim.IsMirror ? "mir" : "");
        }

        [Verb("GenerateAll")]
        public void VerbGenerateAll()
        {
            GenerateAll();
        }

        [Verb("GenerateMusic")]
        public void VerbGenerateMusic()
        {
            // Generating a single music requires MidiIdOverride; without it the verb does nothing.
            if (string.IsNullOrEmpty(MidiIdOverride))
                return;

            GenerateAll();
        }


        private MusicData GetCurrentMusicData()
        {
            MusicData musicData = null;

            if (string.IsNullOrEmpty(MidiIdOverride))
            {
                musicData = midisList.ElementAt(currentMidiIndex);
            }
            else
            {
                // First throws if no music in the list has the override id.
                musicData = midisList.First(x => x.Id == MidiIdOverride);
            }

            return musicData;
        }

        /// <summary>
        /// One player per dance style, built from the first dancer with that style and keyed by
        /// that dancer's id; styles that resolve to the same dancer share one entry.
        /// </summary>
        private Dictionary<string, Player> GetPlayersForMidiLoading()
        {
            var mapping = new Dictionary<string, Player>();
            var playerDancerRelation = new List<DanceStyle>();
            foreach (var styleSpecs in charactersComponent.DanceStylesSpecs)
            {
                var dancerData = charactersComponent.DancersData.FirstOrDefault(x => x.DanceStyle == styleSpecs.DanceStyle);
                var player = new Player(dancerData.Id);
                player.DancerInfo = charactersComponent.GetBuiltDancer(dancerData.Id);
                mapping[player.Id] = player;
            }

            return mapping;
        }
    }
}
