// Stand-in for Melanchall.DryWetMidi (Smf): a standard MIDI file, read by NAudio.Midi.

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtarex.Engine;

namespace Melanchall.DryWetMidi.Smf
{
	public class MidiFile
	{
		public TimeDivision TimeDivision { get; private set; }

		public List<MidiChunk> Chunks { get; } = new List<MidiChunk>();

		/// <summary>
		/// Reads a file by its path relative to the game's data folders (a rooted path is kept).
		/// </summary>
		public static MidiFile Read(string filePath)
		{
			NAudio.Midi.MidiFile file;
			using (Stream stream = GlfStream.OpenRead(filePath))
			{
				file = new NAudio.Midi.MidiFile(stream, false);
			}
			MidiFile midiFile = new MidiFile();
			midiFile.TimeDivision = new TicksPerQuarterNoteTimeDivision((short)file.DeltaTicksPerQuarterNote);
			for (int track = 0; track < file.Tracks; track++)
			{
				midiFile.Chunks.Add(new TrackChunk(new EventsCollection(file.Events[track].ToList())));
			}
			return midiFile;
		}
	}

	public abstract class TimeDivision
	{
	}

	public class TicksPerQuarterNoteTimeDivision : TimeDivision
	{
		public TicksPerQuarterNoteTimeDivision(short ticksPerQuarterNote)
		{
			TicksPerQuarterNote = ticksPerQuarterNote;
		}

		public short TicksPerQuarterNote { get; }
	}

	public abstract class MidiChunk
	{
	}

	public class TrackChunk : MidiChunk
	{
		public TrackChunk(EventsCollection events)
		{
			Events = events;
		}

		public EventsCollection Events { get; }
	}

	/// <summary>
	/// The events of one track, with absolute times in ticks.
	/// </summary>
	public class EventsCollection
	{
		internal EventsCollection(List<NAudio.Midi.MidiEvent> events)
		{
			Events = events;
		}

		internal List<NAudio.Midi.MidiEvent> Events { get; }
	}

	public static class TrackChunkUtilities
	{
		public static IEnumerable<TrackChunk> GetTrackChunks(this MidiFile file)
		{
			return file.Chunks.OfType<TrackChunk>();
		}
	}
}
