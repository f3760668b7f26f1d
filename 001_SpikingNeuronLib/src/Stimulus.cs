using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SpikingNeuronLib
{
    /// <summary>
    /// Stimulus fired at 1 second intervals (as in the previous version)
    /// </summary>
    public class Stimulus : IStimulus
    {
        /// <summary>
        /// IsEmpty returns true when there are no events in the stimulating patterns
        /// </summary>
        protected bool _isEmpty;

        /// <summary>
        /// That many events in one second.
        /// </summary>
        protected int _patternStimulationsPerSecond;

        /// <summary>
        /// Patterns are presented to the network one per second.
        /// </summary>
        protected Pattern _pattern;

        /// <summary>
        /// Stimulating pattern per _patternStimulationsPerSecond, 1000.
        /// </summary>
        protected int[][] _neuronFiringData;

        /// <summary>
        /// Prepares for simulation run.
        /// </summary>
        protected void Init(Pattern pattern, int patternStimulationsPerSecond,
            List<FiringEvent> oneSecondEventList)
        {
            int
                i; // index
            int
                msec; // index
            var
                lst = new List<int>(); // array of neurons that fire at time msec
            var
                dict = new Dictionary<int, List<int>>(oneSecondEventList.Count); // time -> neurons 

            // Starts true and turns false only when at least one event time lands in the
            // dictionary, so an empty or zero-rate source leaves the stimulus empty.
            _isEmpty = true;
            _patternStimulationsPerSecond = patternStimulationsPerSecond;
            _pattern = pattern;

            // prepare a time->neurons dictionary containing the entire 'visible' pattern up to
            // 1000 events/sec (to avoid possible overflow errors)
            //
            for (i = 0; i < oneSecondEventList.Count; i++)
            {
                int
                    nIdx = oneSecondEventList[i].NeuronIndex;
                int
                    time = oneSecondEventList[i].Time;

                // Events sharing a millisecond are grouped under one key, so duplicate times
                // collapse into one slot holding every neuron that fires then; a duplicate neuron
                // at the same time is kept twice.
                if (dict.ContainsKey(time))
                {
                    lst = dict[time];
                }
                else
                {
                    lst = new List<int>();
                    dict[time] = lst;
                }

                lst.Add(nIdx);
            }

            // now create per-millisecond data for GetNeuronFiringData method of the derived 
            // class - do it here, because this procedure may get called more than once during 
            // a single simulation
            //
            _neuronFiringData = new int[1000][];
            // Every slot is reset to null so that a repeat call of Init leaves no neurons from an
            // earlier pattern; null means nothing fires in that millisecond.
            for (msec = 0; msec < 1000; msec++)
            {
                _neuronFiringData[msec] = null;
            }

            if (dict.Count > 0)
            {
                int
                    msecKey;

                foreach (var item in dict)
                {
                    msecKey = item.Key;

                    // Repeats stop at the end of the second, so only a source event at 1000 ms or
                    // later ends up here and throws.
                    if (msecKey >= 1000)
                    {
                        // Negative times are not checked here and would fail on the array index
                        // instead.
                        throw new IndexOutOfRangeException(string.Format
                            ("Stimulus pattern overflow at t={0}: firing event times in the source pattern are limited to < 1000 milliseconds",
                            msecKey));

                    }

                    lst = item.Value;
                    if (lst.Count > 0)
                    {
                        // Empty lists are skipped, so a slot is either null or a non-empty array,
                        // which FiresAtTime relies on.
                        _neuronFiringData[msecKey] = lst.ToArray();
                    }
                }

                _isEmpty = false;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// That many events in one second.
        /// </param>
        /// <param name="firingsList">
        /// Stimulating pattern.
        /// </param>
        public Stimulus(int patternStimulationsPerSecond, List<FiringEvent> firingsList, int uniqueID)
        {
            // Each constructor wraps the input in a Pattern, expands it to one second of repeats
            // and then calls Init; only the Pattern constructor differs.
            var
                pattern = new Pattern(firingsList, uniqueID);

            // convert the list into a list of events to repeat every second
            //
            var
                oneSecondEventList = GetEventsFromRepeatedPattern(pattern.EventList, patternStimulationsPerSecond);

            Init(pattern, patternStimulationsPerSecond, oneSecondEventList);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// That many events in one second.
        /// </param>
        /// <param name="firingsList">
        /// Stimulating pattern.
        /// </param>
        public Stimulus(int patternStimulationsPerSecond, List<FiringEvent> firingsList)
        {
            var
                pattern = new Pattern(firingsList);

            // convert the list into a list of events to repeat every second
            //
            var
                oneSecondEventList = GetEventsFromRepeatedPattern(pattern.EventList, patternStimulationsPerSecond);

            Init(pattern, patternStimulationsPerSecond, oneSecondEventList);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// That many events in one second.
        /// </param>
        /// <param name="firingArray">
        /// Stimulating pattern.
        /// </param>
        public Stimulus(int patternStimulationsPerSecond, FiringEvent[] firingArray)
        {
            var
                pattern = new Pattern(firingArray);

            // convert the list into a list of events to repeat every second
            //
            var
                oneSecondEventList = GetEventsFromRepeatedPattern(pattern.EventList, patternStimulationsPerSecond);

            Init(pattern, patternStimulationsPerSecond, oneSecondEventList);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// That many events in one second.
        /// </param>
        /// <param name="firingEvents">
        /// Events are in the form (time, neuron_index)
        /// </param>
        public Stimulus(int patternStimulationsPerSecond, IEnumerable<Tuple<int, int>> firingEvents)
        {
            var
                pattern = new Pattern(firingEvents);

            // convert the list into a list of events to repeat every second
            //
            var
                oneSecondEventList = GetEventsFromRepeatedPattern(pattern.EventList, patternStimulationsPerSecond);

            Init(pattern, patternStimulationsPerSecond, oneSecondEventList);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// That many events in one second.
        /// </param>
        /// <param name="firingEvents">
        /// Events to fit into the stimulus.
        /// </param>
        public Stimulus(int patternStimulationsPerSecond, IEnumerable<FiringEvent> firingEvents)
        {
            var
                pattern = new Pattern(firingEvents);

            // convert the list into a list of events to repeat every second
            //
            var
                oneSecondEventList = GetEventsFromRepeatedPattern(pattern.EventList, patternStimulationsPerSecond);

            Init(pattern, patternStimulationsPerSecond, oneSecondEventList);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// That many events in one second.
        /// </param>
        /// <param name="firingEvents">
        /// Events are in the form "time,neuron_index" separated by '|'
        /// </param>
        public Stimulus(int patternStimulationsPerSecond, string firingEvents)
        {
            var
                pattern = new Pattern(firingEvents);

            // convert the list into a list of events to repeat every second
            //
            var
                oneSecondEventList = GetEventsFromRepeatedPattern(pattern.EventList, patternStimulationsPerSecond);

            Init(pattern, patternStimulationsPerSecond, oneSecondEventList);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static Stimulus Create(int patternStimulationsPerSecond,
            List<FiringEvent> firingEvents)
        {
            // The range check runs only in Debug builds; a Release build will pass zero or
            // negative rates through.
            Debug.Assert(patternStimulationsPerSecond > 0 && patternStimulationsPerSecond <= 1000);
            return new Stimulus(patternStimulationsPerSecond, firingEvents);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static Stimulus Create(List<FiringEvent> firingEvents, int inputPeriod)
        {
            Debug.Assert(inputPeriod > 0 && inputPeriod <= 1000);
            // Integer division turns the period into a rate, so a period of 3 gives 333 Hz, and
            // the repeat loop then steps by 1000/333 = 3.
            return new Stimulus(1000 / inputPeriod, firingEvents);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static Stimulus Create(int patternStimulationsPerSecond,
            FiringEvent[] firingEvents)
        {
            Debug.Assert(patternStimulationsPerSecond > 0 && patternStimulationsPerSecond <= 1000);
            return new Stimulus(patternStimulationsPerSecond, firingEvents);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static Stimulus Create(FiringEvent[] firingEvents, int inputPeriod)
        {
            Debug.Assert(inputPeriod > 0 && inputPeriod <= 1000);
            return new Stimulus(1000 / inputPeriod, firingEvents);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static Stimulus Create(int patternStimulationsPerSecond,
            Pattern pattern)
        {
            Debug.Assert(patternStimulationsPerSecond > 0 && patternStimulationsPerSecond <= 1000);
            return new Stimulus(patternStimulationsPerSecond, pattern.EventList);
        }

        /// <summary>
        /// Factory method
        /// </summary>
        public static Stimulus Create(Pattern pattern, int inputPeriod)
        {
            Debug.Assert(inputPeriod > 0 && inputPeriod <= 1000);
            return new Stimulus(1000 / inputPeriod, pattern.EventList);
        }

        /// <summary>
        /// IsEmpty returns true when there are no events in the stimulating patterns.
        /// </summary>
        public virtual bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
        }

        /// <summary>
        /// The set of neuron indices that participate in the pattern.
        /// </summary>
        public virtual HashSet<int> PatternNeurons
        {
            get
            {
                return _pattern.PatternNeurons;
            }
        }

        /// <summary>
        /// GetNeuronFiringData(sec) returns the array that is iterated inside the simulation 
        /// run. This method has to be overriden only if the second-by-second pattern is 
        /// variable.
        /// </summary>
        public virtual int[][] GetNeuronFiringData(int second)
        {
            // The same array comes back for every second, because the pattern is identical each
            // second.
            return _neuronFiringData;
        }

        /// <summary>
        /// Returns true if there is at least one neuron that fires at the time specified.
        /// </summary>
        /// <param name="second">
        /// Always zero
        /// </param>
        public virtual bool FiresAtTime(int second, int millisecond)
        {
            // any neurons fire at the specified millisecond?
            //
            return _neuronFiringData[millisecond] != null;
        }

        /// <summary>
        /// Return an array of neuron index values that fire at the specified millisecond.
        /// </summary>
        /// <param name="second">
        /// Always zero
        /// </param>
        public virtual int[] GetFiringNeurons(int second, int millisecond)
        {
            // Returns null for a millisecond with no firings; callers must check before iterating.
            return _neuronFiringData[millisecond];
        }

        /// <summary>
        /// Returns an empty stimulus.
        /// </summary>
        public static Stimulus Empty
        {
            get
            {
                // With a rate of zero the repeat step yields no events, so IsEmpty is true and
                // InputPeriod is 0.
                return new Stimulus(0, new FiringEvent[0]);
            }
        }

        /// <summary>
        /// Return the pattern.
        /// </summary>
        public Pattern Pattern
        {
            get
            {
                return _pattern;
            }
        }

        /// <summary>
        /// Return the pattern with all repeated events.
        /// </summary>
        public Pattern AsPattern
        {
            get
            {
                // Expands the stored pattern again; the result matches what Init used.
                var
                    lst = GetEventsFromRepeatedPattern(_pattern, _patternStimulationsPerSecond);

                return new Pattern(lst);
            }
        }

        /// <summary>
        /// Return pattern frequency in Hertz.
        /// </summary>
        public int PatternFrequency
        {
            get
            {
                return _patternStimulationsPerSecond;
            }
        }

        /// <summary>
        /// Return an input period.
        /// </summary>
        public int InputPeriod
        {
            get
            {
                // Integer division, so 1000/3 gives 333 and the repeats do not fill the second
                // evenly. A rate of zero has no period and gives 0.
                return _patternStimulationsPerSecond == 0 ? 0 : 1000 / _patternStimulationsPerSecond;
            }
        }

        /// <summary>
        /// Makes a new firing event list from 'pattern', such that the firings of 
        /// neurons that happen within each second are repeated with a specified frequency.
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// Hertz
        /// </param>
        public static List<FiringEvent> GetEventsFromRepeatedPattern(Pattern pattern,
            int patternStimulationsPerSecond)
        {
            return GetEventsFromRepeatedPattern(pattern.EventList, patternStimulationsPerSecond);
        }

        /// <summary>
        /// Makes a new firing event list from 'firingEvents', such that the firings of 
        /// neurons that happen within each second of 'firingEvents' are repeated with a 
        /// specified frequency.
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// Hertz
        /// </param>
        public static List<FiringEvent> GetEventsFromRepeatedPattern(IEnumerable<FiringEvent> firingEvents,
            int patternStimulationsPerSecond)
        {
            return GetEventsFromRepeatedPattern(new List<FiringEvent>(firingEvents), 
                patternStimulationsPerSecond);
        }

        /// <summary>
        /// Makes a new firing event list from 'firingsList', such that the firings of 
        /// neurons that happen within each second of 'firingsList' are repeated with a specified 
        /// frequency.
        /// </summary>
        /// <param name="patternStimulationsPerSecond">
        /// Hertz
        /// </param>
        public static List<FiringEvent> GetEventsFromRepeatedPattern(List<FiringEvent> firingsList,
            int patternStimulationsPerSecond)
        {
            // The capacity multiplies the event count by the rate; a negative rate would make this
            // throw before the rate check below.
            var
                resultList = new List<FiringEvent>(firingsList.Count * patternStimulationsPerSecond);
            int 
                i; // index
            int
                inputPeriod;

            // A zero or negative rate, or an empty list, returns an empty list rather than
            // dividing by zero.
            if (patternStimulationsPerSecond > 0 && firingsList.Count > 0)
            {
                inputPeriod = 1000 / patternStimulationsPerSecond;

                foreach(var item in firingsList)
                {
                    // go over 'patternStimulationsPerSecond' offsets of the firing event
                    // within the current second - from 0 to 999; the event itself is always
                    // kept, so Init still rejects a source time of 1000 or more
                    //
                    for (i = 0; i < patternStimulationsPerSecond * inputPeriod && (i == 0 || i + item.Time < 1000); i += inputPeriod)
                    {
                        // create a new firing event with the correct offset
                        //
                        resultList.Add(new FiringEvent { Time = i + item.Time, NeuronIndex = item.NeuronIndex, Label = EventLabel.Unspecified });
                    }
                }
            }

            return resultList;
        }
    }
}
