// Stand-in for Melanchall.DryWetMidi (Smf.Interaction): the tempo map of a file (set-tempo events of
// every track; 120 BPM until the first) and the conversion of tick times to metric time.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Melanchall.DryWetMidi.Smf.Interaction
{
	public class Tempo
	{
		public static readonly Tempo Default = new Tempo(500000);

		public Tempo(long microsecondsPerQuarterNote)
		{
			MicrosecondsPerQuarterNote = microsecondsPerQuarterNote;
		}

		public long MicrosecondsPerQuarterNote { get; }

		public double BeatsPerMinute => 60000000.0 / MicrosecondsPerQuarterNote;
	}

	/// <summary>
	/// A value that changes at given times, keeping its default before the first change.
	/// </summary>
	public class ValueLine<TValue>
	{
		private readonly TValue defaultValue;

		internal ValueLine(TValue defaultValue, IEnumerable<KeyValuePair<long, TValue>> changes)
		{
			this.defaultValue = defaultValue;
			Changes = changes.OrderBy(x => x.Key).ToList();
		}

		internal List<KeyValuePair<long, TValue>> Changes { get; }

		public TValue AtTime(long time)
		{
			TValue value = defaultValue;
			foreach (KeyValuePair<long, TValue> change in Changes.TakeWhile(x => x.Key <= time))
			{
				value = change.Value;
			}
			return value;
		}
	}

	public class TempoMap
	{
		internal TempoMap(TimeDivision timeDivision, ValueLine<Tempo> tempo)
		{
			TimeDivision = timeDivision;
			Tempo = tempo;
		}

		public TimeDivision TimeDivision { get; }

		public ValueLine<Tempo> Tempo { get; }
	}

	public class TempoMapManager
	{
		public TempoMapManager(TimeDivision timeDivision, IEnumerable<EventsCollection> eventsCollections)
		{
			IEnumerable<KeyValuePair<long, Tempo>> changes = eventsCollections.SelectMany(x => x.Events).OfType<NAudio.Midi.TempoEvent>()
				.Select(x => new KeyValuePair<long, Tempo>(x.AbsoluteTime, new Tempo(x.MicrosecondsPerQuarterNote)));
			TempoMap = new TempoMap(timeDivision, new ValueLine<Tempo>(Interaction.Tempo.Default, changes));
		}

		public TempoMap TempoMap { get; }
	}

	public interface ITimeSpan
	{
	}

	public class MetricTimeSpan : ITimeSpan
	{
		public MetricTimeSpan(long totalMicroseconds)
		{
			TotalMicroseconds = totalMicroseconds;
		}

		public long TotalMicroseconds { get; }
	}

	public static class TimeConverter
	{
		/// <summary>
		/// A time in ticks as a time span of the given kind (metric only), through the map's tempo
		/// changes.
		/// </summary>
		public static TTimeSpan ConvertTo<TTimeSpan>(long time, TempoMap tempoMap) where TTimeSpan : ITimeSpan
		{
			if (typeof(TTimeSpan) != typeof(MetricTimeSpan))
				throw new NotSupportedException($"Conversion to {typeof(TTimeSpan).Name} is not supported.");

			double ticksPerQuarterNote = ((TicksPerQuarterNoteTimeDivision)tempoMap.TimeDivision).TicksPerQuarterNote;
			double microseconds = 0;
			long from = 0;
			Tempo tempo = Tempo.Default;
			foreach (KeyValuePair<long, Tempo> change in tempoMap.Tempo.Changes.TakeWhile(x => x.Key < time))
			{
				microseconds += (change.Key - from) * tempo.MicrosecondsPerQuarterNote / ticksPerQuarterNote;
				from = change.Key;
				tempo = change.Value;
			}
			microseconds += (time - from) * tempo.MicrosecondsPerQuarterNote / ticksPerQuarterNote;
			return (TTimeSpan)(ITimeSpan)new MetricTimeSpan((long)Math.Round(microseconds));
		}
	}
}
