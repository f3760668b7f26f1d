//
// Enumerations.cs is a collection of enumerations.
//



namespace SpikingNeuronLib
{
	/// <summary>
	/// For a found PNG cluster, provides notification of the firing events, PNG data and source stimulus.
	/// </summary>
	/// <param name="tag">The tag associated with the stimulus.</param>
	/// <param name="templateID"> For PNGs, this is the templateID (usually the PNG number).</param>
	/// <param name="uniqueID"> For PNGs, this is the uniqueID (usually the PNG group database NeuronSetID).</param>
	/// <param name="timeIndex">The index of the data where the match was found.</param>
	/// <param name="matchCount">The number of offset matches.</param>
	/// <param name="neuronID">The ID of the neuron.</param>
	/// <param name="pngData">The PNG data.</param>
	public delegate void FoundPNGEventHandler(string tag, int templateID, int uniqueID, int timeIndex, int matchCount, int neuronID, PNGData pngData);


	/// <summary>
	/// Labels for neural clusters / firing events.
	/// </summary>
	public enum EventLabel
	{
		/// <summary>
		/// Unspecified event type.
		/// </summary>
		Unspecified = 0,
		/// <summary>
		/// Identified as a foreground position.
		/// </summary>
		Foreground = 1,
		/// <summary>
		/// Identified as a background position.
		/// </summary>
		Background = 2,
		/// <summary>
		/// Identified as an internal firing.
		/// </summary>
		Internal = 3
	}
}
