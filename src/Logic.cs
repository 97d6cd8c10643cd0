/*
 * Holds the attribute copying rules behind the ribbon handlers, working on named SIS lists whose
 * first item is the source. doCopyWithCursorCheck first checks that both lists have items and
 * finds which target datasets are cursor datasets. When there are any, it compares attribute or
 * column names before copying, picking a comparator by whether the source is in a cursor dataset
 * too. copyAttributes then reads each typed attribute of the source item and writes it to the
 * target list. The remaining helpers parse list details into dataset ids, walk dataset overlays
 * for the editability check, and report failures as InvalidOperationException, mostly with
 * localised messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cadcorp.SIS.GisLink.Library;
using Cadcorp.CopyAttributes.Properties;

namespace Cadcorp.CopyAttributes
{
    public class Logic
    {
        private Dictionary<String, String> localisation;

        public Logic(Dictionary<String, String> localDict)
        {
            this.localisation = localDict;
        }

        /// <summary>
        /// Throws InvalidOperationException when either list is empty or unreadable. With no cursor
        /// dataset among the targets it copies at once. A partial match still copies and then
        /// warns; no match only warns and leaves the targets untouched.
        /// </summary>
        public void doCopyWithCursorCheck(MapManager sis, string copyList, string pasteList)
        {
            if (!this.listHasItems(sis, copyList) || !this.listHasItems(sis, pasteList))
            {
                throw new InvalidOperationException(this.localisation["ErrorFeatureNotExist"]);
            }

            ComparisonStrategy comparator;
            List<int> PasteCursorDatasets = getCursorDatasetsInList(sis, pasteList);
            List<int> CopyCursorDatasets = getCursorDatasetsInList(sis, copyList);

            if (PasteCursorDatasets.Count() == 0) // There is no memory cursor so skip checks
            {
                this.copyAttributes(sis, copyList, pasteList);
                return;
            }

            // A source that is itself in a cursor dataset is compared column list to column list.
            // Otherwise its attribute names, with type suffixes stripped, are compared with the
            // target columns.
            if (CopyCursorDatasets.Count() > 0)
            {
                comparator = new CursorCursorComparator();
            }
            else
            {
                comparator = new MemoryCursorComparator();
            }

            MatchTypes compareResult = this.compareMultipleDatasetAttributes(sis, copyList, PasteCursorDatasets, comparator);

            switch(compareResult)
            {
                case MatchTypes.CompleteMatch:
                    copyAttributes(sis, copyList, pasteList);
                    break;
                case MatchTypes.PartialMatch:
                    copyAttributes(sis, copyList, pasteList);
                    GUI.showErrorBox(this.localisation["RibbonGroupText"], this.localisation["ErrorCursorAttrPartialMatch"]);
                    break;
                case MatchTypes.NoMatch:
                    GUI.showErrorBox(this.localisation["RibbonGroupText"], this.localisation["ErrorCursorAttrNoMatch"]);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// GetListDetails returning null, returning empty text or throwing all count as an empty
        /// list.
        /// </summary>
        private Boolean listHasItems(MapManager sis, String listName)
        {
            try // Test that the specified list has items
            {
                if (String.IsNullOrEmpty(sis.GetListDetails(listName)))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Grades the source against each target cursor dataset in turn. Any PartialMatch, or any
        /// result that differs from the first, gives PartialMatch and stops the loop; otherwise the
        /// shared result is returned. For example, CompleteMatch then NoMatch gives PartialMatch,
        /// while NoMatch for two datasets gives NoMatch. An empty id list would return
        /// CompleteMatch, but the caller only passes a non-empty one.
        /// </summary>
        private MatchTypes compareMultipleDatasetAttributes(MapManager sis, String copyList, List<int> pasteCursorDatasets, ComparisonStrategy comparator)
        {
            MatchTypes lowestMatchType = MatchTypes.CompleteMatch;
            MatchTypes firstResult = MatchTypes.NoMatch;

            for (int i = 0; i < pasteCursorDatasets.Count; i++)
            {
                MatchTypes compareResult = comparator.CompareAttributes(sis, copyList, pasteCursorDatasets[i]);

                if (i == 0)
                {
                    firstResult = compareResult;
                }

                // Compare every dataset to the first in the list
                if (compareResult == MatchTypes.PartialMatch || compareResult != firstResult) // Partial match is the lowest match type so set this and return
                {
                    lowestMatchType = MatchTypes.PartialMatch;
                    break;
                }
                else
                {
                    lowestMatchType = compareResult;
                    firstResult = compareResult;
                }
            }

            return lowestMatchType;
        }

        /// <summary>
        /// Keeps only the ids that isCursorDataset accepts, in list order; ids whose check throws
        /// are left out, and duplicate ids are kept.
        /// </summary>
        private List<int> getCursorDatasetsInList(MapManager sis, String listName)
        {
            List<int> datasetsInList = getDatasetIDsFromList(sis, listName);
            List<int> cursorDatasetsInList= new List<int>();

            foreach (int DatasetID in datasetsInList)
            {
                try
                {
                    if (isCursorDataset(sis, DatasetID))
                    {
                        cursorDatasetsInList.Add(DatasetID);
                    }
                }
                catch (Exception)
                {
                    // Undefined dataset id
                }
            }

            return cursorDatasetsInList;
        }
        
        /// <summary>
        /// A dataset that lists _bSQLBased&amp; among its properties is decided by that integer,
        /// where any non-zero value means true. Otherwise, one of the four listed class names
        /// counts as a cursor dataset. Any failure while reading leaves the flag at 0, so the
        /// result is false.
        /// </summary>
        private Boolean isCursorDataset(MapManager sis, int nDataset)
        {
            int bSQLBased = 0;
            try
            {
                if (sis.GetStr(6, nDataset, "_properties$").Trim().Split(' ').Contains("_bSQLBased&"))
                {
                    bSQLBased = sis.GetInt(6, nDataset, "_bSQLBased&");
                }
                else
                {
                    string datasetClass = sis.GetStr(6, nDataset, "_class$");

                    if (datasetClass == "ASQLServerCursorDts" 
                        || datasetClass == "AOracleSpatialCursorDts" 
                        || datasetClass == "APostGisCursorDts" 
                        || datasetClass == "ACursorDts")
                    {
                        bSQLBased = 1;
                    }
                }
            }
            catch (Exception)
            {
                // Undefined dataset id
            }

            return Convert.ToBoolean(bSQLBased);
        }

        /// <summary>
        /// The arguments are positions in the current selection. Each item is opened, appended to
        /// its list and closed before the next one is opened.
        /// </summary>
        public void addSelectedItemsToNamedLists(MapManager sis, int Copy_nItem, int Paste_nItem)
        {
            sis.OpenSel(Copy_nItem);
            sis.AddToList(CopyAttributes.Consts.COPY_FROM);
            sis.CloseItem();
            sis.OpenSel(Paste_nItem);
            sis.AddToList(CopyAttributes.Consts.PASTE_TO);
            sis.CloseItem();
        }

        /// <summary>
        /// If reading the names fails, the error is shown and attrList stays empty, so nothing is
        /// copied. The last character of each name picks the typed getter and setter: NAME$ is read
        /// with GetStr and written with SetListStr, while % names and unknown suffixes are skipped.
        /// </summary>
        private void copyAttributes(MapManager sis, string fromList, string toList)
        {
            string[] attrList = new string[0];

            try
            {
                attrList = this.getAttributeNamesFromList(sis, fromList, 0);
            }
            catch (InvalidOperationException ex)
            {
                GUI.showErrorBox(this.localisation["RibbonGroupText"], ex.Message);
            }

            foreach (string attr in attrList)
            {
                // The source item is reopened for each attribute and closed at the end of the
                // iteration, so every read targets item 0 of fromList.
                sis.OpenList(fromList, 0);

                char attrType = attr[attr.Length -1];

                switch (attrType)
                {
                    case '%': // Data
                        break;
                    case '$': // Text
                        string strAttr = sis.GetStr(0, 0, attr);
                        sis.SetListStr(toList, attr, strAttr);
                        break;
                    case '&': // Integer
                        int intAttr = sis.GetInt(0, 0, attr);
                        sis.SetListInt(toList, attr, intAttr);
                        break;
                    case '#': // Float
                        double fltAttr = sis.GetFlt(0, 0, attr);
                        sis.SetListFlt(toList, attr, fltAttr);
                        break;
                    case '@': // Property
                        object objAttr = sis.GetProperty(0, 0, attr);
                        sis.SetListProperty(toList, attr, objAttr);
                        break;
                    default:
                        break;
                }

                sis.CloseItem();
            }
        }

        /// <summary>
        /// Opens the item at listIndex and reads its space-separated _attributes$ string. A failed
        /// open throws the localised missing-feature message, and a failed or empty read throws the
        /// no-attributes message, so a returned array always comes from a non-empty string.
        /// </summary>
        public string[] getAttributeNamesFromList(MapManager sis, string listName, int listIndex)
        {
            string attributes = "";

            try
            {
               sis.OpenList(listName, listIndex);
            }
            catch (Exception)
            {
                throw new InvalidOperationException(this.localisation["ErrorFeatureNotExist"]);
            }

            try
            {
                attributes = sis.GetStr(0, 0, "_attributes$");
                sis.CloseItem();
            }
            catch (Exception)
            {
                // Undefined attribute
            }

            if (String.IsNullOrEmpty(attributes))
            {
                throw new InvalidOperationException(this.localisation["ErrorFeatureNoAttributes"]);
            }

            return attributes.Trim().Split(' ');
        }
        
        /// <summary>
        /// True only when every dataset in the list has at least one overlay whose status is at
        /// least minStatus. A dataset with no overlays shows an error and is skipped, not counted
        /// as failing; an empty or unreadable list has no dataset to fail.
        /// </summary>
        public Boolean isListMinStatus(MapManager sis, string listName, int minStatus)
        {

            List<int> Datasets = this.getDatasetIDsFromList(sis, listName);

            foreach (int DatasetID in Datasets ?? new List<int>())
            {
                Boolean minStatusMet = false;

                try
                {
                    List<int> Overlays = this.getOverlayIDsFromDataset(sis, DatasetID);

                    foreach (int OverlayID in Overlays)
                    {
                        // One overlay meeting the threshold is enough; the loop keeps going but
                        // never clears the flag again.
                        if (sis.GetInt(5, OverlayID, "_status&") >= minStatus)
                        {
                            minStatusMet = true;
                        }
                    }

                    if (!minStatusMet)
                    {
                        return false;
                    }
                }
                catch (InvalidOperationException ex)
                {
                    GUI.showErrorBox(this.localisation["RibbonGroupText"], ex.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Collects the dataset's overlays by passing the previous overlay id back as the starting
        /// point, beginning from -1, until -1 comes back. An empty result throws
        /// InvalidOperationException, which isListMinStatus catches and shows.
        /// </summary>
        private List<int> getOverlayIDsFromDataset(MapManager sis, int id)
        {
            List<int> overlayIdsList = new List<int>();
            int ovlId = -1;

            do
            {
                ovlId = sis.FindDatasetOverlay(id, ovlId, 1);
                if (ovlId != -1)
                {
                    overlayIdsList.Add(ovlId);
                }

            } while (ovlId != -1);

            if (overlayIdsList.Count() == 0)
            {
                throw new InvalidOperationException("Inconsistent state. No overlays linked to dataset.");
            }

            return overlayIdsList;
        }


        /// <summary>
        /// Splits the list details on colons and parses the fields at even positions 0, 2, 4 and so
        /// on as dataset ids; details "3:1:5:2" give 3 and 5. Any failure returns null rather than
        /// an empty list. This includes an empty string, whose single empty field cannot be parsed.
        /// </summary>
        private List<int> getDatasetIDsFromList(MapManager sis, string listName)
        {
            try
            {
                string[] splitDatasetList = sis.GetListDetails(listName).Split(':');
                List<int> datasetIdsList = new List<int>();
                for (int i = 0; i < splitDatasetList.Count(); i += 2)
                {
                    datasetIdsList.Add(Int32.Parse(splitDatasetList[i]));
                }
                return datasetIdsList;
            }
            catch (Exception)
            {
                // Undefined list
                return null;
            }
        }
    }
}
