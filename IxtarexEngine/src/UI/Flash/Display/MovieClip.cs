using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Filters;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// A sprite with a timeline. Built from a MovieClipDefinition, each frame applies its
    /// placements (objects placed, moved or removed by depth); while playing, the timeline moves
    /// one frame per FrameTime of the file and loops. A frame script runs when its frame is
    /// entered. Without a definition the clip has a single frame.
    /// </summary>
    public class MovieClip : Sprite
    {
        /// <summary>
        /// A frame script that stops the clip on its frame.
        /// </summary>
        public static readonly FrameScript StopScript = (movie) => movie.Stop();

        MovieClipDefinition definition;
        int currentFrame;
        bool playing = true;
        TimeSpan frameTimeAccumulator;
        Dictionary<int, FrameScript> frameScripts = new Dictionary<int, FrameScript>();
        SortedDictionary<int, DisplayObject> placed = new SortedDictionary<int, DisplayObject>();

        public MovieClip()
        {
        }

        internal void SetDefinition(MovieClipDefinition definition)
        {
            this.definition = definition;
            ID = definition.ID;
            currentFrame = -1;
            GoToFrame(0);
            UpdateNeedsAdvance();
        }

        public int CurrentFrame
        {
            get { return System.Math.Max(currentFrame, 0); }
        }

        public int TotalFrames
        {
            get { return definition != null ? System.Math.Max(definition.Playlist.Length, 1) : 1; }
        }

        public bool IsPlaying
        {
            get { return playing; }
        }

        /// <summary>
        /// The last label at or before the current frame, or null.
        /// </summary>
        public string CurrentLabel
        {
            get
            {
                string label = null;
                if (definition != null)
                {
                    foreach (FrameLabel frameLabel in definition.Labels)
                    {
                        if (frameLabel.frame <= CurrentFrame)
                            label = frameLabel.label;
                    }
                }
                return label;
            }
        }

        /// <summary>
        /// The frame of the label, or -1 when the timeline has no such label.
        /// </summary>
        public int GetFrameIndex(string label)
        {
            if (definition != null)
            {
                foreach (FrameLabel frameLabel in definition.Labels)
                {
                    if (frameLabel.label == label)
                        return frameLabel.frame;
                }
            }
            return -1;
        }

        public void Play()
        {
            playing = true;
            UpdateNeedsAdvance();
        }

        public void Stop()
        {
            playing = false;
            UpdateNeedsAdvance();
        }

        public void GotoAndPlay(int frame)
        {
            GoToFrame(frame);
            Play();
        }

        public void GotoAndPlay(string label)
        {
            GotoAndPlay(GetFrameIndex(label));
        }

        public void GotoAndStop(int frame)
        {
            Stop();
            GoToFrame(frame);
        }

        public void GotoAndStop(string label)
        {
            GotoAndStop(GetFrameIndex(label));
        }

        public void NextFrame()
        {
            GotoAndStop((CurrentFrame + 1) % TotalFrames);
        }

        /// <summary>
        /// A script set on a frame replaces the one it had.
        /// </summary>
        public void AddFrameScript(int frame, FrameScript script)
        {
            frameScripts[frame] = script;
        }

        public void AddFrameScript(string label, FrameScript script)
        {
            AddFrameScript(GetFrameIndex(label), script);
        }

        public override void Advance(ref TimeSpan dt)
        {
            if (!playing || definition == null)
                return;

            frameTimeAccumulator += dt;
            TimeSpan frameTime = definition.File.FrameTime;
            while (playing && frameTimeAccumulator >= frameTime)
            {
                frameTimeAccumulator -= frameTime;
                GoToFrame((CurrentFrame + 1) % TotalFrames);
            }
        }

        void UpdateNeedsAdvance()
        {
            NeedsAdvance = playing && TotalFrames > 1;
        }

        /// <summary>
        /// Going back replays the timeline from its first frame, so the placements are those of
        /// the frame reached. An unknown frame (-1) is ignored.
        /// </summary>
        void GoToFrame(int frame)
        {
            if (frame < 0 || frame >= TotalFrames || frame == currentFrame)
                return;

            if (definition != null)
            {
                if (frame < currentFrame)
                {
                    foreach (DisplayObject obj in placed.Values)
                        RemoveChild(obj);
                    placed.Clear();
                    currentFrame = -1;
                }

                for (int f = currentFrame + 1; f <= frame; f++)
                {
                    if (f < definition.Playlist.Length)
                        ApplyFrame(definition.Playlist[f]);
                }
            }

            currentFrame = frame;

            FrameScript script;
            if (frameScripts.TryGetValue(frame, out script))
                script(this);
        }

        void ApplyFrame(PlaylistData[] events)
        {
            foreach (PlaylistData e in events)
            {
                DisplayObject obj;
                placed.TryGetValue(e.depth, out obj);

                switch (e.eventType)
                {
                    case PlaylistData.EventType.PLACE:
                        if (obj != null)
                            RemoveChild(obj);

                        obj = definition.File.GetDefinition(e.characterID)?.CreateInstance();
                        if (obj == null)
                        {
                            placed.Remove(e.depth);
                            break;
                        }

                        obj.Name = e.name ?? "";
                        obj.Depth = e.depth;
                        obj.ClipDepth = e.clipDepth;
                        obj.AddedByPlaylist = true;
                        SetPlacement(obj, e);

                        placed[e.depth] = obj;
                        AddChildAt(obj, PlacedIndex(e.depth));
                        break;
                    case PlaylistData.EventType.MOVE:
                        if (obj != null)
                            SetPlacement(obj, e);
                        break;
                    case PlaylistData.EventType.REMOVE:
                        if (obj != null)
                        {
                            RemoveChild(obj);
                            placed.Remove(e.depth);
                        }
                        break;
                }
            }
        }

        void SetPlacement(DisplayObject obj, PlaylistData e)
        {
            obj.Matrix = e.matrix;
            obj.ColorTransform = e.colorTransform;
            obj.BlendMode = e.blendMode;

            if (e.filterCount > 0)
            {
                Filter[] filters = new Filter[e.filterCount];
                Array.Copy(definition.Filters, e.filterIndex, filters, 0, e.filterCount);
                obj.Filters = filters;
            }
        }

        /// <summary>
        /// Placed objects keep depth order among the children; others stay where they are.
        /// </summary>
        int PlacedIndex(int depth)
        {
            int index = NumChildren;
            foreach (KeyValuePair<int, DisplayObject> pair in placed)
            {
                if (pair.Key > depth && pair.Value.Parent == this)
                {
                    index = System.Math.Min(index, GetChildIndex(pair.Value));
                }
            }
            return index;
        }
    }
}
