/*
 * Finds the largest power of ten below a value, and writes an object's text to the clipboard from
 * a thread start routine.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace GraphRendering
{
    internal static class NumericHelpers
    {
        internal static double LargestPowerOfTenBelow(double value)
        {
            // Yields 1, 10, 100 and so on; for 350 the take stops at 1000 and Last gives 100, so
            // value must exceed 1 or Last throws on an empty sequence.
            var powersOfTen = SeqModule.InitializeInfinite(FSharpFunc<int, double>.FromConverter(index => Math.Pow(10.0, index)));
            return SeqModule.Last(SeqModule.TakeWhile(FSharpFunc<double, bool>.FromConverter(power => power < value), powersOfTen));
        }

        internal static void SetClipboardText(object str)
        {
            string text;
            if (str == null)
            {
                text = "";
            }
            else
            {
                var formattable = str as IFormattable;
                text = formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : str.ToString();
            }
            Clipboard.SetText(text);
        }
    }
}
