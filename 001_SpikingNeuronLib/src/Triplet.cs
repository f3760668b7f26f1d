namespace SpikingNeuronLib
{
    /// <summary>
    /// Three firing events of an input pattern that anchor a polychronous group search.
    /// </summary>
    public class Triplet
    {
        public Triplet(FiringEvent first, FiringEvent second, FiringEvent third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public FiringEvent First { get; private set; }

        public FiringEvent Second { get; private set; }

        public FiringEvent Third { get; private set; }
    }
}
