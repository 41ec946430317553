#if UNITY_EDITOR || !UNITY
using Game.Gameplay.Choreography;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.Components;
using Game.Gameplay.Utils;
using Game.Gameplay;
using Melanchall.DryWetMidi.Smf.Interaction;
using Melanchall.DryWetMidi.Smf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game
{
    public class MidiParserComponent : TableComponent
    {
        [FastAccess] private MidiFile currentMidiFile;
        [FastAccess] private TempoMapManager tempoMapManager;
    
        [FastAccess] private GameplaySettingsComponent gameplaySettings;
        [FastAccess] private ChoreographyLoaderComponent choreographyComponent;

        [FastAccess] private NoteToBeatDataCollection noteToBeatCollection;
        [FastAccess] private GestureInfoDataCollection gestureInfoCollection;
        [FastAccess] private ChannelDataCollection channelDataCollection;

        [FastAccess] private CharactersComponent charactersComponent;
        [FastAccess] private List<DanceStyle> defaultDanceList = new List<DanceStyle>{DanceStyle.ROBOT};
        public string NotesToBeatTableName { get; set; } = "NotesToBeat";
        public string GestureInfoTableName { get; set; } = "GestureInfo";
        public string ChannelsTableName { get; set; } = "Channels";

        public static int DefaultBPM { get; set; } = 120;

        protected override void OnCreate()
        {
            base.OnCreate();

           
            charactersComponent = World.SceneComponents.GetComponent<CharactersComponent>();

        }

        public override void OnStart()
        {
            base.OnStart();
            LoadTables();
        }

        private void LoadTables()
        {
            noteToBeatCollection = GetTable<NoteToBeatDataCollection>(NotesToBeatTableName);
            gestureInfoCollection = GetTable<GestureInfoDataCollection>(GestureInfoTableName);
            channelDataCollection = GetTable<ChannelDataCollection>(ChannelsTableName);
            gameplaySettings = World.EnumerateActiveComponents<GameplaySettingsComponent>()?.FirstOrDefault();
            choreographyComponent = GameObject.GetComponent<ChoreographyLoaderComponent>();
        }

        public class LoadedData
        {
            public List<BeatPattern> BeatPatterns { get; set; }
            public List<BeatAnimation> Animations { get; set; }
            public List<BeatSwitch> Switches { get; set; }
        }

        public class NoteToBeatData : TableLoader.GenericElement<string>
        {
            public string Id { get; set; }
            public string BeatId { get; set; }
            public int Note { get; set; }
        }

        public class NoteToBeatDataCollection : TableLoader.GenericTable<string, NoteToBeatData>
        {
            public string GetBeatId(int note)
            {
                var entry = Table.FirstOrDefault(x => x.Value.Note == note);
                return entry.Value != null ? entry.Value.BeatId : "0";
            }
        }

        public class VelocityToGestureData : TableLoader.GenericElement<string>
        {
            public string Id { get; set; }
            public BeatAction.BeatType Gesture { get; set; }
            public int Velocity { get; set; }
        }

        public class GestureInfoDataCollection : TableLoader.GenericTable<string, VelocityToGestureData>
        {
            public BeatAction.BeatType GetGesture(int velocity)
            {
                var entry = Table.FirstOrDefault(x => x.Value.Velocity == velocity);
                return entry.Value != null ? entry.Value.Gesture : default(BeatAction.BeatType);
            }
        }

        public class ChannelData : TableLoader.GenericElement<int>
        {
            public int Id { get; set; }
            public string Type { get; set; }
        }

        public class ChannelDataCollection : TableLoader.GenericTable<int, ChannelData>
        {
            public int GetChannelByType(string type)
            {
                var entry = Table.FirstOrDefault(x => x.Value.Type == type);
                return entry.Value != null ? entry.Value.Id : 0;
            }
        }

        public LoadedData Load(SequencerComponent sequencer, string midiFilePath)
        {
            Dictionary<string, Gameplay.Player> players = new Dictionary<string, Gameplay.Player>();
            var defaultPlayer = new Gameplay.Player("player");
            DancerInfo defaultDancer = charactersComponent.GetBuiltDancer(charactersComponent.DancersData.First().Id, null);
            defaultPlayer.DancerInfo = defaultDancer;
            players["player"] = defaultPlayer;
            return Load(sequencer, midiFilePath, players);
        }

        public LoadedData Load(SequencerComponent sequencer, string midiFilePath, Dictionary<string , Gameplay.Player> players)
        {
            if(noteToBeatCollection == null)
                LoadTables();

            LoadMidi(midiFilePath);

            LoadedData data = new LoadedData();
            int channelId = GetChannelIdForType("Difficulty_Easy");
            data.Animations = LoadAnimations();
            data.Switches = LoadSwitchEvents();
            if (data.Animations.Count > 0)
            {
                data.BeatPatterns = LoadBeatMap(sequencer, channelId, data.Animations, players);
            }

            return data;
        }

        private void LoadMidi(string midiFilePath)
        {
            currentMidiFile = MidiFile.Read(midiFilePath);
            tempoMapManager = new TempoMapManager(currentMidiFile.TimeDivision, TrackChunkUtilities.GetTrackChunks(currentMidiFile).Select(c => c.Events));
        }

        private List<BeatPattern> LoadBeatMap(SequencerComponent sequencer, int channelId, List<BeatAnimation> animations, Dictionary<string, Gameplay.Player> players)
        {
            if(charactersComponent == null)
                charactersComponent = World.SceneComponents.GetComponent<CharactersComponent>();
        
            List<BeatPattern> beatPatterns = new List<BeatPattern>();
            List<Note> notes = currentMidiFile.GetNotes().Where(x => x.Channel == channelId).ToList();

            int currentAnimation = 0;
            BeatAnimation animation = animations.Count > 0 ? animations[currentAnimation] : null;
            BeatAnimation previousAnimation = null;
            int animationId = animation != null? animation.AnimationId : -1;

            if (notes.Count > 0)
            {
                // For each note
                foreach (Note note in notes)
                {
                    Time time = GetNoteTime(note);

                    
                    
                    if (animation != null && (currentAnimation + 1 < animations.Count))
                    {
                        var newAnimation = animations[currentAnimation+1];
                        while (newAnimation != null && (newAnimation.Time <= time))
                        {
                            previousAnimation = animation;
                            animation = newAnimation;
                            animationId = animation.AnimationId;
                            currentAnimation++;
                            newAnimation = currentAnimation + 1 < animations.Count ? animations[currentAnimation + 1] : null;
                        }

                    }

                    animation = animations[currentAnimation];
                    animationId = animation.AnimationId;
                    var notebpm = GetBPM(note);
                    int choreoBeatId = choreographyComponent.GetChoregraphyBeatId(animation.Time.Milliseconds, time.Milliseconds, notebpm);

                    if (choreoBeatId == 0 && previousAnimation != null)
                    {
                        animation = previousAnimation;
                        animationId = animation.AnimationId;
                        choreoBeatId = choreographyComponent.GetChoregraphyBeatId(animation.Time.Milliseconds, time.Milliseconds, notebpm);
                    }

                    foreach (var pitem in players)
                    {
                        BeatPattern beatPattern = new BeatPattern(beatPatterns.Count.ToString());
                        
                        beatPattern.Sequencer = sequencer;


                        Game.Gameplay.Choreography.ChoreographyMoveData choreographyMove = choreographyComponent.GetChoreographyMove(pitem.Value.DancerData.DanceStyle,animationId);
                        if (choreographyMove == null)
                        {
                            continue;
                        }
                        Game.Gameplay.Choreography.ChoreographyMoveVariationData choreographyBeatData = choreographyComponent.GetVariation(choreographyMove, animation.MoveVariationId);
                        if (choreographyBeatData == null)
                        {
                            continue;
                        }

                        Game.Gameplay.Choreography.ChoreographyBeatData beatData = choreographyComponent.GetChoreographyBeat(choreographyBeatData, choreoBeatId);
                        if (beatData == null || string.IsNullOrEmpty(beatData.BoneId))
                        {
                            continue;
                        }

                        // create beat and add to pattern
                        var beatAction = CreateBeatActionFromNote(time, beatData, notebpm, animation, pitem.Value);

                        beatPattern.AddAction(beatAction);
                        beatPatterns.Add(beatPattern);

                    }
                }
            }

            return beatPatterns;
        }

        private BeatAction CreateBeatActionFromNote(Time time, Game.Gameplay.Choreography.ChoreographyBeatData beatData, int bpm, BeatAnimation animation, Gameplay.Player player )
        {
            BeatAction beatAction = null;
            float timefor1BPM = 60000f / bpm;
            List<BeatActionResult> possibleResults = BeatActionResult.DefaultResults;
            if (charactersComponent != null )
                possibleResults = charactersComponent.GetPossibleResultsForPlayer(player.DancerData.Id, player.Profile);

            switch (beatData.Type)
            {
                case BeatAction.BeatType.HIT:
                    beatAction = new BeatHit(time, possibleResults);
                    break;
                case BeatAction.BeatType.HOLD:
                    beatAction = new BeatHold(time, possibleResults, beatData.Param * timefor1BPM);
                    break;
                case BeatAction.BeatType.SWIPE:
                    var angle = beatData.Param;
                    if (animation.IsMirror)
                    {
                        angle = MirrorAngle(beatData.Param);
                    }

                    beatAction = new BeatSwipe(time, possibleResults, -angle);
                    break;
            }
        
            beatAction.Animation = animation;
            beatAction.AnimationBone.Id = beatData.BoneId;

            beatAction.BPM = bpm;

            beatAction.PlayerId = player.Id;
            beatAction.DanceStyle = player.DancerData.DanceStyle;
            if(gameplaySettings.UseRangesAsPercentages)
            {
                beatAction.BeatLengthTimeMs = timefor1BPM;
            }
            return beatAction;
        }

        private BeatAction.BeatType GetBeatType(Note note)
        {
            return gestureInfoCollection.GetGesture(note.Velocity);
        }

        private string GetBeatId(Note note)
        {
            return noteToBeatCollection.GetBeatId(note.NoteNumber);
        }

        public int GetBPM(Note note = null)
        {
            var tempoLine = tempoMapManager.TempoMap.Tempo;
            if(note == null)
                return (int)tempoLine.AtTime(0).BeatsPerMinute;
            else
            {
                return (int)tempoLine.AtTime(note.Time).BeatsPerMinute;
            }

        }

        private List<BeatAnimation> LoadAnimations()
        {
    
            List<BeatAnimation> animations = new List<BeatAnimation>();

            int channelId = GetChannelIdForType("Animation");

            List<Note> notes = currentMidiFile.GetNotes().Where(x => x.Channel == channelId).ToList();
            if (notes.Count > 0)
            {
                foreach (Note note in notes)
                {

                    var isMirror = note.NoteNumber > 0;
                    var leadOut = (int)note.OffVelocity;

                    var anim = new BeatAnimation(GetNoteTime(note), (int)note.Velocity, isMirror, leadOut);
                    var animBpm = GetBPM(note);
                    anim.BPM = animBpm;
                    animations.Add(anim);
                }
            }
            return animations;
        }

        private float MirrorAngle(float angle)
        {
            var _angle = angle;

            // Compute mirror angle .. a bit fugly
            if (angle <= 90)
            {
                _angle = 90 + (90 - angle);
            }
            else if (angle < 180)
            {
                _angle = 90 - (angle - 90);
            }
            else if (angle < 270)
            {
                _angle = 270 + (270 - angle);
            }
            else
            {
                _angle = 270 - (angle - 270);
            }

            return _angle;
        }

        private List<BeatSwitch> LoadSwitchEvents()
        {
       
            List<BeatSwitch> animations = new List<BeatSwitch>();

            int channelId = GetChannelIdForType("Switching");

            List<Note> notes = currentMidiFile.GetNotes().Where(x => x.Channel == channelId).ToList();
            if (notes.Count > 0)
            {
                foreach (Note note in notes)
                {
                    BeatSwitch animation = new BeatSwitch(GetNoteTime(note));
                    var animBpm = GetBPM(note);
                    animation.BPM = animBpm;
                    animations.Add(animation);
                }
            }
            return animations;
        }

        private int GetChannelIdForType(string type)
        {
            return channelDataCollection.GetChannelByType(type) - 1;
        }

        private Time GetNoteTime(Note note)
        {
            var metric = TimeConverter.ConvertTo<MetricTimeSpan>(note.Time, tempoMapManager.TempoMap);
            return Time.FromMilliseconds(metric.TotalMicroseconds * 0.001f);
        }

        private TrackChunk GetMasterTrack()
        {
            TrackChunk masterTrack = null;

            // Find correct Master track 
            foreach (MidiChunk chunk in currentMidiFile.Chunks)
            {
                TrackChunk currentTrack = chunk as TrackChunk;
                NotesManager noteManager = new NotesManager(currentTrack.Events);

                if (noteManager.Notes.Count() > 0)
                    return currentTrack;
            }

            return masterTrack;
        }


        public float GetStartTimeScaleFromDefault(int BPM = 0)
        {
            var dbpm = BPM;
            if(dbpm <= 0)
                dbpm = GetBPM();

            return DefaultBPM > 0 ? (float)dbpm / DefaultBPM : 1;
        }

        public static float GetTimeScaleFromDefault(int currentBPM)
        {
            return DefaultBPM > 0 ? (float)currentBPM / DefaultBPM : 1;
        }

        // returns anim scale
        public static float GetTimeScaleToDefault(int currentBPM)
        {
            return DefaultBPM > 0 ? (float)DefaultBPM / currentBPM : 1;
        }


        private string GetFormattedTime(Time time)
        {
            DateTime dt = new DateTime().AddMinutes(time.Minutes);
            return dt.ToString("mm:ss.fff");
        }
    }
}
#endif
