//
// Matching.cs defines the MatchTemplate class used to search firing time sequences
// for repeats of a specified firing pattern within a given temporal window (Jitter).
//

using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;


namespace SpikingNeuronLib
{
	/// <summary>
	/// For aggregated matches, provides notification of a match along with the full set of matching firing events.
	/// </summary>
	/// <param name="tag">The tag for the pattern.</param>
	/// <param name="templateID">The ID of the pattern template.</param>
	/// <param name="uniqueID">A unique ID for the pattern.</param>
	/// <param name="timeIndex">Index of the time of match.</param>
	/// <param name="matchCount">The number of firing events which match the pattern.</param>
	/// <param name="matchPattern">A string representing the matched firing events (using 1 and 0 for matching and non-matching respectively).</param>
	/// <param name="coincidentFiringEvents">An array of the firing events that matched the pattern.</param>
	public delegate void AggregatedMatchEventHandler(
		string tag,
		int templateID,
		int uniqueID,
		int timeIndex,
		int matchCount,
		string matchPattern,
		FiringEvent[] coincidentFiringEvents);
	

	/// <summary>
	/// Represents a pattern which can be used as a template for matching with data.
	/// </summary>
	public class MatchTemplate
	{
		/// <summary>
		/// Half-width of the timing tolerance in ms; each template event is looked for at its own
		/// time plus or minus this many ms.
		/// </summary>
		int _jitter = 0;
		/// <summary>
		/// Number of ms positions tried per event, always 2 * jitter + 1; also the size of the
		/// aggregator, so at most this many consecutive hits are grouped into one report.
		/// </summary>
		int _jitterRange = 1;
		int _offsetMin = 0;
		int _offsetMax = 0;
		int _timespan = 0;
		int _eventMatches = 0;
		int _matchThreshold = 0;
		int _templateID = -1;
		int _uniqueID = -1;

		Dictionary<FiringEvent, int[]> _ranges;
		List<FiringEvent> _firingEvents;
		bool[] _matchedEvents;

		/// <summary>
		/// Time index of the last step that passed the threshold; a later hit that is not exactly
		/// one step on from this starts a new group.
		/// </summary>
		int _previousTimeIndex = 0;
		int _aggregatorIndex = 0;
		
		/// <summary>
		/// Hits in the current run of consecutive time steps; only the first _aggregatorIndex
		/// entries are live.
		/// </summary>
		MatchIndex[] _matchAggregator;

		// optional handler for matched firing sequences
		AggregatedMatchEventHandler _matchHandler = null;

		// report the most significant match with the given tag
		void ReportMatch(string tag)
		{
			// Ties keep the earliest entry, because the comparison is strict. If every live entry
			// has a count of 0, entry 0 is reported.
			int matchCount = 0;
			int matchIndex = 0;
			for (int i = 0; i < _aggregatorIndex; i++)
			{
				if (_matchAggregator[i].MatchCount > matchCount)
				{
					matchCount = _matchAggregator[i].MatchCount;
					matchIndex = i;
				}
			}

			// find a match
			bool[] matchedEvents = _matchAggregator[matchIndex].MatchedEvents;
			// One character per template event, in template order. For example, events 0 and 2
			// matched out of 3 gives "101".
			StringBuilder sb = new StringBuilder(_firingEvents.Count);

			// count out matches
			FiringEvent[] coincidentFiringEvents = new FiringEvent[_matchAggregator[matchIndex].MatchCount];
			int fe = 0;
			for (int k = 0; k < _firingEvents.Count; k++)
			{
				if (matchedEvents[k])
				{
					sb.Append("1");
					coincidentFiringEvents[fe++] = _firingEvents[k];  // add matched firing event
				}
				else
				{
					sb.Append("0");
				}
			}

			// reset aggregation
			_aggregatorIndex = 0;
			// Resetting here means the next hit always begins a fresh group, whatever its time
			// index.
			_previousTimeIndex = 0;

			// raise the aggregated match event
			if (_matchHandler != null)
			{
				_matchHandler(tag, _templateID, _uniqueID, _matchAggregator[matchIndex].TimeIndex, _matchAggregator[matchIndex].MatchCount, sb.ToString(), coincidentFiringEvents);
			}
		}


		/// <summary>
		/// Gets or sets the template ID for the pattern.
		/// </summary>
		public int TemplateID
		{
			get { return _templateID; }
			set { _templateID = value; }
		}

