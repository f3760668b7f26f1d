/*
 * Tests the pattern scanner by building three blocks of firing events with a three-neuron pattern
 * planted in them, then feeding the blocks to a scanner either directly or through temporary text
 * files of "time neuron" lines. Scan registers the template and subscribes to the scanner's
 * events. AssertPlantedMatches holds the in-memory and file-backed scanners to the same expected
 * results. Further checks cover the raster a match is cut into, its score, neighbouring-block
 * lookup, saving, Reset, and a single template raster built by hand.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SpikingNeuronLib;
using Xunit;

namespace SpikingTests
{
    public class MatchingTests
    {
        // three blocks: the pattern "0,1|3,2|7,3" at 200 in block 10, and from 995 in block 11 on
        // across the boundary into block 12; neuron 5 fires every 50 ms throughout
        static Dictionary<int, List<FiringEvent>> Blocks()
        {
            var blocks = new Dictionary<int, List<FiringEvent>>();
            // Keys go in out of order, so the later check that ScanUpdate reports 10, 11, 12 shows
            // that blocks are visited by index, not by insertion.
            foreach (int index in new[] { 12, 10, 11 })
            {
                // Background firings at 25, 75, …, 975; neuron 5 is not in the template, so these
                // must not disturb the matches.
                blocks[index] = Enumerable.Range(0, 20).Select(i => new FiringEvent { Time = i * 50 + 25, NeuronIndex = 5 }).ToList();
            }
            blocks[10].AddRange(new[] { new FiringEvent { Time = 200, NeuronIndex = 1 }, new FiringEvent { Time = 203, NeuronIndex = 2 }, new FiringEvent { Time = 207, NeuronIndex = 3 } });
            // Block 11 holds the first two firings at 995 and 998. The third, due at 1002, is
            // placed at time 2 of block 12, so a match here has to span the block boundary.
            blocks[11].AddRange(new[] { new FiringEvent { Time = 995, NeuronIndex = 1 }, new FiringEvent { Time = 998, NeuronIndex = 2 } });
            blocks[12].Add(new FiringEvent { Time = 2, NeuronIndex = 3 });
            return blocks;
        }

        /// <summary>
        /// The handlers stay attached after this returns, which is why the Reset test can reuse the
        /// same results list and see it refilled.
        /// </summary>
        static List<MatchResult> Scan(MatchScanner scanner, List<int> updates)
        {
            var results = new List<MatchResult>();
            scanner.Matched += result => results.Add(result);
            scanner.ScanUpdate += (index, offset) => updates.Add(index);
            Assert.Equal(3, scanner.AddTemplate("0,1|3,2|7,3", 2));
            Assert.Equal(2, scanner.Match("tag"));
            return results;
        }

        static void AssertPlantedMatches(List<MatchResult> results)
        {
            Assert.Equal(new[] { 10, 11 }, results.Select(r => r.Index));
            // Each reported offset is 2 before the first planted firing: 200 gives 198 and 995
            // gives 993.
            Assert.Equal(new[] { 198, 993 }, results.Select(r => r.Offset));
            Assert.All(results, r => Assert.Equal(3, r.MatchCount));
            Assert.All(results, r => Assert.Equal("111", r.MatchPattern));
            Assert.All(results, r => Assert.Equal("tag", r.Tag));
            // The boundary-spanning match still gathers all three firings, including the one
            // stored in block 12.
            Assert.Equal(new[] { 1, 2, 3 }, results[1].CoincidentFiringEvents.Select(e => e.NeuronIndex));
        }

        [Fact]
        public void ScannerFindsPlantedPatternInMemoryBlocks()
        {
            var scanner = new MatchScanner(6, 1);
            foreach (var block in Blocks())
            {
                scanner.AddData(block.Key, block.Value);
            }
            var updates = new List<int>();

            List<MatchResult> results = Scan(scanner, updates);
            AssertPlantedMatches(results);
            Assert.Equal(new[] { 10, 11, 12 }, updates);
            Assert.Equal(3, scanner.ScoreMatch(scanner.GetMatch(results[1])));
            Assert.Equal(11, scanner.GetNextFileIndex(10));
            Assert.Equal(-1, scanner.GetNextFileIndex(12));
            Assert.Equal(11, scanner.GetPreviousFileIndex(12));
            Assert.Equal(-1, scanner.GetPreviousFileIndex(10));

            string all = Path.GetTempFileName(), one = Path.GetTempFileName();
            scanner.SaveData(all);
            scanner.SaveData(one, 12);
            // Block 12's appended neuron-3 event at local time 2 is written last as 2002, which is
            // 2 plus two blocks of 1000 counted from block 10. Saving a single block keeps local
            // times (25, 75).
            Assert.Equal("2002 3", File.ReadAllLines(all).Last());
            Assert.Equal(new[] { "25 5", "75 5" }, File.ReadAllLines(one).Take(2));
        }

        [Fact]
        public void ScannerFindsPlantedPatternInFilesAndScoresItsMatches()
        {
            var files = new Dictionary<int, string>();
            foreach (var block in Blocks())
            {
                files[block.Key] = Path.GetTempFileName();
                File.WriteAllLines(files[block.Key], block.Value.Select(e => e.Time + " " + e.NeuronIndex));
            }
            var scanner = new MatchScanner(files, 6, 1);

            var results = Scan(scanner, new List<int>());
            AssertPlantedMatches(results);

            foreach (MatchResult result in results)
            {
                MatchRaster match = scanner.GetMatch(result);
                // Column 0 of each raster row holds the neuron index. Later columns are time
                // cells; template rows mark the jitter windows, as in the hand-built test below.
                Assert.Equal(new[] { 1, 2, 3 }, match.DataMatch.Select(row => row[0]));
                Assert.Equal(new[] { 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 }, match.TemplateMatch[0]);
                Assert.Equal(new[] { 3, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1 }, match.TemplateMatch[2]);
                Assert.Equal(3, scanner.ScoreMatch(match));
            }

            // A result at offset 995 of the last block would need data past block 12, so cutting
            // its raster fails.
            var last = new MatchResult("tag", 0, -1, 12, 995, 3, "111", null);
            Assert.Throws<NoDataSourceException>(() => scanner.GetMatch(last));

            // a reset scanner keeps its files and templates and scans them again
            results.Clear();
            scanner.Reset();
            Assert.Equal(2, scanner.Match("tag"));
            AssertPlantedMatches(results);
        }

        [Fact]
        public void MatchWithoutDataThrows()
        {
            var scanner = new MatchScanner(6, 1);
            scanner.AddTemplate("0,1|3,2", 1);
            Assert.Throws<NoDataSourceException>(() => scanner.Match("tag"));
        }

        [Fact]
        public void TemplateMatchMarksJitterWindowsAndDataFirings()
        {
            // Pattern times are 2 and 4 for neurons 0 and 1, with jitter 1. Template columns 1..5
            // cover pattern times 1..5, so neuron 0 is marked at 1..3 and neuron 1 at 3..5.
            var template = new MatchTemplate(0, new Pattern("2,0|4,1"), 1, 1);
            var raster = new int[2, 1000];
            raster[0, 102] = 1;
            raster[1, 101] = 1;
            raster[1, 103] = 1;

            // Data column k shows raster time 99 + k for offset 100: the firing at 102 lands in
            // column 3, and the firings at 101 and 103 land in columns 2 and 4.
            MatchRaster match = template.GetMatch(raster, 100);

            Assert.Equal(5, template.Timespan);
            Assert.Equal(new[] { 0, 1, 1, 1, 0, 0 }, match.TemplateMatch[0]);
            Assert.Equal(new[] { 1, 0, 0, 1, 1, 1 }, match.TemplateMatch[1]);
            Assert.Equal(new[] { 0, 0, 0, 1, 0, 0 }, match.DataMatch[0]);
            Assert.Equal(new[] { 1, 0, 1, 0, 1, 0 }, match.DataMatch[1]);
            // Score 2: neuron 0's data cell 3 lies in its window 1..3, and neuron 1's cell 4 lies
            // in 3..5. Neuron 1's cell 2 falls outside its window.
            Assert.Equal(2, new MatchScanner(2, 1).ScoreMatch(match));
        }
    }
}
