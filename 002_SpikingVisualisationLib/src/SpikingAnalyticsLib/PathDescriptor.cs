using System;
using Microsoft.FSharp.Core;

namespace SpikingAnalyticsLib
{
    /// <summary>
    /// The folder and file name of a file to save.
    /// </summary>
    public class PathDescriptor
    {
        public PathDescriptor(string folder, string fileName)
        {
            Folder = folder;
            FileName = fileName;
        }

        public string Folder { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// None for null, else Some((folder, fileName)).
        /// </summary>
        public static FSharpOption<Tuple<string, string>> OptionalPath(PathDescriptor path)
        {
            return path == null ? FSharpOption<Tuple<string, string>>.None : FSharpOption<Tuple<string, string>>.Some(Tuple.Create(path.Folder, path.FileName));
        }
    }
}