		/// <summary>
		/// Gets or sets the unique ID for the pattern.
		/// </summary>
		public int UniqueID
		{
			get { return _uniqueID; }
			set { _uniqueID = value; }
		}

		/// <summary>
		/// Gets the number of data points (ms) used to compare each firing with the pattern.
		/// </summary>
		public int WindowSize
		{
			get { return _jitterRange; }
		}

		/// <summary>
		/// Gets the timespan of the template pattern.
		/// </summary>
		public int Timespan
		{
			get { return _timespan; }
		}

		/// <summary>
		/// Gets the data ranges associated with each firing event.
		/// </summary>
		public Dictionary<FiringEvent, int[]> TemplateRanges
		{
			get { return _ranges; }
		}

		/// <summary>
		/// Gets the template pattern.
		/// </summary>
		public Pattern Template
		{
			get { return new Pattern(_firingEvents); }
		}
		
		/// <summary>
		/// Creates a Match instance.
		/// </summary>
		/// <param name="templateID">A template ID. Each new template should be registered with an ID.</param>
		/// <param name="pattern">A Pattern instance which encapsulates the firing sequence to match.</param>
		/// <param name="jitter">The jitter window (deviation in ms) for each firing.</param>
		/// <param name="matchThreshold">The total number of matched firings required for a match.</param>
		public MatchTemplate(int templateID, Pattern pattern, int jitter, int matchThreshold)
		{
			_matchThreshold = matchThreshold;
			_templateID = templateID;
			_uniqueID = pattern.UniqueID;

			_jitter = jitter;
			_firingEvents = pattern.EventList;
			_matchedEvents = new bool[_firingEvents.Count];

			// The extremes start at the opposite limits so that the first event sets both. With no
			// events they stay at those limits and the later arithmetic overflows.
			_offsetMin = int.MaxValue;
			_offsetMax = int.MinValue;

			for (int e = 0; e < _firingEvents.Count; e++)
			{
				FiringEvent fe = _firingEvents[e];
				int ft = fe.Time;

				if (ft < _offsetMin) { _offsetMin = ft; }
				if (ft > _offsetMax) { _offsetMax = ft; }
			}

			// Shifts the earliest time back by the jitter so the lowest probed position is 0. The
			// +1 on the maximum makes it an exclusive bound.
			_offsetMin -= jitter;
			_offsetMax += 1;

			// timespan is the timespan of the template
			_timespan = _jitter - _offsetMin + _offsetMax;

			// pre-compute the set of jitter ranges for each firing event
			_jitterRange = _jitter * 2 + 1;
			_ranges = new Dictionary<FiringEvent, int[]>();

			for (int t = 0; t < _firingEvents.Count; t++)
			{
				FiringEvent fe = _firingEvents[t];
				int ft = fe.Time;
				int[] range = new int[_jitterRange];

				for (int k = -_jitter, m = 0; k <= _jitter; k++, m++)
				{
					// The position is relative to the shifted minimum, so it runs from 0 upward.
					// For example, time 5 with jitter 2 and offsetMin 3 gives 0..4.
					range[m] = k + ft - _offsetMin;
				}

				// Keyed by FiringEvent value, so duplicate events in the pattern share one entry
				// and the last one written wins.
				_ranges[_firingEvents[t]] = range;
			}

			// allocate the aggregator
			_matchAggregator = new MatchIndex[_jitterRange];
			_aggregatorIndex = 0;
			_previousTimeIndex = 0;
		}


