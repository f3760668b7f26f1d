/*
 * Holds a mutable pair of integers, copied by value like any struct.
 */
using System.Collections.Concurrent;

namespace SpikingNeuronLib
{
    public struct ArrayRef
    {
        public int X;
        public int Y;

        public ArrayRef(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
