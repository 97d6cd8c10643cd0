// The host's part, for trying the add-in here: it loads the add-in as the GIS host does, then fills
// an in-memory map and clicks the ribbon buttons as standard input says. It is not the host program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using Cadcorp.SIS.GisLink.Library;

namespace Cadcorp.CopyAttributes.Example
{
    /// <summary>
    /// Reads one command a line: dataset, overlay, item, select, click and show.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Loads the add-in before reading any input, so every command runs against the buttons it
        /// added. Commands are read until end of input, and each one changes the single map or
        /// clicks a button on it.
        /// </summary>
        public static void Main()
        {
            // One application is handed to every add-in program class, so any buttons they add end
            // up in its one ribbon group.
            SisApplication application = new SisApplication();
            string addinFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Addins", "Copy Attributes");

            // The add-in's own dependencies are found in its folder, as the host finds them.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string path = Path.Combine(addinFolder, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            // Only types that carry the attribute themselves are created, since inherited marks
            // are ignored. Each one needs a constructor that takes a SisApplication.
            foreach (Type type in Assembly.LoadFrom(Path.Combine(addinFolder, "Cadcorp.CopyAttributes.dll")).GetTypes().Where(t => t.IsDefined(typeof(GisLinkProgramAttribute), false)))
            {
                // The instance is not kept, so anything it does must be wired into the application
                // while it is being constructed.
                Activator.CreateInstance(type, application);
            }

            // The group is read only after every marked type has run, so it shows all the buttons.
            SisRibbonGroup group = application.RibbonGroup;
            Console.WriteLine("Ribbon group: " + group.Text);
            ShowButtons(group);

            // The map starts empty; the dataset, overlay and item commands fill it before any
            // click can find a selection.
            MapManager map = new MapManager();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped before they are echoed, so
                // they leave no trace in the output.
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                // RemoveEmptyEntries collapses runs of spaces. Because the trimmed line is not
                // empty, words[0] always exists.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (words[0])
                    {
                        case "dataset":
                            // "dataset 1 _class$=AMemoryDts" calls AddDataset(1,
                            // ["_class$=AMemoryDts"]). Every word after the id is a NAME=VALUE
                            // pair.
                            map.AddDataset(int.Parse(words[1]), words.Skip(2).ToArray());
                            break;
                        case "overlay":
                            // The overlay's own id comes first and the dataset it shows second, as
                            // in "overlay 1 1 _status&=3".
                            map.AddOverlay(int.Parse(words[1]), int.Parse(words[2]), words.Skip(3).ToArray());
                            break;
                        case "item":
                            // Item ids share no number space with overlays or datasets. The second
                            // number names the item's dataset.
                            map.AddItem(int.Parse(words[1]), int.Parse(words[2]), words.Skip(3).ToArray());
                            break;
                        case "select":
                            // Order is kept, so "select 11 10" makes item 11 the first selected
                            // and item 10 the second.
                            map.Select(words.Skip(1).Select(int.Parse).ToArray());
                            break;
                        case "click":
                            // Button titles contain spaces, so the remaining words are joined
                            // again: "click Copy Selected" looks up "Copy Selected".
                            Click(group, map, string.Join(" ", words.Skip(1)));
                            break;
                        case "show":
                            Show(group, map);
                            break;
                        default:
                            Console.WriteLine("Unknown command: " + words[0]);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Missing words, unparsable numbers, unknown ids and exceptions thrown by a
                    // button handler all end up here. The loop then goes on to the next line.
                    Console.WriteLine("Cannot read the line: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Refuses the click, as the host does, when the button is disabled or the selection count
        /// is outside its bounds (MaxSelection 0: no upper bound).
        /// </summary>
        private static void Click(SisRibbonGroup group, MapManager map, string title)
        {
            // Titles must match exactly, including case.
            SisRibbonButton button = group.Controls.FirstOrDefault(b => b.Title == title);
            int selected = map.GetNumSelEx();
            if (button == null)
            {
                Console.WriteLine("No button titled " + title);
            }
            else if (!button.Enabled)
            {
                Console.WriteLine(title + " is disabled");
            }
            else if (selected < button.MinSelection || (button.MaxSelection > 0 && selected > button.MaxSelection))
            {
                // With MinSelection 2 and 1 item selected, the click is refused here. With
                // MaxSelection 0 and 5 items selected it is allowed, because 0 sets no upper
                // bound.
                Console.WriteLine(title + " does not take " + selected + " selected features");
            }
            else
            {
                // A new SisClickArgs is built on every click, but they all wrap the same map.
                // Lists and the selection therefore carry over from one click to the next.
                button.Click(new SisClickArgs(map));
            }
        }

        private static void Show(SisRibbonGroup group, MapManager map)
        {
            // ItemIds comes from a SortedDictionary, so items are listed by ascending id.
            foreach (int id in map.ItemIds)
            {
                // The invariant culture makes 12.5 print as "12.5" whatever the machine's locale.
                IEnumerable<string> values = map.ItemValues(id).Select(v => v.Key + "=" + Convert.ToString(v.Value, CultureInfo.InvariantCulture));
                Console.WriteLine("  item " + id + ": " + string.Join(" ", values));
            }
            // Buttons are printed after the items, so a change in Enabled or Selected made by the
            // last click shows up.
            ShowButtons(group);
        }

        private static void ShowButtons(SisRibbonGroup group)
        {
            foreach (SisRibbonButton button in group.Controls)
            {
                Console.WriteLine("  button " + button.Title + ": Enabled=" + button.Enabled + " Selected=" + button.Selected);
            }
        }
    }
}
