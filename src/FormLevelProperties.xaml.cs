/*
 * Shows a dialog for editing one level of the active building structure: its name, top altitude,
 * bottom altitude, height and base level. The constructor reads the structure through
 * ProjectExplorerInquirer, fills the base-level list, and enables or empties each numeric field
 * depending on whether the level planes are parallel with XoY and on the checkout state of their
 * main working planes. Top altitude and height are linked: editing one recomputes the other from
 * the base level's altitude, and two flags stop each update from re-entering the other.
 * CurrentHeight and CurrentAltitude cache the last synchronized values, which the public
 * properties return to the caller after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DotNetRoots;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for FormLevelProperties.xaml
    /// </summary>
    public partial class FormLevelProperties : Window
    {
        #region Private methods and members.
        //-------------------------------------------------------------------
        private string NoReferenceLevel = "";
        /// <summary>
        /// Active structure name, obtained once in the constructor and passed to every inquirer
        /// call in this form.
        /// </summary>
        private string CurrentBSOName = "";
        /// <summary>
        /// Cached results of the last height/altitude synchronization; LevelHeight and
        /// LevelAltitude return these rather than reading the controls.
        /// </summary>
        private double CurrentHeight = 0;
        private double CurrentAltitude = 0;
        /// <summary>
        /// Names of every level in the structure except the one being edited, so keeping the
        /// current name is accepted while reusing another level's name is not.
        /// </summary>
        private List<String> AllTreeItems = null;
        /// <summary>
        /// Re-entrancy guards: each is set while one linked field writes into the other, so the
        /// handler that the write triggers returns at once instead of writing back.
        /// </summary>
        private Boolean ChangingAltitude = false;
        private Boolean ChangingHeight = false;

        #endregion

        #region Public methods and members.
        /// <summary>
        /// Constructor.
        /// </summary>
        //-------------------------------------------------------------------
        public FormLevelProperties(string currentLevelName, double topAltitude, double bottomAltitude, string referenceLevelName, Boolean levelsPanelIsLocked)
        {
            CurrentBSOName = ProjectExplorerInquirer.GetActiveStructureName();
            AllTreeItems = ProjectExplorerInquirer.GetAllItems(CurrentBSOName, TreeViewType.kLevel);
            // Removing the edited level's own name keeps it from counting as a duplicate in
            // ControlNameValue_TextChanged.
            AllTreeItems.Remove(currentLevelName);

            // Controls exist only after this call, so every control access below must come after
            // it.
            InitializeComponent();
            
            Icon = (ImageSource)Utils.GetImageFromResource("AdvanceSteel", this);

            InitializeGUI();

            // The localized "none" text is the marker for having no base level; it is matched by
            // text, so a real level with the same name would be treated as no base level.
            NoReferenceLevel = Utils.ReadPrompt(Strings.StringNone, "<None>");

            ImageLevelProperties.Source = (ImageSource)Utils.GetImageFromResource("LevelPropertiesForm", this);
            ControlNameValue.Text = currentLevelName;

            List<string> levelList = new List<string>();
            ProjectExplorerInquirer.GetSubItems(ProjectExplorerInquirer.GetTreeRoot(CurrentBSOName, TreeViewType.kLevel), false, true, ref levelList);
            if (levelList != null)
            {
                foreach (string level in levelList)
                {
                    // Excluding the edited level stops it from being offered as its own base
                    // level.
                    if (level != currentLevelName)
                        ControlReferenceLevelValue.Items.Add(level);
                }
            }
            // The "none" entry is always added, so the list has at least one item even when the
            // structure has no other levels.
            ControlReferenceLevelValue.Items.Add(NoReferenceLevel);

            // An empty reference name selects the "none" entry; ReferenceLevel reverses this
            // mapping when the dialog closes.
            if (String.IsNullOrEmpty(referenceLevelName))
                ControlReferenceLevelValue.SelectedItem = NoReferenceLevel;
            else
                ControlReferenceLevelValue.SelectedItem = referenceLevelName;

            ControlTopAltitudeValue.DoubleValue = topAltitude;
            // These flags start false, so if the level objects below cannot be found, the altitude
            // and height fields end up disabled.
            Boolean mainWorkingPlaneCheckedOut = false;
            Boolean heightWorkingPlanesCheckedOut = false;
            Boolean mainWorkingPlaneCheckedOutParent = false;

            // The structure inquiries below run between BeginSafeCode and EndSafeCode.
            LocalTransactionManager.BeginSafeCode();
            Boolean parallelWithXoY = ProjectExplorerInquirer.IsLevelPlaneParallelWithXoY(CurrentBSOName, currentLevelName);
            // This query runs even when referenceLevelName is empty.
            Boolean  parallelWithXoYBottomLevel = ProjectExplorerInquirer.IsLevelPlaneParallelWithXoY(CurrentBSOName, referenceLevelName);
            //the main working plane checkeout affects the altitude of the current level
            LevelObject lvlObject = ProjectExplorerInquirer.GetLevelObject(CurrentBSOName, currentLevelName);
            if (null != lvlObject)
            {
                // Checkout of the level item itself; it is used further down only to disable the
                // height field.
                mainWorkingPlaneCheckedOutParent = ProjectExplorerInquirer.IsItemCheckedOut(CurrentBSOName, currentLevelName, TreeViewItemType.kLevel);
                string mainWorkingPlaneName = lvlObject.MainWorkingPlane.Parent.GetStructureItemName(lvlObject.MainWorkingPlane);
                // Either a full or a partial checkout of the level's main working plane counts as
                // checked out.
                mainWorkingPlaneCheckedOut = ProjectExplorerInquirer.IsItemCheckedOut(CurrentBSOName, mainWorkingPlaneName, TreeViewItemType.kWorkPlane)
                                             || ProjectExplorerInquirer.IsItemPartiallyCheckedOut(CurrentBSOName, mainWorkingPlaneName, TreeViewItemType.kWorkPlane);
            }
            //the base level's main working plane checkout affects the height of the current level
            LevelObject baseLevelObject = ProjectExplorerInquirer.GetLevelObject(CurrentBSOName, referenceLevelName);
            if (null != baseLevelObject)
            {
                string mainWorkingPlaneName = baseLevelObject.MainWorkingPlane.Parent.GetStructureItemName(baseLevelObject.MainWorkingPlane);
                // Same test on the base level's main working plane; its result gates only the
                // height field.
                heightWorkingPlanesCheckedOut = ProjectExplorerInquirer.IsItemCheckedOut(CurrentBSOName, mainWorkingPlaneName, TreeViewItemType.kWorkPlane)
                                             || ProjectExplorerInquirer.IsItemPartiallyCheckedOut(CurrentBSOName, mainWorkingPlaneName, TreeViewItemType.kWorkPlane);
            }

            LocalTransactionManager.EndSafeCode();
            //level altitude and height values will be disabled if the main and base level working planes are not parallel with the WCS XOY
            //or if the main working plane of one of the two levels is checked out in an open transaction
            if (!parallelWithXoY || !mainWorkingPlaneCheckedOut)
            {
                ControlTopAltitudeValue.IsEnabled = false;
                ControlTopAltitudeValue.Empty();
            }
            //if the levels panel is locked, the top level cannot be changed either
            if (levelsPanelIsLocked)
            {
                ControlTopAltitudeValue.IsEnabled = false;
            }

            ControlBottomAltitudeValue.DoubleValue = bottomAltitude;
            // Bottom altitude is never editable here; it always comes from the selected base
            // level.
            ControlBottomAltitudeValue.IsEnabled = false;

            // Bottom altitude is blanked when the base plane is not parallel, when no base level
            // is selected, or when the current level's main plane is not checked out.
            if (!parallelWithXoYBottomLevel || ControlReferenceLevelValue.SelectedItem.ToString() == NoReferenceLevel || !mainWorkingPlaneCheckedOut)
            {
                ControlBottomAltitudeValue.Empty();
            }

            // Height is derived, not passed in: for example, top 6000 and bottom 3000 give 3000
            // before any of the disabling below.
            ControlHeightValue.DoubleValue = topAltitude - bottomAltitude;
            if (!parallelWithXoYBottomLevel || !parallelWithXoY || !mainWorkingPlaneCheckedOut || !heightWorkingPlanesCheckedOut)
            {
                ControlHeightValue.IsEnabled = false;
                ControlHeightValue.Empty();
            }
            // Even when all plane conditions pass, height stays read-only unless the level item
            // itself is checked out.
            if (!mainWorkingPlaneCheckedOutParent)
            {
                ControlHeightValue.IsEnabled = false;
            }

            // Caches are seeded after the enable and blank decisions, from whatever the controls
            // report at this point.
            CurrentHeight = ControlHeightValue.DoubleValue;
            CurrentAltitude = ControlTopAltitudeValue.DoubleValue;

            // Attaching these handlers only now keeps the assignments made above from running the
            // linked recalculation through them.
            ControlTopAltitudeValue.TextChanged += ControlTopAltitudeValue_TextChanged;
            ControlHeightValue.TextChanged += ControlHeightValue_TextChanged;
        }

        /// <summary>
        /// Method used to initialize form strings.
        /// </summary>
        //-------------------------------------------------------------------
        private void InitializeGUI()
        {
            // Each label falls back to built-in text when no localized prompt exists; an exception
            // leaves the labels that follow it unset.
            try
            {
                //Title
                Title = Utils.GetFormTitle(Utils.ReadPrompt(Strings.StringLevelProperties, "Level properties"));
                //TextBoxes
                ControlNameText.Text = Utils.ReadPrompt(Strings.StringName, "Name");
                ControlTopAltitudeText.Text = Utils.ReadPrompt(Strings.StringTopAltitude, "1. Top altitude");
                ControlBottomAltitudeText.Text = Utils.ReadPrompt(Strings.StringBottomAltitude, "2. Bottom altitude");
                ControlHeightText.Text = Utils.ReadPrompt(Strings.StringHeight2, "3. Height");
                ControlReferenceLevelText.Text = Utils.ReadPrompt(Strings.StringBaseLevel2, "4. Base level");
                //ToolTips
                ControlNameText.ToolTip = Utils.ReadPrompt(Strings.StringLevelNameTooltip, "The name of the level");
                ControlTopAltitudeText.ToolTip = Utils.ReadPrompt(Strings.StringTopAltitudeTooltip, "The distance from this level main workplane to the WCS origin.");
                ControlBottomAltitudeText.ToolTip = Utils.ReadPrompt(Strings.StringBottomAltitudeTooltip, "The distance from the base level main workplane to the WCS origin.");
                ControlHeightText.ToolTip = Utils.ReadPrompt(Strings.StringHeightTooltip, "The distance from this level main workplane to the workplane of the Base Level.");
                ControlReferenceLevelText.ToolTip = Utils.ReadPrompt(Strings.StringBaseLevelTooltip, "A level used as reference for the current level.");
                //Buttons
                buttonOK.Content = Utils.ReadPrompt(Strings.StringOK, "_OK");
                buttonCancel.Content = Utils.ReadPrompt(Strings.StringCancel, "_Cancel");
                buttonHelp.Content = Utils.ReadPrompt(Strings.StringHelp, "_Help");
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            return;
        }
        #endregion

        #region Form members
        /// <summary>
        /// Returns name of the level.
        /// </summary>
        //-------------------------------------------------------------------
        public string LevelName
        {
            get
            {
                // Trimmed the same way as in the duplicate check, so the returned name is the one
                // that was validated.
                return ControlNameValue.Text.Trim();
            }
        }

        /// <summary>
        /// Returns height of a new created level.
        /// </summary>
        //-------------------------------------------------------------------
        public double LevelHeight
        {
            get
            {
                // Returns the cached value from the last synchronization, not the current text of
                // the height control.
                return CurrentHeight;
            }
        }

        /// <summary>
        /// Returns altitude of the new created level.
        /// </summary>
        //-------------------------------------------------------------------
        public double LevelAltitude
        {
            get
            {
                return CurrentAltitude;
            }
        }

        /// <summary>
        /// Returns reference level for the new created level.
        /// </summary>
        //-------------------------------------------------------------------
        public string ReferenceLevel
        {
            get
            {
                // Maps the "none" entry back to an empty string, the inverse of what the
                // constructor does.
                if (NoReferenceLevel == ControlReferenceLevelValue.SelectedValue.ToString())
                    return "";
                else
                    return ControlReferenceLevelValue.SelectedValue.ToString();
            }
        }
        #endregion

        //************************** EVENTS ***************************
        #region FormEvents
        //---------------------------------------------------------------
        //
        // Events of this Form.
        //
        //---------------------------------------------------------------

        //-------------------------------------------------------------------
        // We close the form if OK pressed and all entries valid or cancelled.
        //
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In WPF, setting DialogResult ends a ShowDialog call with that result; any
                // exception from this sequence goes to ExceptionHandler.
                DialogResult = true;
                Close();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        //-------------------------------------------------------------------
        //
        //
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
                Close();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        //-------------------------------------------------------------------
        //
        //
        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help topic identified by this key.
                AstHelp.showOnlineHelp(null, "_ProjectExplorer_Level_Properties");
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }
        //-------------------------------------------------------------------
        //
        //
        private void ControlNameValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The null checks guard against the event firing while XAML loading is still
                // creating the controls.
                if (ControlReferenceLevelValue != null && ControlNameValue != null)
                {
                    if (!string.IsNullOrEmpty(ControlNameValue.Text))
                    {
                        string enteredLevelName = ControlNameValue.Text.Trim();
                        // OK is enabled only for a non-blank trimmed name that no other level
                        // uses; for example, " Level 1 " is accepted when "Level 1" is the level's
                        // own name.
                        if (!string.IsNullOrEmpty(enteredLevelName) && !AllTreeItems.Contains(enteredLevelName))
                            buttonOK.IsEnabled = true;
                        else
                            buttonOK.IsEnabled = false;
                    }
                    else
                        buttonOK.IsEnabled = false;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        //-------------------------------------------------------------------
        //
        //
        private void ControlReferenceLevelValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each selection change re-derives bottom altitude and height from the newly
                // chosen base level.
                string bottomLevelName = ControlReferenceLevelValue.SelectedValue.ToString();

                bool parallelWithXoYBottomLevel = false;

                LocalTransactionManager.BeginSafeCode();
                parallelWithXoYBottomLevel = ProjectExplorerInquirer.IsLevelPlaneParallelWithXoY(CurrentBSOName, bottomLevelName);
                // With no base level, or one whose plane is not parallel with XoY, both height and
                // bottom altitude are set to zero and locked.
                if (bottomLevelName == NoReferenceLevel || !parallelWithXoYBottomLevel)
                {
                    ControlHeightValue.DoubleValue = 0;
                    ControlHeightValue.IsEnabled = false;
                    ControlBottomAltitudeValue.DoubleValue = 0;
                    ControlBottomAltitudeValue.IsEnabled = false;
                }
                else
                {
                    // Height becomes editable here without rechecking the checkout conditions
                    // applied in the constructor.
                    ControlHeightValue.IsEnabled = true;
                    double bottomAltitude = 0;
                    if (ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, bottomLevelName, out bottomAltitude))
                    {
                        // Top altitude stays fixed and height follows: CurrentAltitude 6000 with a
                        // base at 2500 gives height 3500 and bottom 2500.
                        ControlHeightValue.DoubleValue = CurrentAltitude - bottomAltitude;
                        ControlBottomAltitudeValue.DoubleValue = bottomAltitude;
                        ControlBottomAltitudeValue.IsEnabled = false;
                    }
                    else
                    {
                        // If the base altitude cannot be read, bottom altitude shows zero and
                        // height keeps its previous value.
                        ControlBottomAltitudeValue.DoubleValue = 0;
                        ControlBottomAltitudeValue.IsEnabled = false;
                    }
                }
                // Caches are refreshed on every path so that the properties match what the dialog
                // shows.
                CurrentHeight = ControlHeightValue.DoubleValue;
                CurrentAltitude = ControlTopAltitudeValue.DoubleValue;
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        //-------------------------------------------------------------------
        //
        //
        private void ControlHeightValue_ValueChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // The value-changed and text-changed routes both go through the same shared update
                // method.
                ControlHeightValue_Changed();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        //-------------------------------------------------------------------
        //
        //
        private void ControlTopAltitudeValue_ValueChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                ControlTopAltitudeValue_Changed();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Recomputes top altitude from height: with a base at 3000 and height 2500, top altitude
        /// becomes 5500.
        /// </summary>
        private void ControlHeightValue_Changed()
        {
            // Returns when an altitude edit is already driving this change, or when controls are
            // not yet created.
            if (ChangingAltitude || ControlReferenceLevelValue == null || ControlTopAltitudeValue == null || ControlHeightValue == null)
                return;
            // Set before top altitude is written, so the altitude handler that this write may
            // trigger returns without writing back.
            ChangingHeight = true;
            LocalTransactionManager.BeginSafeCode();
            double bottomAltitude = 0;
            string bottomLevelName = ControlReferenceLevelValue.SelectedValue.ToString();
            // If the base altitude lookup fails (for example with "none" selected), top altitude
            // is left unchanged, but the caches below are still refreshed.
            if (ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, bottomLevelName, out bottomAltitude))
                ControlTopAltitudeValue.DoubleValue = bottomAltitude + ControlHeightValue.DoubleValue;
            CurrentHeight = ControlHeightValue.DoubleValue;
            CurrentAltitude = ControlTopAltitudeValue.DoubleValue;
            LocalTransactionManager.EndSafeCode();
            ChangingHeight = false;
        }

        /// <summary>
        /// Mirror of ControlHeightValue_Changed: recomputes height from top altitude, so top 5500
        /// over a base at 3000 gives height 2500.
        /// </summary>
        private void ControlTopAltitudeValue_Changed()
        {
            if (ChangingHeight || ControlReferenceLevelValue == null || ControlTopAltitudeValue == null || ControlHeightValue == null)
                return;
            // Set before height is written so that the height handler returns early.
            ChangingAltitude = true;
            double bottomAltitude = 0;
            string bottomLevelName = ControlReferenceLevelValue.SelectedValue.ToString();
            // On a failed lookup, height keeps its value, and only the caches are updated from the
            // controls.
            if (ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, bottomLevelName, out bottomAltitude))
                ControlHeightValue.DoubleValue = ControlTopAltitudeValue.DoubleValue - bottomAltitude;
            CurrentHeight = ControlHeightValue.DoubleValue;
            CurrentAltitude = ControlTopAltitudeValue.DoubleValue;
            ChangingAltitude = false;
        }

        /// <summary>
        /// Subscribed in the constructor after initialization, so typing in the height box updates
        /// top altitude.
        /// </summary>
        private void ControlHeightValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ControlHeightValue_Changed();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        //-------------------------------------------------------------------
        //
        //
        private void ControlTopAltitudeValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ControlTopAltitudeValue_Changed();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        #endregion

    }
}
