/*
 * Compares the column names of the dataset that holds the first item of a named list with the
 * column names of another dataset, upper-casing both so case is ignored, and grades the overlap as
 * complete, partial or none through CompareLists.
 */
using System;

using Cadcorp.SIS.GisLink.Library;
using Cadcorp.CopyAttributes.Properties;

namespace Cadcorp.CopyAttributes
{
    internal class CursorCursorComparator : ComparisonStrategy
    {
        public override MatchTypes CompareAttributes(MapManager sis, String primaryItemList, int comparisonDatasetID)
        {
            int primaryDatasetID;
            string primaryColList = String.Empty;
            string compareColList = String.Empty;

            try
            {
                sis.OpenList(primaryItemList, 0);
                primaryDatasetID = sis.GetDataset();
                sis.CloseItem();

                primaryColList = sis.GetStr(6, primaryDatasetID, "_columns$");
                compareColList = sis.GetStr(6, comparisonDatasetID, "_columns$");
            }
            catch (Exception)
            {
                // Undefined attribute or dataset id
            }

            // If the read fails before the primary column string is set, that string stays empty
            // and its split has no entries, so CompareLists counts zero matches and returns
            // NoMatch.
            string[] primarySplit = primaryColList.Trim().ToUpper().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] compareSplit = compareColList.Trim().ToUpper().Split(',');
            
            return this.CompareLists(primarySplit, compareSplit);
        }
    }
}
