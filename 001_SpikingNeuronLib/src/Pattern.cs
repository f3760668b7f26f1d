//
// Pattern.cs defines the Pattern class, an ordered list of firing events.
//

using System;
using System.Collections.Generic;
using System.Linq;


namespace SpikingNeuronLib
{
	/// <summary>
	/// An ordered list of firing events, with an optional unique ID.
	/// </summary>
	public class Pattern
	{
		List<FiringEvent> _eventList;
		int _uniqueID;

		/// <summary>
		/// Creates a pattern from a list of firing events (kept in the given order).
		/// </summary>
		public Pattern(List<FiringEvent> eventList, int uniqueID)
		{
			_eventList = new List<FiringEvent>(eventList);
			_uniqueID = uniqueID;
		}

		public Pattern(List<FiringEvent> eventList)
			: this(eventList, -1)
		{
		}

		public Pattern(FiringEvent[] events)
			: this(new List<FiringEvent>(events))
		{
		}

		public Pattern(IEnumerable<FiringEvent> events)
			: this(new List<FiringEvent>(events))
		{
		}

		/// <summary>
		/// Creates a pattern from (time, neuron index) pairs.
		/// </summary>
		public Pattern(IEnumerable<Tuple<int, int>> events)
			: this(events.Select(e => new FiringEvent { Time = e.Item1, NeuronIndex = e.Item2, Label = EventLabel.Unspecified }).ToList())
		{
		}

		/// <summary>
		/// Creates a pattern from "time,neuron_index" pairs separated by '|'.
		/// </summary>
		public Pattern(string firingEvents)
			: this(ConvertFromString(firingEvents).EventList)
		{
		}

		/// <summary>
		/// Gets the firing events in the order given.
		/// </summary>
		public List<FiringEvent> EventList
		{
			get { return _eventList; }
		}

		/// <summary>
		/// Gets the set of neuron indices that fire in the pattern.
		/// </summary>
		public HashSet<int> PatternNeurons
		{
			get { return new HashSet<int>(_eventList.Select(e => e.NeuronIndex)); }
		}

		/// <summary>
		/// Gets the unique ID (-1 when none was given).
		/// </summary>
		public int UniqueID
		{
			get { return _uniqueID; }
		}

		/// <summary>
		/// Gets the number of firing events.
		/// </summary>
		public int Count
		{
			get { return _eventList.Count; }
		}

		/// <summary>
		/// Parses "time,neuron_index" pairs separated by '|'; an empty string gives an empty pattern.
		/// </summary>
		public static Pattern ConvertFromString(string firingEvents)
		{
			var events = new List<FiringEvent>();

			foreach (string item in firingEvents.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = item.Split(',');
				events.Add(new FiringEvent { Time = int.Parse(parts[0].Trim()), NeuronIndex = int.Parse(parts[1].Trim()), Label = EventLabel.Unspecified });
			}

			return new Pattern(events);
		}

		/// <summary>
		/// Writes the pattern as "time,neuron_index" pairs separated by '|'.
		/// </summary>
		public static string ConvertToString(Pattern pattern)
		{
			return string.Join("|", pattern.EventList.Select(e => string.Format("{0},{1}", e.Time, e.NeuronIndex)));
		}

		public override string ToString()
		{
			return ConvertToString(this);
		}
	}
}
