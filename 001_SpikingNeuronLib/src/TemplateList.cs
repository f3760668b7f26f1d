//
// TemplateList.cs contains the TemplateList class, a holder for a list of patterns.
//

using System.Collections.Generic;
using System.Linq;


namespace SpikingNeuronLib
{
	/// <summary>
	/// A holder class for a template list.
	/// </summary>
	public class TemplateList
	{
		List<Pattern> _patterns;

		/// <summary>
		/// Two patterns count as the same if their ToString output is equal; the first one seen is
		/// kept.
		/// </summary>
		TemplateList GetDistinctPatterns()
		{
			Dictionary<string, Pattern> hash = new Dictionary<string, Pattern>();
			foreach (Pattern pattern in _patterns)
			{
				string name = pattern.ToString();
				if (!hash.ContainsKey(name))
				{
					hash.Add(name, pattern);
				}
			}
			return new TemplateList(hash.Values.ToList<Pattern>());
		}

		/// <summary>
		/// Initialises the TemplateList from an array of pattern instances.
		/// </summary>
		/// <param name="patterns">The array of patterns to initialise with.</param>
		public TemplateList(Pattern[] patterns)
		{
			_patterns = new List<Pattern>(patterns);
		}
		
		/// <summary>
		/// Initialises the TemplateList from an existing list.
		/// </summary>
		/// <param name="patterns">The list of patterns to initialise with.</param>
		public TemplateList(List<Pattern> patterns)
		{
			// The list passed in is kept by reference, so later changes to it show up here.
			_patterns = patterns;
		}

		/// <summary>
		/// Initialises an empty TemplateList.
		/// </summary>
		public TemplateList()
		{
			_patterns = new List<Pattern>();
		}


		/// <summary>
		/// Gets the number of patterns in the list.
		/// </summary>
		public int Count
		{
			get { return _patterns.Count; }
		}

		/// <summary>
		/// Gets the patterns in the list.
		/// </summary>
		public List<Pattern> Patterns
		{
			get { return _patterns; }
		}

		/// <summary>
		/// Gets the distinct patterns in the list.
		/// </summary>
		public TemplateList DistinctPatterns
		{
			get { return GetDistinctPatterns(); }
		}


		/// <summary>
		/// Adds an element to the patterns list.
		/// </summary>
		/// <param name="pattern">The pattern to add.</param>
		public void Add(Pattern pattern)
		{
			_patterns.Add(pattern);
		}
	}
}
