//
// MatchScannerMatch.cs holds the scanning loop of the MatchScanner class.
//

using System.Collections.Generic;


namespace SpikingNeuronLib
{
	public partial class MatchScanner
	{
		// mark each firing within a 1000 ms block in the raster, starting at the given column offset
		void FillSpikeRaster(List<FiringEvent> firings, int[,] spikeRaster, int offset)
		{
			foreach (FiringEvent fe in firings)
			{
				if (fe.Time >= 0 && fe.Time < 1000)
				{
					spikeRaster[fe.NeuronIndex, offset + fe.Time] = 1;
				}
			}
		}

		// the firings of a block: the in-memory data if any was added, else the file
		List<FiringEvent> GetBlock(int fileIndex)
		{
			return _dataDictionary != null ? _dataDictionary[fileIndex] : GetFirings(fileIndex);
		}

		/// <summary>
		/// Scans every data block (1000 ms each, in index order) with every template.
		/// </summary>
		/// <param name="tag">The tag reported with each match.</param>
		/// <returns>The number of matches found.</returns>
		public int Match(string tag)
		{
			InitScanner();

			_nMatches = 0;
			foreach (MatchTemplate template in Templates)
			{
				template.AddMatchHandler(HandleAggregatedMatch);
			}

			_offset = 0;
			CreateSpikeRaster(GetBlock(_fileIndices[0]));

			for (int i = 0; i < _fileIndices.Count; i++)
			{
				_readFileIndex = _fileIndices[i];

				if (ScanUpdate != null)
				{
					ScanUpdate(_readFileIndex, 0);
				}

				// load the following block into the other half (an empty one after the last block);
				// the offset then flips back to the half holding the current block
				CreateSpikeRaster(i + 1 < _fileIndices.Count ? GetBlock(_fileIndices[i + 1]) : new List<FiringEvent>());

				foreach (MatchTemplate template in Templates)
				{
					MatchOneTemplate(template, _offset, tag);
				}
			}

			return _nMatches;
		}
	}
}
