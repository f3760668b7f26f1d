/*
 * Rounds positive numbers to tidy scale values and copies text to the clipboard.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;
using GraphRendering;

namespace SpikingVisualisationLib
{
    /// <summary>
    /// Defines some utility functions used by the rest of the code
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType), AbstractClass, Sealed]
    public static class Utilities
    {
        public static double Round(double value)
        {
            if (value == 1) return value;
            if (value < 1)
            {
                // Below 1 the reciprocal is rounded down: 0.03 gives 33.3, power 10, floor 3,
                // result 1/30.
                var multiplier = 1 / value;
                var power = NumericHelpers.LargestPowerOfTenBelow(multiplier);
                var closest = multiplier / power;
                return 1.0 / (Math.Floor(closest) * power);
            }
            else
            {
                // Above 1 it rounds up to a multiple of ten times the power below: 350 gives 1000,
                // and 1.5 gives 10.
                var power = 10 * NumericHelpers.LargestPowerOfTenBelow(value);
                var closest = value / power;
                return Math.Ceiling(closest) * power;
            }
        }

        public static void CopyToClipboard (string str)
        {
            var thread = new System.Threading.Thread(NumericHelpers.SetClipboardText);
            // Clipboard access needs an STA thread; being foreground, it keeps the process alive
            // until the copy finishes.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.IsBackground = false;
            thread.Start(str);
        }
    }
}
