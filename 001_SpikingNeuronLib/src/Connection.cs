using System.Runtime.InteropServices;

namespace SpikingNeuronLib
{
    /// <summary>
    /// The Connection class contains the pre-neuron and post-neuron indices, connection 
    /// delay, weight, derivative, last delta and the current integral.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// The Pre - Neuron.
        /// </summary>
        private int
            _PreNeuron;

        /// <summary>
        /// Property PreNeuron: gets and sets the Pre - Neuron.
        /// </summary>
        public int PreNeuron
        {
            get
            {
                return _PreNeuron;
            }
            set
            {
                _PreNeuron = value;
            }
        }

        /// <summary>
        /// The Post - Neuron.
        /// </summary>
        private int
            _PostNeuron;

        /// <summary>
        /// Property PostNeuron: gets and sets the Post - Neuron.
        /// </summary>
        public int PostNeuron
        {
            get
            {
                return _PostNeuron;
            }
            set
            {
                _PostNeuron = value;
            }
        }

        /// <summary>
        /// The _Delay.
        /// </summary>
        private short
            _Delay;

        /// <summary>
        /// Property Delay: gets and sets the _Delay.
        /// </summary>
        public short Delay
        {
            get
            {
                return _Delay;
            }
            set
            {
                _Delay = value;
            }
        }

        /// <summary>
        /// The Weight.
        /// </summary>
        private double
            _Weight;

        /// <summary>
        /// Property Weight: gets and sets the Weight.
        /// </summary>
        public double Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                _Weight = value;
            }
        }

        /// <summary>
        /// The Derivative.
        /// </summary>
        private double
            _Derivative;

        /// <summary>
        /// Property Derivative: gets and sets the Derivative.
        /// </summary>
        public double Derivative
        {
            get
            {
                return _Derivative;
            }
            set
            {
                _Derivative = value;
            }
        }

        /// <summary>
        /// The LastDelta.
        /// </summary>
        private short
            _LastDelta;

        /// <summary>
        /// Property LastDelta: gets and sets the LastDelta.
        /// </summary>
        public short LastDelta
        {
            get
            {
                return _LastDelta;
            }
            set
            {
                _LastDelta = value;
            }
        }

        /// <summary>
        /// The Integral.
        /// </summary>
        private double
            _Integral;

        /// <summary>
        /// Property Integral: gets and sets the Integral.
        /// </summary>
        public double Integral
        {
            get
            {
                return _Integral;
            }
            set
            {
                _Integral = value;
            }
        }

        /// <summary>
        /// values 6 & -5 stand for excitatory and inhibitory neurons respectively
        /// </summary>
        public Connection(int preNeuron, int postNeuron, int delay, 
            [MarshalAs(UnmanagedType.U1)] bool isExcitatory)
        {
            _PreNeuron = preNeuron;
            _PostNeuron = postNeuron;
            // The delay is cast to short, so values above 32767 wrap.
            _Delay = (short)delay;

            // Derivative and the other members not set here keep their default of zero.
            _Weight = (isExcitatory ? 6.0 : -5.0);
        }

        public Connection(int preNeuron, int postNeuron, int delay, double weight,
            double derivative)
        {
            _PreNeuron = preNeuron;
            _PostNeuron = postNeuron;
            _Delay = (short)delay;
            _Weight = weight;
            _Derivative = derivative;
        }

        public Connection(int preNeuron, int postNeuron, int delay, double weight)
        {
            _PreNeuron = preNeuron;
            _PostNeuron = postNeuron;
            _Delay = (short)delay;
            _Weight = weight;
        }

        public override string ToString()
        {   
            // Output order is pre, post, delay, weight, derivative; LastDelta and Integral are
            // left out.
            return string.Format("({0}, {1}, {2}, {3}, {4})",
                _PreNeuron, _PostNeuron, _Delay, _Weight, _Derivative
                );
        }
    }
}
