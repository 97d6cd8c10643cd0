/*
 * Tests the add-in through the host's own path: a Loader is built on a fresh application, a small
 * map is filled, buttons are clicked by title, and the tests check item values, button states and
 * how many error boxes appeared. xUnit creates a new class instance for every test, so the
 * application and map are never shared; only the strings copy on disk persists between tests.
 * Error boxes are counted by a WinForms timer that closes every open form captioned "Copy
 * Attributes". Parallel runs are turned off because the strings file and the process-wide list of
 * open forms are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Cadcorp.SIS.GisLink.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cadcorp.CopyAttributes.Tests
{
    /// <summary>
    /// Each test loads the add-in as the host does, on a stand-in map, and clicks its buttons.
    /// </summary>
    public class AddinTests
    {
        /// <summary>
        /// The strings copy lives under the temp folder, not the user's real app-data folder.
        /// </summary>
        private static readonly string AppData = Path.Combine(Path.GetTempPath(), "CopyAttributesTests");
        private static readonly string StringsCopy = Path.Combine(AppData, "Cadcorp Copy Attributes", "Localisation.resx");

        private readonly SisApplication application = new SisApplication();
        private readonly MapManager map = new MapManager();

        /// <summary>
        /// A static constructor runs before the first instance is made, so the variable is already
        /// set before any Loader reads the app-data path.
        /// </summary>
        static AddinTests()
        {
            // Under Mono the app-data folder follows XDG_CONFIG_HOME, so the user's own copy is left alone.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        public AddinTests()
        {
            // The Loader object itself is discarded; its effect is checked only through the ribbon
            // group it fills.
            new Loader(this.application);
            this.map.AddDataset(1, "_class$=AMemoryDts");
            // Status 3 is what these tests treat as editable; the refusal test uses 2 for the
            // opposite case.
            this.map.AddOverlay(1, 1, "_status&=3");
            // PHOTO% has the data suffix, which the copy test expects to be left behind.
            this.map.AddItem(10, 1, "_class$=Point", "NAME$=Oak", "HEIGHT#=12.5", "PHOTO%=oak.jpg");
            this.map.AddItem(11, 1, "_class$=Point", "NAME$=Ash");
        }

        private SisRibbonButton Button(string title)
        {
            // Single throws on no match and on duplicates, so every lookup also checks that titles
            // are unique.
            return this.application.RibbonGroup.Controls.Single(b => b.Title == title);
        }

        private IDictionary<string, object> Item(int id)
        {
            return this.map.ItemValues(id);
        }

        /// <summary>
        /// Clicks the button with these items selected and returns the error boxes it showed, each
        /// closed as a user would by a timer that runs inside the box's own message loop.
        /// </summary>
        private int Click(string title, params int[] selection)
        {
            // The first id given is the first item selected; the Copy Attributes tests pass the
            // target first and the source second.
            this.map.Select(selection);
            List<Form> boxes = new List<Form>();
            // A WinForms timer ticks only through a message loop. MessageBox.Show runs its own
            // modal loop, so the timer fires while a box is open.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a snapshot before any form is closed. The Contains check stops
                    // a box that is still closing from being counted twice.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Copy Attributes" && !boxes.Contains(f)).ToList())
                    {
                        boxes.Add(box);
                        box.Close();
                    }
                };
                timer.Start();
                // The click runs synchronously, and the timer is disposed right after it. Only
                // boxes shown during this click are counted.
                this.Button(title).Click(new SisClickArgs(this.map));
            }
            return boxes.Count;
        }

        [Fact]
        public void LoadBuildsTheRibbonGroupFromTheShippedStrings()
        {
            Assert.Equal("Copy Attributes", this.application.RibbonGroup.Text);
            Assert.Equal(new[] { "Copy Attributes", "Copy Selected", "Paste Multiple" }, this.application.RibbonGroup.Controls.Select(b => b.Title));
            // Paste Multiple starts disabled because no source has been saved yet.
            Assert.Equal(new[] { true, true, false }, this.application.RibbonGroup.Controls.Select(b => b.Enabled));
        }

        [Fact]
        public void StringsAreCopiedToAppDataOnceAndReadFromThere()
        {
            // Deleting the copy forces the load that follows to write it again from the shipped
            // file.
            File.Delete(StringsCopy);
            new Loader(new SisApplication());
            Assert.Equal(File.ReadAllText(@"Addins/Copy Attributes/Localisation.resx"), File.ReadAllText(StringsCopy));

            string edited = File.ReadAllText(StringsCopy);
            // Only the copy is edited. If the second load shows the edited caption, the strings
            // were read from the copy and the copy was not overwritten.
            File.WriteAllText(StringsCopy, edited.Replace("<value>Copy Attributes</value>", "<value>Attribute kopieren</value>"));
            try
            {
                SisApplication second = new SisApplication();
                new Loader(second);
                Assert.Equal("Attribute kopieren", second.RibbonGroup.Text);
            }
            finally
            {
                // The English text is restored because other tests look buttons up by their
                // English titles.
                File.WriteAllText(StringsCopy, edited);
            }
        }

        /// <summary>
        /// A source saved by Copy Selected is dropped, not taken as this copy's source.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CopyAttributesCopiesTheSecondSelectedOntoTheFirstButNotData(bool sourceSaved)
        {
            if (sourceSaved)
            {
                this.Click("Copy Selected", 11);
            }
            // Item 11 is the target and item 10 the source. Zero boxes means no error or warning
            // was shown.
            Assert.Equal(0, this.Click("Copy Attributes", 11, 10));
            Assert.Equal("Oak", Item(11)["NAME$"]);
            Assert.Equal(12.5, Item(11)["HEIGHT#"]);
            Assert.False(Item(11).ContainsKey("PHOTO%"));
            // Even when a source was saved first, Copy Attributes leaves Paste Multiple disabled.
            Assert.False(this.Button("Paste Multiple").Enabled);
        }

        [Theory]
        [InlineData(12, 11)]
        [InlineData(11, 12)]
        public void ASelectedGroupIsTheSourceInEitherPosition(int first, int second)
        {
            // Whichever position the group takes in the selection, it is the source and item 11
            // receives "Grove".
            this.map.AddItem(12, 1, "_class$=Group", "NAME$=Grove");
            this.Click("Copy Attributes", first, second);
            Assert.Equal("Grove", Item(11)["NAME$"]);
        }

        [Fact]
        public void CopyAttributesRefusesATargetWithNoEditableOverlay()
        {
            this.map.AddDataset(2, "_class$=AMemoryDts");
            this.map.AddOverlay(2, 2, "_status&=2");
            this.map.AddItem(20, 2, "_class$=Point", "NAME$=Elm");
            // Overlay 2 has status 2, so the test expects one error box and item 20 left
            // unchanged.
            Assert.Equal(1, this.Click("Copy Attributes", 20, 10));
            Assert.Equal("Elm", Item(20)["NAME$"]);
        }

        /// <summary>
        /// A memory source's names, suffix removed and case ignored, against the cursor target's
        /// columns: all copy, some copy then warn, none copy nothing and show an error.
        /// </summary>
        [Theory]
        [InlineData("name,height", 0, "Oak")]
        [InlineData("NAME,WIDTH", 1, "Oak")]
        [InlineData("WIDTH", 1, "Elm")]
        public void CursorTargetsCopyByHowFarTheirColumnsMatch(string columns, int boxes, string name)
        {
            // Item 10 is replaced without PHOTO%, leaving NAME$ and HEIGHT# to compare.
            // "name,height" matches both, so there are no boxes. "NAME,WIDTH" copies NAME and
            // warns once. With "WIDTH" nothing matches, one error box appears and "Elm" stays.
            this.map.AddItem(10, 1, "_class$=Point", "NAME$=Oak", "HEIGHT#=12.5");
            this.map.AddDataset(2, "_class$=ACursorDts", "_columns$=" + columns);
            this.map.AddOverlay(2, 2, "_status&=3");
            this.map.AddItem(20, 2, "_class$=Point", "NAME$=Elm");
            Assert.Equal(boxes, this.Click("Copy Attributes", 20, 10));
            Assert.Equal(name, Item(20)["NAME$"]);
        }

        /// <summary>
        /// Columns that cannot be read match nothing.
        /// </summary>
        [Theory]
        [InlineData("_columns$=NAME,AGE", "_columns$=NAME", "Elm")]
        [InlineData("_bSQLBased&=1", "_bSQLBased&=1", "Yew")]
        public void ACursorSourceIsComparedByItsColumns(string sourceColumns, string targetColumns, string name)
        {
            this.map.AddDataset(2, "_class$=ACursorDts", sourceColumns);
            this.map.AddOverlay(2, 2, "_status&=3");
            this.map.AddItem(20, 2, "_class$=Point", "NAME$=Elm");
            this.map.AddDataset(3, "_class$=ACursorDts", targetColumns);
            this.map.AddOverlay(3, 3, "_status&=3");
            this.map.AddItem(30, 3, "_class$=Point", "NAME$=Yew");
            // In the first case NAME matches and AGE does not, so NAME is copied with one warning.
            // In the second neither dataset has _columns$, so nothing matches and "Yew" stays.
            Assert.Equal(1, this.Click("Copy Attributes", 30, 20));
            Assert.Equal(name, Item(30)["NAME$"]);
        }

        [Fact]
        public void CursorTargetsThatDisagreeCountAsAPartialMatch()
        {
            this.map.AddItem(10, 1, "_class$=Point", "NAME$=Oak");
            this.map.AddDataset(2, "_class$=ACursorDts", "_columns$=NAME");
            this.map.AddDataset(3, "_class$=ACursorDts", "_columns$=WIDTH");
            this.map.AddOverlay(2, 2, "_status&=3");
            this.map.AddOverlay(3, 3, "_status&=3");
            this.map.AddItem(20, 2, "_class$=Point", "NAME$=Elm");
            this.map.AddItem(30, 3, "_class$=Point", "WIDTH#=1");
            this.Click("Copy Selected", 10);
            // Item 20 matches NAME and item 30 matches nothing. Together they count as a partial
            // match: one box, with item 20 still receiving "Oak".
            Assert.Equal(1, this.Click("Paste Multiple", 20, 30));
            Assert.Equal("Oak", Item(20)["NAME$"]);
        }

        [Theory]
        [InlineData("_class$=AMemoryDts", "_bSQLBased&=1", 1)]
        [InlineData("_class$=ACursorDts", "_bSQLBased&=0", 0)]
        public void ACursorIsKnownByItsSqlFlagBeforeItsClass(string datasetClass, string sqlBased, int boxes)
        {
            this.map.AddDataset(2, datasetClass, sqlBased);
            this.map.AddOverlay(2, 2, "_status&=3");
            this.map.AddItem(20, 2, "_class$=Point", "WIDTH#=1");
            // An SQL flag of 1 makes a memory-class dataset be treated as a cursor, and with no
            // _columns$ nothing matches. A flag of 0 makes a cursor class be treated as memory, so
            // no columns are checked.
            Assert.Equal(boxes, this.Click("Copy Attributes", 20, 11));
        }

        [Fact]
        public void CopySelectedSavesTheSourceAndEnablesPasteMultiple()
        {
            Assert.Equal(0, this.Click("Copy Selected", 10));
            Assert.True(this.Button("Copy Selected").Selected);
            Assert.True(this.Button("Paste Multiple").Enabled);
        }

        [Fact]
        public void CopySelectedRefusesAFeatureWithoutAttributes()
        {
            // Item 12 has only _class$, and underscore names are left out of an item's attribute
            // list, so the item has no attributes.
            this.map.AddItem(12, 1, "_class$=Point");
            Assert.Equal(1, this.Click("Copy Selected", 12));
            Assert.False(this.Button("Paste Multiple").Enabled);
        }

        [Fact]
        public void PasteMultiplePastesOntoEverySelectedFeatureThenDisablesItself()
        {
            this.map.AddItem(12, 1, "_class$=Point", "NAME$=Birch");
            this.Click("Copy Selected", 10);
            // A single paste consumes the saved source: both targets receive "Oak", and afterwards
            // both buttons return to their starting state.
            Assert.Equal(0, this.Click("Paste Multiple", 11, 12));
            Assert.Equal("Oak", Item(11)["NAME$"]);
            Assert.Equal("Oak", Item(12)["NAME$"]);
            Assert.False(this.Button("Paste Multiple").Enabled);
            Assert.False(this.Button("Copy Selected").Selected);
        }
    }
}
