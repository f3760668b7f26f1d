//
// MatchScanner.cs defines the MatchScanner class to search one or more firing time sequences
// for repeats of a specified firing pattern within a given spatial and temporal window (Jitter).
//

using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


namespace SpikingNeuronLib
{
	/// <summary>
	/// For a found match, provides notification of the match along with the full set of matching firing events.
	/// </summary>
	/// <param name="result">The match result.</param>
	public delegate void MatchedEventHandler(MatchResult result);


	/// <summary>
	/// Provides an finder for identifying and processing firing sequences which match a given pattern.
	/// </summary>
	public partial class MatchScanner
	{
		// an ordered list of source file indices for scanning in sequence (returns sequential file ID on temporal incrementation) :
		List<int> _fileIndices;

		// dictionary of source file paths (for loading raw firing event data) :
		private Dictionary<int, string> _filesDictionary;

		// lookup from file index to ordered sequence index
		Dictionary<int, int> _sequentialLookup;
		
		// a spike raster represented as two 1000 ms blocks, for cross-boundary matching :
		int[,] _spikeRaster;

		// cache to pre-store the firing-lists for speed of processing sequences which overlap into the next file :
		Dictionary<int, CacheData> _fileCache;

		// an alternative to using source files : store time & neuron data directly :
		Dictionary<int, List<FiringEvent>> _dataDictionary = null;   // key = element index, value = firing event data

		int _readFileIndex;   // the index of the file currently being processed

		int _writeFileIndex;  // the index to write new imported data to

		int _numberOfNeurons;  // number of neurons in a network (max in file if loading from files)

		int _jitter;  // number of ms

		int _offset;  // 0 or 1000 depending on the block of the raster to fill

		int _nMatches;  // number of matches found

		/// <summary>
		/// Triggered when a match is found during a scanning operation.
		/// </summary>
		public event MatchedEventHandler Matched;

		/// <summary>
		/// Triggered when the scanner is changing between datafiles.
		/// </summary>
		public event ScanUpdateEventHandler ScanUpdate;

		/// <summary>
		/// Templates to be used for pattern-matching.
		/// </summary>
		public List<MatchTemplate> Templates { get; set; }

		
		void Initialise(int numberOfNeurons, int jitter)
		{
			_fileIndices = null;
			_dataDictionary = null;
			_filesDictionary = null;

			_numberOfNeurons = numberOfNeurons;
			_jitter = jitter;

			Templates = new List<MatchTemplate>();

			Reset();
		}

		void InitScanner()
		{
			if (_dataDictionary != null)
			{
				// In-memory data takes priority; if both sources were added, the files are ignored
				// for scanning.
				_fileIndices = new List<int>(_dataDictionary.Keys);
			}
			else if (_filesDictionary != null)
			{
				_fileIndices = new List<int>(_filesDictionary.Keys);
			}
			else
			{
				throw new NoDataSourceException("No data source. Add files or add data before calling Match().");
			}

			// Scanning follows ascending index order, not the order in which the data was added.
			_fileIndices.Sort();

			_sequentialLookup = new Dictionary<int, int>();
			for (int i = 0; i < _fileIndices.Count; i++)
			{
				int fileIndex = _fileIndices[i];
				_sequentialLookup.Add(fileIndex, i);
			}
		}

		// process matching for one template
		void MatchOneTemplate(MatchTemplate pattern, int offset, string tag)
		{
			// Each call scans one 1000 ms block. The time index passed on is relative to the
			// block, while the raster index adds the half offset.
			for (int z = 0; z < 1000; z++)
			{
				pattern.Match(tag, _spikeRaster, z + offset, z);
			}

			// Flushing per block means a run of hits never carries across a block boundary into
			// the next report.
			pattern.AggregationFlush(tag);
		}

		// handler for aggregated match event triggers match notification
		void HandleAggregatedMatch(
			string tag,
			int templateID,
			int uniqueID,
			int timeIndex,
			int matchCount,
			string matchPattern,
			FiringEvent[] coincidentFiringEvents)
		{
			_nMatches++;

			// The match is attributed to the file being read when the handler fires.
			MatchResult result = new MatchResult(tag, templateID, uniqueID, _readFileIndex, timeIndex, matchCount, matchPattern, coincidentFiringEvents);

			if (Matched != null)
			{
				Matched(result);
			}
		}

		// reports on last accessed FiringEvents cache
		int GetLastAccess(int i)
		{
			return _fileCache[i].LastAccess;
		}

