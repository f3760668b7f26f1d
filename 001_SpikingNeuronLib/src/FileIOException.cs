/*
 * Exception subclass whose only constructor passes a message and an inner exception to the base.
 */
using System;

namespace SpikingNeuronLib {

    public class FileIOException : Exception {
        public FileIOException(string message, System.Exception inner) : base(message, inner) { }
    }
}
