/*
 * Registers a SIS ribbon group with three buttons and routes their clicks into Logic through
 * shared named lists. Copy Attributes takes a two-item selection, fills the source and target
 * lists, checks that the targets are editable enough and copies at once. Copy Selected stores a
 * checked source item and switches on Paste Multiple, which later copies that source onto the
 * whole current selection. The CanPasteMultiple flag carries that pending state between clicks.
 * Each handler disposes the map manager it receives, and the two copying handlers empty both lists
 * when done.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;

using Cadcorp.SIS.GisLink.Library;
using Cadcorp.CopyAttributes.Properties;

namespace Cadcorp.CopyAttributes
{
    [GisLinkProgram("Copy Attributes")]
    public class Loader
    {
        /// <summary>
        /// Shared copy logic, built in the constructor with the same localisation dictionary so
        /// that its error messages come from the same strings.
        /// </summary>
        private Logic CopyAttr;

        SisRibbonButton btn_CopyAttributes;
        SisRibbonButton btn_CopySelected;
        SisRibbonButton btn_PasteMultiple;

        private SisApplication _SISApplication;

        private bool state_CanPasteMultiple;

        /// <summary>
        /// Filled once in the constructor from the string entries of the resx file. Handlers read
        /// it with the indexer, so a key missing from the file raises KeyNotFoundException at the
        /// point of use.
        /// </summary>
        private Dictionary<String, String> localisation = new Dictionary<String, String>();

        /// <summary>
        /// Tells whether a source saved by Copy Selected is waiting to be pasted. The setter keeps
        /// the Copy Selected button's selected look and the Paste Multiple button's enabled state
        /// in step with the flag. Because it dereferences both buttons, it can only be set after
        /// the constructor has created them.
        /// </summary>
        private bool CanPasteMultiple
        {
            get
            {
                return state_CanPasteMultiple;
            }

            set
            {
                // Toggle copyMultiple button
                btn_CopySelected.Selected = value;
                btn_PasteMultiple.Enabled = value;
                state_CanPasteMultiple = value;
            }
        }

        public Loader(SisApplication SISApp)
        {
            // Copy localisation file to appdata folder
            string MyAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cadcorp Copy Attributes");
            // Relative path, so it resolves against the process's current directory.
            string localisationSourcePath = Path.Combine(@".\Addins\Copy Attributes", @"Localisation.resx");
            string localisationDestPath = Path.Combine(MyAppData, @"Localisation.resx");

            System.IO.Directory.CreateDirectory(MyAppData);

            // The file is copied only when no copy exists yet, so a file already in the
            // application data folder is kept and read instead of the shipped one.
            if (!System.IO.File.Exists(localisationDestPath) && System.IO.File.Exists(localisationSourcePath))
            {
                System.IO.File.Copy(localisationSourcePath, localisationDestPath);
            }

            // Get localisation strings
            using (ResXResourceSet resxLocal = new ResXResourceSet(localisationDestPath))
            {
                System.Collections.IDictionaryEnumerator id = resxLocal.GetEnumerator();
                while (id.MoveNext())
                {
                    // Only string entries are loaded; other resource types in the file are
                    // skipped.
                    if (id.Value is string)
                        this.localisation.Add(Convert.ToString(id.Key), resxLocal.GetString(Convert.ToString(id.Key)));
                }
            }

            this._SISApplication = SISApp;
            this.CopyAttr = new Logic(localisation);

            // Define the "Copy Attributes" ribbon group.
            SisRibbonGroup ribbonGroup = this._SISApplication.RibbonGroup;
            ribbonGroup.Text = localisation["RibbonGroupText"];

            // Create the "Copy Attributes" ribbon button 
            btn_CopyAttributes = new SisRibbonButton(this.localisation["RibbonCopyAttributesButtonTitle"], new SisClickHandler(this.click_CopyAttributes));
            btn_CopyAttributes.Help = this.localisation["RibbonCopyAttributesButtonHelp"];
            btn_CopyAttributes.Enabled = true;
            btn_CopyAttributes.LargeImage = true;
            btn_CopyAttributes.MinStatus = 2;
            // Minimum and maximum both 2 means exactly two selected items, which the handler reads
            // as selection positions 0 and 1.
            btn_CopyAttributes.MinSelection = 2;
            btn_CopyAttributes.MaxSelection = 2;
            btn_CopyAttributes.Filter = "";
            btn_CopyAttributes.Locus = "";
            btn_CopyAttributes.Class = "Item";
            btn_CopyAttributes.Icon = Cadcorp.CopyAttributes.Properties.Resources.CopyAttributesIcon;
            ribbonGroup.Controls.Add(btn_CopyAttributes);

            // Create the "Copy Selected" ribbon button
            btn_CopySelected = new SisRibbonButton(this.localisation["RibbonCopySelectedButtonTitle"], new SisClickHandler(this.click_CopySelected));
            btn_CopySelected.Help = this.localisation["RibbonCopySelectedButtonHelp"];
            btn_CopySelected.Enabled = true;
            btn_CopySelected.LargeImage = false;
            btn_CopySelected.MinStatus = 2;
            // Exactly one selected item: the source to store.
            btn_CopySelected.MinSelection = 1;
            btn_CopySelected.MaxSelection = 1;
            btn_CopySelected.Filter = "";
            btn_CopySelected.Locus = "";
            btn_CopySelected.Class = "";
            btn_CopySelected.Icon = Cadcorp.CopyAttributes.Properties.Resources.CopySelectedIcon;
            ribbonGroup.Controls.Add(btn_CopySelected);

            // Create the "Paste Multiple" ribbon button
            btn_PasteMultiple = new SisRibbonButton(this.localisation["RibbonPasteMultipleButtonTitle"], new SisClickHandler(this.click_PasteMultiple));
            btn_PasteMultiple.Help = this.localisation["RibbonPasteMultipleButtonHelp"];
            // Starts disabled and is enabled only through CanPasteMultiple, once Copy Selected has
            // stored a source.
            btn_PasteMultiple.Enabled = false;
            btn_PasteMultiple.LargeImage = false;
            btn_PasteMultiple.MinStatus = 3;
            // Only a minimum selection is set for this button, unlike the other two.
            btn_PasteMultiple.MinSelection = 2;
            btn_PasteMultiple.Filter = "";
            btn_PasteMultiple.Locus = "";
            btn_PasteMultiple.Class = "Item";
            btn_PasteMultiple.Icon = Cadcorp.CopyAttributes.Properties.Resources.PasteMultipleIcon;
            ribbonGroup.Controls.Add(btn_PasteMultiple);
        }

        private void click_CopyAttributes(object sender, SisClickArgs e)
        {
            MapManager sis = (MapManager)e.MapManager;

            // A source saved by Copy Selected would stand first in the copy list, so it is dropped.
            this.clearCopySelected(sis, Consts.COPY_FROM);

            try
            {
                // Check which item was selected first and assume it is the group
                sis.OpenSel(0);
                // If opening or reading any selection throws, the remaining list filling is
                // skipped, and doCopyWithCursorCheck later rejects a list left empty.
                bool firstSelIsGroup = sis.GetStr(0, 0, "_class$") == "Group";
                sis.CloseItem();

                sis.OpenSel(1);
                bool secondSelIsGroup = sis.GetStr(0, 0, "_class$") == "Group";
                sis.CloseItem();

                // A group is the source only when it is the first selection and the second is not.
                // In every other case, including two plain items, selection 1 is copied onto
                // selection 0, so selecting a target and then a source copies from the source.
                if (firstSelIsGroup == true && secondSelIsGroup == false)
                {
                    CopyAttr.addSelectedItemsToNamedLists(sis, 0, 1);
                }
                else
                {
                    CopyAttr.addSelectedItemsToNamedLists(sis, 1, 0);
                } 
            }
            catch (Exception)
            {
                // If selection is not a group
            }
            
            try
            {
                // Every dataset of the target items needs an overlay with a status of at least 3;
                // otherwise nothing is copied and an error is shown.
                if (CopyAttr.isListMinStatus(sis, Consts.PASTE_TO, 3))
                {
                    // Exceptions from the copy, including its check for empty lists, are caught
                    // below without any message.
                    this.CopyAttr.doCopyWithCursorCheck(sis, Consts.COPY_FROM, Consts.PASTE_TO);
                }
                else
                {
                    GUI.showErrorBox(localisation["RibbonGroupText"], localisation["ErrorPasteItemsNotEditable"]);
                }
            }
            catch (Exception)
            {
                // Empty after cancel editing
            }

            // Reached whatever happened above, since both try blocks catch every exception. This
            // also drops any source Copy Selected had stored; CanPasteMultiple was already reset
            // at the start.
            sis.EmptyList(Consts.COPY_FROM);
            sis.EmptyList(Consts.PASTE_TO);
            sis.Dispose();
        }

        private void click_CopySelected(object sender, SisClickArgs e)
        {
            MapManager sis = (MapManager)e.MapManager;

            // With no source pending, the selection is always checked and stored. With one
            // pending, a click on an empty selection does nothing, so the stored source stays and
            // Paste Multiple stays enabled.
            if (!this.CanPasteMultiple)
            {
                // Passing false keeps an earlier stored source and the flag unchanged if the new
                // selection fails the attribute check.
                this.selectCopyFromFeature(sis, Consts.COPY_FROM, false);
            }
            else if (this.CanPasteMultiple && sis.GetNumSelEx() > 0)
            {
                this.selectCopyFromFeature(sis, Consts.COPY_FROM, false);
            }

            sis.Dispose();
        }

        private void click_PasteMultiple(object sender, SisClickArgs e)
        {
            MapManager sis = (MapManager)e.MapManager;
            try
            {
                // The current selection becomes the target list, while COPY_FROM still holds the
                // item stored by Copy Selected.
                sis.CreateListFromSelection(Consts.PASTE_TO);
                this.CopyAttr.doCopyWithCursorCheck(sis, Consts.COPY_FROM, Consts.PASTE_TO);
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user, such as the localised missing-feature message
                // when a list is empty.
                GUI.showErrorBox(localisation["RibbonGroupText"], ex.Message);
            }

            try
            {
                sis.EmptyList(Consts.COPY_FROM);
                sis.EmptyList(Consts.PASTE_TO);
            }
            catch (Exception)
            {
                // one or both lists are empty
            }
            
            // Resetting the flag disables Paste Multiple and unselects Copy Selected, so each
            // stored source is pasted once.
            this.CanPasteMultiple = false;

            sis.Dispose();
        }

        /// <summary>
        /// Drops the stored source and resets the pending state together with its two buttons.
        /// </summary>
        private void clearCopySelected(MapManager sis, string listName)
        {
            sis.EmptyList(listName);
            this.CanPasteMultiple = false;
        }

        /// <summary>
        /// The selection is first placed in a temporary list and its first item is checked for
        /// attributes. Only when that check passes is the real list built from the selection and
        /// paste mode switched on. A missing item or an item without attributes arrives as
        /// InvalidOperationException and is shown as a message; other exception types reach the
        /// caller.
        /// </summary>
        private void selectCopyFromFeature(MapManager sis, string listName, bool clearPreviousOnException = true)
        {
            // Check attributes on temp list, in case error is thrown
            sis.CreateListFromSelection(Consts.TMP_NEW_FEATURE);

            try
            {
                this.CopyAttr.getAttributeNamesFromList(sis, Consts.TMP_NEW_FEATURE, 0);

                // No error on attribute check so add to active list
                sis.EmptyList(Consts.TMP_NEW_FEATURE);
                sis.CreateListFromSelection(listName);
                this.CanPasteMultiple = true;
            }
            catch (InvalidOperationException ex)
            {
                // With the default true, a failed check also drops the previously stored source;
                // Copy Selected passes false.
                if (clearPreviousOnException)
                {
                    clearCopySelected(sis, listName);
                }
                GUI.showErrorBox(this.localisation["RibbonGroupText"], ex.Message);
            }
        }
    }
}