		// translate sequential file indices into actual file IDs
		int GetFileIndex(int currentFileIndex, int requiredOffset)
		{
			int boundaryIndex;

            // At the last file (moving forward) or the first file (moving back) there is no
            // neighbour, and -1 is returned.
            if (requiredOffset > 0)
			{
                boundaryIndex = _fileIndices.Count - 1;
            }
			else
			{
                boundaryIndex = 0;
            }

			int index;
            if (currentFileIndex != _fileIndices[boundaryIndex])
			{
                // Throws KeyNotFoundException if currentFileIndex was never registered.
                index = _fileIndices[_sequentialLookup[currentFileIndex] + requiredOffset];
			}
			else
			{
				index = -1;
			}
			
			return index;
		}

		// load the firing events (time and neuron pairs) from a datafile
		List<FiringEvent> GetEventData(string filePath)
		{
			List<FiringEvent> firings = new List<FiringEvent>(100000);
			// FiringEvent is copied into the list on Add, so one instance can be reused for every
			// line read.
			FiringEvent fe = new FiringEvent();

			try
			{
				using (StreamReader sr = File.OpenText(filePath))
				{
					while (sr.Peek() >= 0)
					{
						// white space at the end of the file (a last newline) holds no pair
						int? next = StreamIO.ScanStream<int>(sr);
						if (!next.HasValue)
						{
							break;
						}
						int time = next.Value;
						int neuronIndex = StreamIO.ScanStreamForType<int>(sr);

						// Pairs with a negative time are read but dropped.
						if (time >= 0)
						{
							fe.Time = time;
							fe.NeuronIndex = neuronIndex;
							fe.Label = EventLabel.Unspecified;
							firings.Add(fe);
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new FileIOException(string.Format("Error in opening or reading file {0}", filePath), e);
			}

			return firings;
		}

		// retrieve or load firings from file & add it to the cache if not there already
		List<FiringEvent> GetFirings(int fileIndex)
		{
			if (_fileCache == null) { _fileCache = new Dictionary<int, CacheData>(); }

			List<FiringEvent> firings;

			if (_fileCache.ContainsKey(fileIndex))
			{
				// match found in cache (updates last access time)
				firings = _fileCache[fileIndex].FiringData;
				// Ticks are truncated to int here, so the ordering used for eviction can wrap.
				_fileCache[fileIndex].LastAccess = (int)DateTime.Now.Ticks;
			}
			else
			{
				// not found in cache (so load it from file)
				string filePath = _filesDictionary[fileIndex];

				firings = GetEventData(filePath);

				// add to cache
				_fileCache[fileIndex] = new CacheData(firings, (int)DateTime.Now.Ticks);

				// remove old from cache if it's greater than 10 elements :
				if (_fileCache.Count > 10)
				{
					int[] cache = _fileCache.Keys.OrderBy(GetLastAccess).ToArray();
					_fileCache.Remove(cache[0]);
					_fileCache.Remove(cache[1]);
				}
			}
            
			return firings;
		}

		// generate a spike raster : {2000 x N} 2D array which consists of 2 x sequential 1000ms rasters to account for the
		// edge-case when a matching firing sequence overlaps the temporal boundary between 2 sequential 1000ms files.
		void CreateSpikeRaster(List<FiringEvent> firings)
		{
			// remove firings from the past
			ClearSpikeRaster(_offset);

			// fill raster with firings
			FillSpikeRaster(firings, _spikeRaster, _offset);

			// flip offset to other half of raster (so old data is over-written but data is also present from the later two seconds) :
			if (_offset == 0)
			{
				_offset = 1000;
			}
			else
			{
				_offset = 0;
			}
		}

		// clear the raster
		void ClearSpikeRaster(int offset)
		{
			for (int n = 0; n < _numberOfNeurons; n++)
			{
				for (int t = offset; t < offset + 1000; t++)
				{
					_spikeRaster[n, t] = 0;
				}
			}
		}


		/// <summary>
		/// Provides a complex of files which are to be scanned sequentially (i.e. concatenated temporally).
		/// </summary>
		/// <param name="filesDictionary">Dictionary of files to add to the scanner (one file contains a maximum batch of 100000 consecutive ms of data).</param>
		/// <param name="numberOfNeurons">The number of neurons in the network (specify the maximum number in the set of files if more than one).</param>
		/// <param name="jitter">The degree of 'jitter' (in ms) to apply to the matching</param>
		public MatchScanner(Dictionary<int, string> filesDictionary, int numberOfNeurons, int jitter)
		{
			Initialise(numberOfNeurons, jitter);

			_filesDictionary = filesDictionary;

			InitScanner();
		}

		/// <summary>
		/// Initialise a MatchScanner without any data. Use AddData() or AddFile() to supply some data before calling Match().
		/// </summary>
		/// <param name="numberOfNeurons">The number of neurons in the network (specify the maximum number in the set of files if more than one).</param>
		/// <param name="jitter">The degree of 'jitter' (in ms) to apply to the matching</param>
		public MatchScanner(int numberOfNeurons, int jitter)
		{
			Initialise(numberOfNeurons, jitter);
		}


		/// <summary>
		/// Restarts the scanning sequence.
		/// </summary>
		public void Reset()
		{
			// The data sources and templates stay; only the scan position starts again.
			_readFileIndex = -1;
			_writeFileIndex = -1;
			_spikeRaster = new int[_numberOfNeurons, 2000];
			_offset = 0;
		}

		/// <summary>
		/// Exports the raw data (clustered firings and associated neurons) in a simple format.
		/// </summary>
		/// <param name="filePath">File Path to save to.</param>
		/// <param name="fileIndex">File index of data in the dictionary to export.</param>
		public void SaveData(string filePath, int fileIndex)
		{
			using (StreamWriter sw = new StreamWriter(filePath))
			{
				foreach (FiringEvent fe in _dataDictionary[fileIndex])
				{
					sw.WriteLine(string.Format("{0} {1}", fe.Time, fe.NeuronIndex));
				}

				sw.Close();
			}
		}

		/// <summary>
		/// Exports the raw data (clustered firings and associated neurons) in a simple format.
		/// </summary>
		/// <param name="filePath">File Path to save to.</param>
		public void SaveData(string filePath)
		{
			using (StreamWriter sw = new StreamWriter(filePath))
			{
				List<int> fileIndices = new List<int>(_dataDictionary.Keys);
				fileIndices.Sort();
				int offset = 0;

				foreach (int fileIndex in fileIndices)
				{
					foreach (FiringEvent fe in _dataDictionary[fileIndex])
					{
						sw.WriteLine(string.Format("{0} {1}", fe.Time + offset, fe.NeuronIndex));
					}
					// Each data block is assumed to cover 1000 ms, so times are shifted by a block's
					// width per index. For example, the third block's t=5 is written as 2005.
					offset += 1000;
				}

				sw.Close();
			}
		}

		/// <summary>
		/// Use this function to add clustered firing event data before data processing.
		/// </summary>
		/// <param name="fileIndex">A unique index ID to allow cross-referencing with the actual file path in datafile terms.</param>
		/// <param name="data">The clustered firing event data to add to the scanner.</param>
		public void AddData(int fileIndex, List<FiringEvent> data)
		{
			if (_dataDictionary == null)
			{
				_dataDictionary = new Dictionary<int, List<FiringEvent>>();
			}

			// import this block of 1000 ms
			_dataDictionary.Add(fileIndex, data);
		}

		/// <summary>
		/// Use this function to add a datafile before data processing.
		/// </summary>
		/// <param name="fileIndex">A unique index ID to allow cross-referencing with the actual file path in datafile terms.</param>
		/// <param name="filePath">The path of a file containing simple clustered firing data (output from the FiringEventHandler) to add to the scanner.</param>
		public void AddFile(int fileIndex, string filePath)
		{
			if (_filesDictionary == null)
			{
				_filesDictionary = new Dictionary<int, string>();
			}

			// import file path
			_filesDictionary.Add(fileIndex, filePath);
		}

		/// <summary>
		/// Get the file path from the file index.
		/// </summary>
		/// <param name="fileIndex">A unique index ID allowing cross-referencing with the actual file path in datafile terms.</param>
		/// <returns>The path of the file.</returns>
		public string GetFilePath(int fileIndex)
		{
			return _filesDictionary[fileIndex];
		}

		/// <summary>
		/// Get the file ID of the next file to process in the sequence.
		/// </summary>
		/// <param name="currentFileIndex">A unique index ID to cross-reference with the actual file path in datafile terms.</param>
		/// <returns>The index of the next file to process.</returns>
		public int GetNextFileIndex(int currentFileIndex)
		{
			return GetFileIndex(currentFileIndex, 1);
		}

		/// <summary>
		/// Get the file ID of the previous file to process in the sequence.
		/// </summary>
		/// <param name="currentFileIndex">A unique index ID to cross-reference with the actual file path in datafile terms.</param>
		/// <returns>The index of the previous file to process.</returns>
		public int GetPreviousFileIndex(int currentFileIndex)
		{
			return GetFileIndex(currentFileIndex, -1);
		}

		/// <summary>
		/// Use this function to configure a matching template.
		/// </summary>
		/// <param name="firingsString">A string representing the clustered firing event data (t,n) events of the pattern to match.</param>
		/// <param name="matchThreshold">The integer event-match threshold.  For an 'exact' (100%) match this is equal to 1 - the number of events that comprise the pattern being matched.</param>
		/// <returns>The number of firing events in the template.</returns>
		public int AddTemplate(string firingsString, int matchThreshold)
		{
			Pattern pattern = Pattern.ConvertFromString(firingsString);

			if (pattern.Count != 0)
			{
				AddTemplate(pattern, matchThreshold);
			}

			return pattern.Count;
		}
		
		/// <summary>
		/// Use this function to configure a matching template.
		/// </summary>
		/// <param name="pattern">A Pattern instance which represents the clustered firing event (t,n) data of the pattern to match.</param>
		/// <param name="matchThreshold">The integer event-match threshold.  For an 'exact' (100%) match this is equal to 1 - the number of events that comprise the pattern being matched.</param>
		public void AddTemplate(Pattern pattern, int matchThreshold)
		{
			// The template ID is its position in Templates, which GetMatch relies on to look the
			// template up again.
			int templateNumber = Templates.Count;

			Templates.Add(new MatchTemplate(templateNumber, pattern, _jitter, matchThreshold));
		}

		/// <summary>
		/// Scans the raw data for matches to the indicated template and returns the matched data for closer inspection.
		/// </summary>
		/// <param name="templateID">The template ID.</param>
		/// <param name="fileIndex">The index of the file to look in.</param>
		/// <param name="offset">The time offset (ms) into the file.</param>
		/// <returns>Returns a template match data structure.</returns>
		public MatchRaster GetMatch(int templateID, int fileIndex, int offset)
		{
			int[,] spikeRaster;
			MatchTemplate template = Templates[templateID];
			List<FiringEvent> firingSource = GetBlock(fileIndex);

			// A single 1000 ms raster is used only when the template ends inside this file;
			// otherwise the next file is loaded into the second half.
			if (template.Timespan + offset < 1000)
			{
				spikeRaster = new int[_numberOfNeurons, 1000];
				FillSpikeRaster(firingSource, spikeRaster, 0);
			}
			else
			{
				spikeRaster = new int[_numberOfNeurons, 2000];
				FillSpikeRaster(firingSource, spikeRaster, 0);

				fileIndex = GetFileIndex(fileIndex, 1);

				// can't access the next file so throw a NoDataSourceException
				if (fileIndex < 0)
				{
					throw new NoDataSourceException("The pattern overlaps the following file. Add the following file before calling GetMatch().");
				}

				firingSource = GetBlock(fileIndex);
				FillSpikeRaster(firingSource, spikeRaster, 1000);
			}

			return template.GetMatch(spikeRaster, offset);
		}

		/// <summary>
		/// Scans the raw data for matches to the indicated template and returns the matched data for closer inspection.
		/// </summary>
		/// <param name="result">A match result instance to extract the relevant data locations from.</param>
		/// <returns>Returns a template match data structure.</returns>
		public MatchRaster GetMatch(MatchResult result)
		{
			return GetMatch(result.TemplateID, result.Index, result.Offset);
		}

		/// <summary>
		/// Scores a match to quantify the similarity between a firing match and the matched template.
		/// </summary>
		/// <param name="match">A match data structure.</param>
		/// <returns>An integer estimate of the similarity between the MatchRaster and the template.</returns>
		public int ScoreMatch(MatchRaster match)
		{
			int score = 0;

			// column 0 of each row holds the neuron id data
			int[][] data = match.DataMatch;
			int[][] template = match.TemplateMatch;

			// the neuron ids of the data and the template should be identical
			for (int r = 0; r < data.Length; r++)
			{
				// The neuron column must agree row by row; this is checked only in debug builds.
				Debug.Assert(data[r][0] == template[r][0]);

				for (int c = 1; c < data[r].Length; c++)
				{
					// The score counts cells where both the data and the template hold 1; column 0
					// holds the neuron ID and is skipped.
					if (data[r][c] == 1 && template[r][c] == 1)
					{
						score += 1;
					}
				}
			}

			return score;
		}
	}
}
