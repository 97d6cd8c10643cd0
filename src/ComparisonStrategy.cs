using System;
using System.Collections.Generic;
using System.Linq;

using Cadcorp.SIS.GisLink.Library;

namespace Cadcorp.CopyAttributes
{
    /// <summary>
    /// A strategy for judging how far a source's attribute names are covered by a cursor dataset's
    /// columns.
    /// </summary>
    abstract class ComparisonStrategy
    {
        public abstract MatchTypes CompareAttributes(MapManager sis, String primaryItemList, int comparisonDatasetID);

        /// <summary> Simply compares the given lists. i.e. if all values in the first list are in the second </summary>
        /// <param name="primaryList">List to check completeness against</param>
        /// <param name="comparisonList">List to check against</param>
        /// <returns>MatchType of CompleteMatch, PartialMatch or NoMatch.</returns>
        protected internal MatchTypes CompareLists(string[] primaryList, string[] comparisonList)
        {
            int matchCount = 0;

            foreach (string str in primaryList)
            {
                if (comparisonList.Contains(str))
                {
                    matchCount++;
                }
            }

            // Only entries of primaryList are counted, so extra columns in comparisonList never
            // reduce the match. Duplicates in primaryList are each counted.
            if (matchCount == 0)
            {
                return MatchTypes.NoMatch;
            }
            else if (matchCount == primaryList.Count())
            {
                return MatchTypes.CompleteMatch;
            }
            else
            {
                return MatchTypes.PartialMatch;
            }
        }
    }

    /// <summary>
    /// The numeric values order the results, with a higher value meaning a better match.
    /// </summary>
    public enum MatchTypes
    {
        CompleteMatch = 2,
        PartialMatch = 1,
        NoMatch = 0
    }
}
