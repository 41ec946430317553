// Stand-in for Melanchall.DryWetMidi (Smf.Interaction): notes of a file, from NAudio.Midi's paired note
// on/off events.

using System.Collections.Generic;
using System.Linq;

namespace Melanchall.DryWetMidi.Smf.Interaction
{
	public class Note
	{
		/// <summary>
		/// 0 to 15 (NAudio numbers channels from 1).
		/// </summary>
		public byte Channel { get; set; }

		public byte NoteNumber { get; set; }

		public byte Velocity { get; set; }

		public byte OffVelocity { get; set; }

		/// <summary>
		/// Start in ticks.
		/// </summary>
		public long Time { get; set; }

		public long Length { get; set; }
	}

	public class NotesManager
	{
		public NotesManager(EventsCollection events)
		{
			Notes = events.Events.OfType<NAudio.Midi.NoteOnEvent>().Where(x => x.Velocity > 0).Select(x => new Note
			{
				Channel = (byte)(x.Channel - 1),
				NoteNumber = (byte)x.NoteNumber,
				Velocity = (byte)x.Velocity,
				OffVelocity = (byte)(x.OffEvent?.Velocity ?? 0),
				Time = x.AbsoluteTime,
				Length = x.OffEvent != null ? x.NoteLength : 0,
			}).ToList();
		}

		public IEnumerable<Note> Notes { get; }
	}

	public static class NotesManagingUtilities
	{
		/// <summary>
		/// The notes of every track, by start time.
		/// </summary>
		public static IEnumerable<Note> GetNotes(this MidiFile file)
		{
			return file.GetTrackChunks().SelectMany(x => new NotesManager(x.Events).Notes).OrderBy(x => x.Time).ToList();
		}
	}
}
