//
// Delegates.cs contains delegates for handling scan updates, 1ms and 1s ticks and run warnings.
// The OneMillisecondTickEventHandler() triggers event handlers on every 1ms simulation tick while the
// once-per-second handlers are triggered after each complete second of the simulation.
//



namespace SpikingNeuronLib
{
	/// <summary>
	/// For updates during a scanning operation.
	/// </summary>
	/// <param name="readFileIndex">The ID of the file being examined.</param>
	/// <param name="offset">The time (ms) offset within the current file.</param>
	public delegate void ScanUpdateEventHandler(int readFileIndex, int offset);

	/// <summary>
	/// Receives an update from the model for each 1ms time increment during a simulation run.
	/// </summary>
	/// <param name="second">Current second of the simulation.</param>
	/// <param name="millisecond">Current millisecond within the second (0-999).</param>
	public delegate void OneMillisecondTickEventHandler(int second, int millisecond);

	/// <summary>
	/// Receives an updated after running a complete second of evolution, before updating neuron states.
	/// </summary>
	/// <param name="second">Current second of the simulation.</param>
	/// <param name="excitatoryRate">Excitatory firings per excitatory neuron in the second (Hz).</param>
	/// <param name="strongSynapsesPercent">Percentage of the excitatory synapses that are strong excitatory-to-excitatory ones.</param>
	/// <param name="inhibitoryRate">Inhibitory firings per inhibitory neuron in the second (Hz).</param>
	public delegate void OneSecondTickBeforeCleanupEventHandler(int second, double excitatoryRate, double strongSynapsesPercent, double inhibitoryRate);

	/// <summary>
	/// Receives an updated after running a complete second of evolution, after updating neuron states.
	/// </summary>
	/// <param name="second">Current second of the simulation.</param>
	public delegate void OneSecondTickAfterCleanupEventHandler(int second);

	/// <summary>
	/// Receives a run-time warning.
	/// </summary>
	/// <param name="message">The warning message.</param>
	public delegate void RunWarningEventHandler(string message);
}
