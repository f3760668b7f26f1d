using System.Collections.Generic;
using SpikingNeuronLib;
using Xunit;

namespace SpikingTests
{
    public class PatternTests
    {
        [Fact]
        public void StringRoundTripKeepsOrderAndEmptyStringGivesEmptyPattern()
        {
            Pattern pattern = Pattern.ConvertFromString("5,3|0,7|12,1");

            Assert.Equal(new[] { 5, 0, 12 }, pattern.EventList.ConvertAll(e => e.Time));
            Assert.Equal(new[] { 3, 7, 1 }, pattern.EventList.ConvertAll(e => e.NeuronIndex));
            Assert.Equal("5,3|0,7|12,1", Pattern.ConvertToString(pattern));
            Assert.Equal(-1, pattern.UniqueID);
            Assert.Equal(0, Pattern.ConvertFromString("").Count);
        }
    }
}
