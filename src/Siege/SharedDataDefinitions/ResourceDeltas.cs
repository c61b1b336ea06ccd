/*
 * Pairs a type string with a public string-to-string dictionary of differences, which the
 * constructor leaves null.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ResourceDeltas
    {
        public Dictionary<string, string> Diffs;
        public ResourceDeltas()
        {

        }
        public string Type { get; set; }
    }
}
