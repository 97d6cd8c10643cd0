/*
 * Compares the attribute names of the first item in a named list with the column names of a
 * dataset, ignoring case and each attribute's type suffix, and grades the overlap through
 * CompareLists.
 */
using System;

using Cadcorp.SIS.GisLink.Library;
using Cadcorp.CopyAttributes.Properties;

namespace Cadcorp.CopyAttributes
{
    internal class MemoryCursorComparator : ComparisonStrategy
    {
        public override MatchTypes CompareAttributes(MapManager sis, String primaryItemList, int comparisonDatasetID)
        {
            string primaryAttrList = String.Empty;
            string compareColList = String.Empty;

            try
            {
                primaryAttrList = sis.GetListItemStr(primaryItemList, 0, "_attributes$");
                compareColList = sis.GetStr(6, comparisonDatasetID, "_columns$");
            }
            catch (Exception)
            {
                // Undefined attribute or dataset id
            }
            
            // Attribute names are split on spaces and columns on commas. For example, attributes
            // NAME$ AREA# against columns NAME,POP become NAME and AREA; one of the two is found,
            // so the result is PartialMatch.
            string[] primarySplit = primaryAttrList.Trim().ToUpper().Split(' ');
            string[] compareSplit = compareColList.Trim().ToUpper().Split(',');
            for (int j = 0; j < primarySplit.Length; j++)
            {
                primarySplit[j] = primarySplit[j].TrimEnd('$', '&', '#', '@'); // Attribute type is not exluded by the cursor column name definition
            }

            return CompareLists(primarySplit, compareSplit);
        }
    }
}
