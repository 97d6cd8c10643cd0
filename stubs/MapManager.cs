// Stand-in for the GIS host's add-in library: an in-memory map in place of the host's map and its
// datasets. It is not the host program; it holds only the calls that the add-in makes, plus the
// few that a host (the example, or a test) needs to fill the map and set the selection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cadcorp.SIS.GisLink.Library
{
    /// <summary>
    /// Datasets, overlays and items, each a set of named values whose last character gives the
    /// type: $ text, &amp; integer, # float, @ property, % data. Reading a name that an object
    /// lacks throws.
    /// </summary>
    public class MapManager : IDisposable
    {
        private class MapObject
        {
            public int Dataset;
            public bool IsItem;
            public Dictionary<string, object> Values = new Dictionary<string, object>();
        }

        private readonly SortedDictionary<int, MapObject> datasets = new SortedDictionary<int, MapObject>();
        private readonly SortedDictionary<int, MapObject> overlays = new SortedDictionary<int, MapObject>();
        private readonly SortedDictionary<int, MapObject> items = new SortedDictionary<int, MapObject>();
        private readonly Dictionary<string, List<MapObject>> lists = new Dictionary<string, List<MapObject>>();
        private readonly List<MapObject> openItems = new List<MapObject>();
        private List<MapObject> selection = new List<MapObject>();

        /// <summary>
        /// Adds a dataset; each value is NAME=VALUE, its type taken from the name's suffix.
        /// </summary>
        public void AddDataset(int id, params string[] values)
        {
            this.datasets[id] = Create(-1, false, values);
        }

        /// <summary>
        /// Adds an overlay that shows the given dataset.
        /// </summary>
        public void AddOverlay(int id, int dataset, params string[] values)
        {
            this.overlays[id] = Create(dataset, false, values);
        }

        public void AddItem(int id, int dataset, params string[] values)
        {
            this.items[id] = Create(dataset, true, values);
        }

        /// <summary>
        /// Sets the selection to these items, in this order.
        /// </summary>
        public void Select(params int[] ids)
        {
            this.selection = ids.Select(id => this.items[id]).ToList();
        }

        public IEnumerable<int> ItemIds
        {
            get { return this.items.Keys; }
        }

        public IDictionary<string, object> ItemValues(int id)
        {
            return this.items[id].Values;
        }

        private static MapObject Create(int dataset, bool isItem, string[] values)
        {
            MapObject obj = new MapObject { Dataset = dataset, IsItem = isItem };
            foreach (string pair in values)
            {
                int split = pair.IndexOf('=');
                if (split < 1)
                {
                    throw new FormatException("Expected NAME=VALUE: " + pair);
                }
                string name = pair.Substring(0, split);
                string text = pair.Substring(split + 1);
                switch (name[name.Length - 1])
                {
                    case '&':
                        obj.Values[name] = int.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    case '#':
                        obj.Values[name] = double.Parse(text, CultureInfo.InvariantCulture);
                        break;
                    default:
                        obj.Values[name] = text;
                        break;
                }
            }
            return obj;
        }

        /// <summary>
        /// objType 0 is the open item (index 0: the one opened last), 5 an overlay and 6 a dataset
        /// by id.
        /// </summary>
        private object Get(int objType, int index, string name)
        {
            MapObject obj;
            switch (objType)
            {
                case 0:
                    obj = this.openItems[this.openItems.Count - 1 - index];
                    break;
                case 5:
                    obj = this.overlays[index];
                    break;
                case 6:
                    obj = this.datasets[index];
                    break;
                default:
                    throw new ArgumentException("Unknown object type " + objType);
            }
            return Read(obj, name);
        }

        private static object Read(MapObject obj, string name)
        {
            if (obj.IsItem && name == "_attributes$")
            {
                return string.Join(" ", obj.Values.Keys.Where(key => !key.StartsWith("_")));
            }
            if (!obj.IsItem && name == "_properties$")
            {
                return string.Join(" ", obj.Values.Keys);
            }
            object value;
            if (!obj.Values.TryGetValue(name, out value))
            {
                throw new ArgumentException("The object has no value " + name);
            }
            return value;
        }

        public string GetStr(int objType, int index, string name)
        {
            return Convert.ToString(Get(objType, index, name), CultureInfo.InvariantCulture);
        }

        public int GetInt(int objType, int index, string name)
        {
            return Convert.ToInt32(Get(objType, index, name), CultureInfo.InvariantCulture);
        }

        public double GetFlt(int objType, int index, string name)
        {
            return Convert.ToDouble(Get(objType, index, name), CultureInfo.InvariantCulture);
        }

        public object GetProperty(int objType, int index, string name)
        {
            return Get(objType, index, name);
        }

        private List<MapObject> List(string list)
        {
            List<MapObject> found;
            return this.lists.TryGetValue(list, out found) ? found : new List<MapObject>();
        }

        public void OpenSel(int n)
        {
            this.openItems.Add(this.selection[n]);
        }

        public void OpenList(string list, int n)
        {
            this.openItems.Add(List(list)[n]);
        }

        public void CloseItem()
        {
            this.openItems.RemoveAt(this.openItems.Count - 1);
        }

        public int GetDataset()
        {
            return this.openItems[this.openItems.Count - 1].Dataset;
        }

        public void AddToList(string list)
        {
            List<MapObject> listed = List(list);
            listed.Add(this.openItems[this.openItems.Count - 1]);
            this.lists[list] = listed;
        }

        public int GetNumSelEx()
        {
            return this.selection.Count;
        }

        public void CreateListFromSelection(string list)
        {
            this.lists[list] = new List<MapObject>(this.selection);
        }

        public void EmptyList(string list)
        {
            this.lists.Remove(list);
        }

        public string GetListItemStr(string list, int n, string name)
        {
            return Convert.ToString(Read(List(list)[n], name), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// For each dataset in the list, in order, its id and how many of the list's items it
        /// holds, all joined by colons: "3:1:5:2".
        /// </summary>
        public string GetListDetails(string list)
        {
            return string.Join(":", List(list).GroupBy(item => item.Dataset).Select(group => group.Key + ":" + group.Count()));
        }

        public void SetListStr(string list, string name, string value)
        {
            SetList(list, name, value);
        }

        public void SetListInt(string list, string name, int value)
        {
            SetList(list, name, value);
        }

        public void SetListFlt(string list, string name, double value)
        {
            SetList(list, name, value);
        }

        public void SetListProperty(string list, string name, object value)
        {
            SetList(list, name, value);
        }

        /// <summary>
        /// An item whose dataset has _columns$ takes only a name whose column it has (type suffix
        /// removed, case ignored), as a database table has fixed columns.
        /// </summary>
        private void SetList(string list, string name, object value)
        {
            string column = name.TrimEnd('$', '&', '#', '@', '%').ToUpperInvariant();
            foreach (MapObject item in List(list))
            {
                object columns;
                if (!this.datasets[item.Dataset].Values.TryGetValue("_columns$", out columns)
                    || columns.ToString().ToUpperInvariant().Split(',').Select(c => c.Trim()).Contains(column))
                {
                    item.Values[name] = value;
                }
            }
        }

        /// <summary>
        /// The id of the next overlay after the given one that shows the dataset, else -1.
        /// </summary>
        public int FindDatasetOverlay(int dataset, int after, int n)
        {
            foreach (KeyValuePair<int, MapObject> overlay in this.overlays)
            {
                if (overlay.Key > after && overlay.Value.Dataset == dataset)
                {
                    return overlay.Key;
                }
            }
            return -1;
        }

        /// <summary>
        /// Releases nothing: the map outlives each click.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
