/*
 * Turns two-dimensional arrays of double pairs, and sequences of integer pairs, into FSharpChart
 * charts. Two lazy sequences walk their array row by row: for each row they slice out that row
 * with the row-list helpers, unzip the pairs into two lists, draw each list as a coloured fast
 * line on its own Y axis, name the lines after the row number, and yield the combined chart. Each
 * sequence tracks its progress in an integer state (0 not started, 1 range enumerator created, 2
 * chart yielded, 3 finished). It disposes its range enumerator when the rows run out or when Close
 * is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using MSDN.FSharp.Charting;
using MSDN.FSharp.Charting.ChartTypes;

namespace GraphRendering
{
  internal static class ChartHelpers
  {
    /// <summary>
    /// Slices rows row..row and every column, giving a 1×n array, then casts and copies it into a
    /// list in column order. For example, on a 3×4 array with row 1 it returns the four tuples
    /// [1,0]..[1,3]. A row outside the array's bounds is not checked here; the slice call decides
    /// the outcome.
    /// </summary>
    internal static FSharpList<Tuple<double, double>> ToRowList(Tuple<double, double>[,] mbParams, int row)
    {
      Tuple<double, double>[,] arraySlice2D = Operators.OperatorIntrinsics.GetArraySlice2D<Tuple<double, double>>(mbParams, FSharpOption<int>.Some(row), FSharpOption<int>.Some(row), null, null);
      IEnumerable<Tuple<double, double>> cast = SeqModule.Cast<Tuple<double, double>>(arraySlice2D);
      return SeqModule.ToList<Tuple<double, double>>(cast);
    }

    /// <summary>
    /// Performs the same single-row slice as ToRowList; the result feeds WeightChartSequence.
    /// </summary>
    internal static FSharpList<Tuple<double, double>> ToWeightRowList(Tuple<double, double>[,] weights, int row)
    {
      Tuple<double, double>[,] arraySlice2D = Operators.OperatorIntrinsics.GetArraySlice2D<Tuple<double, double>>(weights, FSharpOption<int>.Some(row), FSharpOption<int>.Some(row), null, null);
      IEnumerable<Tuple<double, double>> cast = SeqModule.Cast<Tuple<double, double>>(arraySlice2D);
      return SeqModule.ToList<Tuple<double, double>>(cast);
    }

    /// <summary>
    /// Function object that maps a sequence of integer pairs directly to a fast point chart, one
    /// point per pair.
    /// </summary>
    [Serializable]
    internal class FiringEventChart<TEvents> : FSharpFunc<TEvents, GenericChart> where TEvents : IEnumerable<Tuple<int, int>>
    {
      internal FiringEventChart()
      {
      }

      public override GenericChart Invoke(TEvents firingEvents)
      {
        return FSharpChart.FastPoint<int, int>(firingEvents);
      }
    }

    /// <summary>
    /// Wraps the row-label function so each series name is built by a single call. For example, "V"
    /// in row 2 becomes "2: V".
    /// </summary>
    [Serializable]
    internal class SeriesLabelFunc : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> InnerFunc;

      internal SeriesLabelFunc(FSharpFunc<string, string> innerFunc)
      {
        this.InnerFunc = innerFunc;
      }

      public override string Invoke(string label)
      {
        return this.InnerFunc.Invoke(label);
      }
    }

    /// <summary>
    /// Lazy sequence that yields one V/U chart per row of mbParams. Each enumeration started
    /// through GetFreshEnumerator begins again at row 0 on the same array reference.
    /// </summary>
    [Serializable]
    internal sealed class MatrixChartSequence : GeneratedSequenceBase<GenericChart>
    {
      public Tuple<double, double>[,] mbParams;
      public int row;
      /// <summary>
      /// Enumerator over the row indices 0..rows-1; it is null until the first GenerateNext call
      /// and after disposal.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<int> @enum;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int State;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public GenericChart current;

      public MatrixChartSequence(Tuple<double, double>[,] mbParams, int row, IEnumerator<int> @enum, int state, GenericChart current)
      {
        this.mbParams = mbParams;
        this.row = row;
        this.@enum = @enum;
        this.State = state;
        this.current = current;
      }

      public override GenericChart LastGenerated
      {
        [DebuggerNonUserCode]
        get
        {
          return this.current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<GenericChart> GetFreshEnumerator()
      {
        // The new instance starts in state 0 with no enumerator, so enumerating it again rebuilds
        // the row range from scratch.
        return new ChartHelpers.MatrixChartSequence(this.mbParams, 0, null, 0, null);
      }

      public override int GenerateNext(ref IEnumerable<GenericChart> next)
      {
        // State 3 means the sequence has finished or been closed; later calls yield nothing and
        // clear the current chart.
        if (this.State == 3)
        {
          this.current = null;
          return 0;
        }
        // Entering in state 1 skips MoveNext and falls through to the finishing block below.
        bool stopped = this.State == 1;
        if (this.State == 2)
          this.row = 0;
        else if (!stopped)
        {
          // The range is empty when the array has no rows (0..-1), so the first MoveNext fails and
          // the sequence ends without yielding.
          this.@enum = Operators.OperatorIntrinsics.RangeInt32(0, 1, this.mbParams.GetLength(0) - 1).GetEnumerator();
          this.State = 1;
        }
        if (!stopped && this.@enum.MoveNext())
        {
          this.row = this.@enum.Current;
          this.State = 2;
          GenericChart chart;
          try
          {
            // Item1 holds the first element of each pair (plotted as V), and Item2 holds the
            // second (plotted as U).
            Tuple<FSharpList<double>, FSharpList<double>> pair = ListModule.Unzip<double, double>(ChartHelpers.ToRowList(this.mbParams, this.row));
            FSharpList<double> vValues = pair.Item1;
            FSharpList<double> uValues = pair.Item2;
            // Partially applies the "%d: %s" format to the row number, leaving a function from
            // series name to label.
            FSharpFunc<string, string> rowLabel = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("%d: %s")).Invoke(this.row);
            FSharpFunc<string, string> labelFunc = new ChartHelpers.SeriesLabelFunc(rowLabel);
            FastLineChart vLine = FSharpChart.FastLine<double>(vValues);
            vLine.Name = labelFunc.Invoke("V");
            // V is drawn in green with line width 1 on the primary axis; U is drawn in blue and
            // moved to the secondary axis, so the two scales stay independent.
            FastLineChart vStyled = new ChartStyleExtensions().Style<FastLineChart>(FSharpOption<Color>.Some(Color.Green), null, FSharpOption<int>.Some(1)).Invoke(vLine);
            FastLineChart uLine = FSharpChart.FastLine<double>(uValues);
            uLine.Name = labelFunc.Invoke("U");
            FastLineChart uStyled = new ChartStyleExtensions().Style<FastLineChart>(FSharpOption<Color>.Some(Color.Blue), null, FSharpOption<int>.Some(1)).Invoke(uLine);
            CombinedChart combinedChart = FSharpChart.Combine(FSharpList<GenericChart>.Cons(vStyled, FSharpList<GenericChart>.Cons(new ChartStyleExtensions().AxisType<FastLineChart>(FSharpOption<AxisType>.Some(AxisType.Secondary), null).Invoke(uStyled), FSharpList<GenericChart>.Empty)));
            // Fixes the primary Y axis to the values 40 and -100 and the secondary Y axis to 0 and
            // -20, so every row's chart uses the same scales and rows can be compared directly.
            CombinedChart withPrimaryRange = new ChartStyleExtensions().AxisY<CombinedChart>(null, null, null, FSharpOption<double>.Some(40.0), FSharpOption<double>.Some(-100.0), null, null, null, null, null, null, null, null, null, null).Invoke(combinedChart);
            chart = new ChartStyleExtensions().AxisY2<CombinedChart>(null, null, null, FSharpOption<double>.Some(0.0), FSharpOption<double>.Some(-20.0), null, null, null, null, null, null, null, null, null, null).Invoke(withPrimaryRange);
          }
          catch (NullReferenceException)
          {
            // A null cell in the row makes the unzip or charting code throw. The exception is
            // replaced with one that points at a row only partly filled with samples, and no chart
            // is yielded for that row.
            throw new NullReferenceException("\nRow is incompletely filled with data\n(does the number of requested samples match the run length?)");
          }
          this.current = chart;
          return 1;
        }
        // Once the rows are exhausted, the sequence moves to the finished state and disposes the
        // enumerator; later calls return 0 at the top check.
        this.State = 3;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
        this.@enum = null;
        this.current = null;
        return 0;
      }

      public override void Close()
      {
        Exception exception = null;
        // State is set to 3 before Dispose, so the loop runs once even if Dispose throws. Any
        // exception caught is rethrown after the state and current chart have been cleared.
        while (this.State != 3)
        {
          try
          {
            if (this.State != 0)
            {
              this.State = 3;
              LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
            }
            this.State = 3;
            this.current = null;
          }
          catch (Exception ex)
          {
            exception = ex;
          }
        }
        if (exception == null)
          return;
        throw exception;
      }

      public override bool CheckClose
      {
        get
        {
          // True only while enumeration is under way (state 1 or 2), which tells the base class
          // that Close still has an enumerator to release.
          return this.State != 0 && this.State != 3;
        }
      }
    }

    [Serializable]
    internal class PlotLabelFunc : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> InnerFunc;

      internal PlotLabelFunc(FSharpFunc<string, string> innerFunc)
      {
        this.InnerFunc = innerFunc;
      }

      public override string Invoke(string label)
      {
        return this.InnerFunc.Invoke(label);
      }
    }

    /// <summary>
    /// Lazy sequence that yields one derivatives/weights chart per row of the weights array, using
    /// the same state handling as MatrixChartSequence.
    /// </summary>
    [Serializable]
    internal sealed class WeightChartSequence : GeneratedSequenceBase<GenericChart>
    {
      public Tuple<double, double>[,] weights;
      public int row;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public IEnumerator<int> @enum;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int State;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public GenericChart current;

      public WeightChartSequence(Tuple<double, double>[,] weights, int row, IEnumerator<int> @enum, int state, GenericChart current)
      {
        this.weights = weights;
        this.row = row;
        this.@enum = @enum;
        this.State = state;
        this.current = current;
      }

      public override GenericChart LastGenerated
      {
        [DebuggerNonUserCode]
        get
        {
          return this.current;
        }
      }

      [DebuggerNonUserCode]
      public override IEnumerator<GenericChart> GetFreshEnumerator()
      {
        return new ChartHelpers.WeightChartSequence(this.weights, 0, null, 0, null);
      }

      public override int GenerateNext(ref IEnumerable<GenericChart> next)
      {
        if (this.State == 3)
        {
          this.current = null;
          return 0;
        }
        bool stopped = this.State == 1;
        if (this.State == 2)
          this.row = 0;
        else if (!stopped)
        {
          this.@enum = Operators.OperatorIntrinsics.RangeInt32(0, 1, this.weights.GetLength(0) - 1).GetEnumerator();
          this.State = 1;
        }
        if (!stopped && this.@enum.MoveNext())
        {
          this.row = this.@enum.Current;
          this.State = 2;
          GenericChart chart;
          try
          {
            // The pair order is crossed relative to the names: Item1 (the first tuple element) is
            // plotted as "derivatives" and Item2 as "weights".
            Tuple<FSharpList<double>, FSharpList<double>> pair = ListModule.Unzip<double, double>(ChartHelpers.ToWeightRowList(this.weights, this.row));
            FSharpList<double> weightValues = pair.Item2;
            FSharpList<double> derivativeValues = pair.Item1;
            FSharpFunc<string, string> rowLabel = PrintfModule.PrintFormatToStringThen<FSharpFunc<int, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<int, FSharpFunc<string, string>>, Unit, string, string, Tuple<int, string>>("%d: %s")).Invoke(this.row);
            FSharpFunc<string, string> labelFunc = new ChartHelpers.PlotLabelFunc(rowLabel);
            FastLineChart derivativesLine = FSharpChart.FastLine<double>(derivativeValues);
            derivativesLine.Name = labelFunc.Invoke("derivatives");
            FastLineChart derivativesStyled = new ChartStyleExtensions().Style<FastLineChart>(FSharpOption<Color>.Some(Color.Green), null, FSharpOption<int>.Some(1)).Invoke(derivativesLine);
            FastLineChart weightsLine = FSharpChart.FastLine<double>(weightValues);
            weightsLine.Name = labelFunc.Invoke("weights");
            FastLineChart weightsStyled = new ChartStyleExtensions().Style<FastLineChart>(FSharpOption<Color>.Some(Color.Blue), null, FSharpOption<int>.Some(1)).Invoke(weightsLine);
            // Derivatives use the primary axis in green and weights use the secondary axis in
            // blue. No axis bounds are set, so both scales follow the charting library's defaults
            // for each row.
            chart = FSharpChart.Combine(FSharpList<GenericChart>.Cons(derivativesStyled, FSharpList<GenericChart>.Cons(new ChartStyleExtensions().AxisType<FastLineChart>(FSharpOption<AxisType>.Some(AxisType.Secondary), null).Invoke(weightsStyled), FSharpList<GenericChart>.Empty)));
          }
          catch (NullReferenceException)
          {
            // Raised when a row holds null cells, as in MatrixChartSequence. The message points at
            // a mismatch between the number of samples requested and the run length.
            throw new NullReferenceException("\nRow is incompletely filled with data\n(does the number of requested samples match the run length?)");
          }
          this.current = chart;
          return 1;
        }
        this.State = 3;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
        this.@enum = null;
        this.current = null;
        return 0;
      }

      public override void Close()
      {
        Exception exception = null;
        // Each call runs at most one pass: the state reaches 3 before any Dispose error is caught,
        // and that error is then rethrown.
        while (this.State != 3)
        {
          try
          {
            if (this.State != 0)
            {
              this.State = 3;
              LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(this.@enum);
            }
            this.State = 3;
            this.current = null;
          }
          catch (Exception ex)
          {
            exception = ex;
          }
        }
        if (exception == null)
          return;
        throw exception;
      }

      public override bool CheckClose
      {
        get
        {
          return this.State != 0 && this.State != 3;
        }
      }
    }
  }
}
