//
// MultiStimulus.cs contains a class MultiStimulus for handling complex
// stimuli comprising repeated sequences of simpler stimuli
//

using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SpikingNeuronLib
{
	/// <summary>
	/// A class to provide a generalised complex stimulus for injection into a network.
	/// </summary>
	public class MultiStimulus : IStimulus
	{
		protected bool _isEmpty;
		protected int[][][] _stimulusFiringData;
		protected int[] _sequence;
		protected List<Stimulus> _sourceStimuli;


		// get the stimulus index at a given second iteration during execution
		protected int GetStimulusIndex(int second)
		{
			// The sequence repeats, one entry per second. For example, the sequence {0,1,1} at
			// second 4 gives stimulus 1.
			return _sequence[second % _sequence.Length];
		}


		/// <summary>
		/// A constructor to initialise the stimulus.
		/// </summary>
		/// <param name="stimuli">A collection of component stimuli (unique elements - only store unique elements, sequence order will be preserved).</param>
		/// <param name="sequence">An array containing the index sequence of the input stimuli.</param>
		public MultiStimulus(IEnumerable<Stimulus> stimuli, int[] sequence)
		{
			// multi-stimulus is empty if all component subscripts are empty
			_isEmpty = true;

			// The sequence holds indices into the stimuli list, so each value must lie in
			// 0..Count-1.
			_sequence = sequence;
			_sourceStimuli = new List<Stimulus>(stimuli);
			_stimulusFiringData = new int[_sourceStimuli.Count][][];

			for (int l = 0; l < _sourceStimuli.Count; l++)
			{
				Stimulus s = _sourceStimuli[l];
				// The stimulus is empty only if every component is empty; with no components it
				// stays true.
				_isEmpty &= s.IsEmpty;
				// Each component's firing data is taken once, here, using its list position as the
				// second; later calls replay that fixed data.
				_stimulusFiringData[l] = s.GetNeuronFiringData(l);
			}
		}


		/// <summary>
		/// Gets the list of source stimuli.
		/// </summary>
		public List<Stimulus> SourceStimuli
		{
			get { return _sourceStimuli; }
		}

		/// <summary>
		/// Returns true if the stimulus contains no firings [satisfies the IStimulus interface definition].
		/// </summary>
		public virtual bool IsEmpty
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return _isEmpty; }
		}

		/// <summary>
		/// Gets the neurons associated with (the main first elements of ) the pattern (as a HashSet).
		/// </summary>
		public virtual HashSet<int> PatternNeurons
		{
			get
			{
				HashSet<int> neuronSet = new HashSet<int>();
				foreach (Stimulus stimulus in _sourceStimuli)
				{
					neuronSet.UnionWith(stimulus.PatternNeurons);
				}
				return neuronSet;
			}
		}


		/// <summary>
		/// Gets the firing neurons for any given second [satisfies the IStimulus interface definition].
		/// </summary>
		/// <param name="second">The current second of the simulation flow.</param>
		/// <returns>An array of neuron IDs in the form int[{millisecond}]{Neuron IDs} to be fired.</returns>
		public virtual int[][] GetNeuronFiringData(int second)
		{
			int stimulusIndex = GetStimulusIndex(second);
			return _stimulusFiringData[stimulusIndex];
		}

		/// <summary>
		/// Returns true if a firing event occurs at the provided simulation time [satisfies the IStimulus interface definition].
		/// </summary>
		/// <param name="second">The second of simulation.</param>
		/// <param name="millisecond">The millisecond of simulation.</param>
		/// <returns>True if at least one neuron is selected for firing in the pattern.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool FiresAtTime(int second, int millisecond)
		{
			int stimulusIndex = GetStimulusIndex(second);
			// A millisecond with no firings is stored as null, so a non-null entry means at least
			// one neuron fires.
			return _stimulusFiringData[stimulusIndex][millisecond] != null;
		}

		/// <summary>
		/// Returns an array of neuron IDs associated with a firing event at the provided time. Returns null if no firing occurs at the time [satisfies the IStimulus interface definition].
		/// </summary>
		/// <param name="second">The second counter of the simulation.</param>
		/// <param name="millisecond">The millisecond counter of the simulation.</param>
		/// <returns>Returns an array of neuron IDs (integers).</returns>
		public virtual int[] GetFiringNeurons(int second, int millisecond)
		{
			int stimulusIndex = GetStimulusIndex(second);
			return _stimulusFiringData[stimulusIndex][millisecond];
		}
	}
}