		/// <summary>
		/// Update the match counter for the given data raster and time index.  This should be called successively for each data time-step.
		/// </summary>
		/// <param name="tag">The tag for pattern matching.</param>
		/// <param name="spikeRaster">The spike data for the neural network. It should be represented as a 2D array of {neurons x 2000 ms} and presented in blocks of 1000 ms on successive calls : see MatchScanner.</param>
		/// <param name="rasterIndex">The current time index (ms) into the spike raster.</param>
		/// <param name="timeIndex">The raw time index (ms) so the candidate matches can be cross-referenced with the raw data.</param>
		public void Match(string tag, int[,] spikeRaster, int rasterIndex, int timeIndex)
		{
			_eventMatches = 0;

			// check each event of the template
			for (int n = 0; n < _firingEvents.Count; n++)
			{
				_matchedEvents[n] = false;
				FiringEvent fe = _firingEvents[n];
				// get the sample ranges for the firing backwards or negative (i.e. look for this firing in the past as well)
				int[] range = _ranges[fe];

				// get the acceptable range of this event
				for (int r = 0; r < range.Length; r++)
				{
					// The modulo wraps the read into the two-block raster of 2000 ms. This lets a
					// match that starts late in one block read the following block, which sits in
					// the other half.
					if (spikeRaster[fe.NeuronIndex, (range[r] + rasterIndex)%2000] != 0)
					{
						_eventMatches++;
						_matchedEvents[n] = true;
						// Any single spike inside the window counts once; the earliest-probed
						// position wins.
						break;  // found matching event - no need to check more recent ones
					}
				}
			}

			// Strict comparison: the match count must exceed the threshold. An exact match over N
			// events therefore needs a threshold of N - 1.
			if (_eventMatches > _matchThreshold)
			{
				// a gap since the previous match ends the current aggregation
				if (_aggregatorIndex != 0 && _previousTimeIndex + 1 != timeIndex)
				{
					// report previous matches
					ReportMatch(tag);
				}

				// then aggregate the match data
				_matchAggregator[_aggregatorIndex] = new MatchIndex(timeIndex, _eventMatches, (bool[])_matchedEvents.Clone());
				_aggregatorIndex++;

				// Reporting once jitterRange consecutive hits have been collected keeps the
				// aggregator from overflowing.
				if (_aggregatorIndex == _jitterRange)
				{
					// the aggregation cycle is complete so report
					ReportMatch(tag);
				}

				_previousTimeIndex = timeIndex;
			}
		}

		/// <summary>
		/// Signal end of data block.  Flush pending matches into a match event.
		/// </summary>
		/// <param name="tag">The tag for the pattern.</param>
		public void AggregationFlush(string tag)
		{
			// Reports nothing when no hit is pending, so this is safe to call at the end of every
			// block.
			if (_aggregatorIndex > 0)
			{
				ReportMatch(tag);
			}
		}
		
		/// <summary>
		/// Converts the template to a string representation (passes the pattern to Pattern.ConvertToString()).
		/// </summary>
		/// <returns>The template in string form.</returns>
		public override string ToString()
		{
			return Pattern.ConvertToString(new Pattern(_firingEvents));
		}

		/// <summary>
		/// Returns the template firing events as an array.
		/// </summary>
		/// <returns>Array of the template firing events (using 2D: { { time , neuron } , ... }).</returns>
		public int[][] GetFiringsArray()
		{
			int[][] firings = new int[_firingEvents.Count][];

			for (int f = 0; f < _firingEvents.Count; f++)
			{
				FiringEvent fe = _firingEvents[f];
				firings[f] = new int[] { fe.Time, fe.NeuronIndex };
			}

			return firings;
		}

		/// <summary>
		/// Returns the window of offsets which will be checked for a match at the time of each new firing event.
		/// </summary>
		/// <param name="firingEvent">The firing event pattern which has been matched.</param>
		/// <returns>Array of time (ms) data points to check a firing event against.</returns>
		public int[] GetRange(FiringEvent firingEvent)
		{
			return _ranges[firingEvent];
		}

		/// <summary>
		/// Compares the template with a spike raster at the given time offset (ms).
		/// </summary>
		/// <param name="spikeRaster">The spike data as a 2D array of {neurons x ms}.</param>
		/// <param name="offset">The time offset (ms) of the template window in the raster.</param>
		/// <returns>One row per template event: the neuron, then one column per ms of the timespan.</returns>
		public MatchRaster GetMatch(int[,] spikeRaster, int offset)
		{
			int[][] dataMatch = new int[_firingEvents.Count][];
			int[][] templateMatch = new int[_firingEvents.Count][];

			for (int e = 0; e < _firingEvents.Count; e++)
			{
				FiringEvent fe = _firingEvents[e];
				dataMatch[e] = new int[1 + _timespan];
				templateMatch[e] = new int[1 + _timespan];
				dataMatch[e][0] = fe.NeuronIndex;
				templateMatch[e][0] = fe.NeuronIndex;

				foreach (int p in _ranges[fe])
				{
					templateMatch[e][1 + p] = 1;
				}

				for (int p = 0; p < _timespan; p++)
				{
					dataMatch[e][1 + p] = spikeRaster[fe.NeuronIndex, offset + p];
				}
			}

			return new MatchRaster(dataMatch, templateMatch);
		}

		/// <summary>
		/// Add a callback handler for match reporting during a scanning operation.
		/// </summary>
		/// <param name="matchHandler">The event handler function.</param>
		public void AddMatchHandler(AggregatedMatchEventHandler matchHandler)
		{
			_matchHandler = matchHandler;
		}
	}
}
