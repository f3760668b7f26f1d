//
// IStimulus.cs defines the IStimulus interface type for receiving firing instances from a compatible stimulus source
//

using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SpikingNeuronLib
{
	/// <summary>
	/// Defines the interface for a static neuron firing stimulus.
	/// </summary>
	public interface IStimulus
	{
		/// <summary>
		/// Gets a bool which is true if the stimulus is empty (no firings).
		/// </summary>
		bool IsEmpty
		{
			// Marshalled as a one-byte boolean so that native callers read it with the right size.
			[return: MarshalAs(UnmanagedType.U1)]
			get;
		}

		/// <summary>
		/// Gets the neurons within the main body of the pattern.
		/// </summary>
		HashSet<int> PatternNeurons { get; }

		/// <summary>
		/// Gets the complete set of firing indices at a given second (ms index - i.e. 0-999).
		/// </summary>
		/// <param name="second">A number between 0 and 999 to give all the neurons in the pattern.</param>
		/// <returns>An int[] array of neuron indices.</returns>
		int[][] GetNeuronFiringData(int second);

		/// <summary>
		/// Checks if the neuron firing data is set at a particular ms index (i.e. 0-999).
		/// </summary>
		/// <param name="second">A number between 0 and 999 to check for firing data.</param>
		/// <param name="millisecond">A number between 0 and 999 to check for firing data.</param>
		/// <returns>True if firing data is set at the given time.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		bool FiresAtTime(int second, int millisecond);

		/// <summary>
		/// Gets the array of neuron indices to fire at a particular point.
		/// </summary>
		/// <param name="second">A number between 0 and 999 to get firing neurons for.</param>
		/// <param name="millisecond">A number between 0 and 999 to get firing neurons for.</param>
		/// <returns>An int[] array of neuron indices.</returns>
		int[] GetFiringNeurons(int second, int millisecond);
	}
}
