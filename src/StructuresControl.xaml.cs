/*
 * Shows a drawing's structures and, for the active one, its levels, model views, groups and
 * queries in a WPF panel, and turns user actions on them into database commands. The constructor
 * fixes the shared single or joined mode and caches five panel check-out states. It builds the
 * structures tree before the four trees that read its active item, then sets button and menu
 * states through EnableDisableControls. Commands wrap their database work between a
 * LocalTransactionManager Begin call and EndSafeCode, pass exceptions to ExceptionHandler, and
 * then rebuild or refresh the affected trees. Property getters and check-out methods write the
 * cached check-out flags, and click handlers and EnableDisableControls read them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for StructuresControl.xaml
    /// </summary>
    public partial class StructuresControl : UserControl
    {
        /// <summary>
        /// Mirrors Utils.isSingle, which is shared by all instances. It decides whether the context
        /// menu offers Separate or Join.
        /// </summary>
        private bool single;
        /// <summary>
        /// Static, so every instance shares it and the static GetNextAvailableStructureName can
        /// read it. Each constructor overwrites it through InitializeGUI. The name builder appends
        /// a space and a number to it, so "Structure" becomes candidates such as "Structure 1" and
        /// "Structure 2".
        /// </summary>
        private static string defaultStructureName;
        /// <summary>
        /// Cached panel check-out states. The property getters and the check-out methods refresh
        /// them, and the click handlers and EnableDisableControls read them.
        /// </summary>
        bool modelViewsPanelIsCheckedOut;
        /// <summary>
        /// Gates the add and remove structure buttons in EnableDisableControls and the
        /// CheckOutStructure command. It is the only one of the five that is read and written under
        /// an empty structure name.
        /// </summary>
        bool structuresPanelIsCheckedOut;
        /// <summary>
        /// Gates CheckOutLevel and, in EnableDisableControls, both the create level and the create
        /// model view buttons, together with the model views expander menu.
        /// </summary>
        bool levelsPanelIsCheckedOut;
        /// <summary>
        /// Gates CheckOutGroup and, in EnableDisableControls, the create group button and the
        /// groups expander menu.
        /// </summary>
        bool groupsPanelIsCheckedOut;
        /// <summary>
        /// Gates CheckOutQuery and, in EnableDisableControls, the create query button and the
        /// queries expander menu.
        /// </summary>
        bool queriesPanelIsCheckedOut;
        /// <summary>
        /// Window that receives the posted focus and add/remove messages.
        /// </summary>
        private IntPtr parentControlBarHandle = IntPtr.Zero;

        //level
        private double defaultLevelHeight;
        /// <summary>
        /// Static, so each new control overwrites it when it reloads the prompt.
        /// </summary>
        private static string defaultFolderName;
        /// <summary>
        /// Kept between calls so that ShowLevelProperties can close a properties window left from
        /// an earlier call before it creates a new one. It is null until the first call.
        /// </summary>
        private FormLevelProperties formLevelProperties;

        /// <summary>
        /// parentHandle is stored for the PostMessage calls in FocusToAcad and miAddRemove_Click.
        /// isSingle takes effect only for the first instance created, as the branch below shows.
        /// </summary>
        public StructuresControl(IntPtr parentHandle, bool isSingle, bool isCollapsed)
        {
            // Must come first. It creates the named elements from the XAML, and every later step
            // reads or writes them, starting with HideWorkPlanesButton and the tooltips.
            InitializeComponent();
            parentControlBarHandle = parentHandle;

            // The first control created decides the shared single/joined mode. Later instances
            // ignore isSingle and take the value already stored in Utils, so all panels agree.
            if (!Utils.singleChanged)
            {
                Utils.isSingle = isSingle;
                Utils.singleChanged = true;
                // The instance field and the shared Utils values are set together, so this control
                // and later ones start from the same mode.
                single = isSingle;
            }
            else
            {
                // A later instance copies the shared mode. If the mode was toggled through
                // miAddRemove_Click or SetIsSingle before this instance was created, it gets the
                // toggled value.
                single = Utils.isSingle;
            }

            // In single mode the work planes tab button is collapsed. ShowWorkPlanesButton is the
            // public way to show it again.
            if (single)
                HideWorkPlanesButton();

            //level
            defaultLevelHeight = AstorSettings.Instance.GetDefaultDouble("C0_LevelHeight");
            //level folder
            defaultFolderName = Utils.ReadPrompt(Strings.StringNewFolder, "New folder");

            // The menu is rebuilt on every opening, because its label depends on single, which
            // toggles.
            ContextMenuOpening += StructuresControl_ContextMenuOpening;
            // Built once here so that both buttons have a menu before the first opening. One
            // instance is attached to both, and the opening handler later replaces it on both
            // together.
            ContextMenu menu = CreateContextMenu();
            buttonWorkPlanes.ContextMenu = menu;
            buttonStructures.ContextMenu = menu;

            // Without a database connection, every panel is treated as checked out, so everything
            // stays editable, and the lock buttons are hidden. With a connection, the structures
            // panel is queried under an empty structure name, while the other panels are queried
            // per active structure.
            LocalTransactionManager.BeginSafeCode();
            // All the checks below run between BeginSafeCode and EndSafeCode, so the connection
            // and check-out queries share one safe-code scope.
            if (!ProjectExplorerInquirer.IsDwgConnectedToDatabase())
            {
                // With no connection there is no master database to lock against, so the five
                // flags are forced to true rather than queried.
                structuresPanelIsCheckedOut = true;
                modelViewsPanelIsCheckedOut = true;
                levelsPanelIsCheckedOut = true;
                groupsPanelIsCheckedOut = true;
                queriesPanelIsCheckedOut = true;
                btnStructuresCheckInOut.Visibility = System.Windows.Visibility.Collapsed;
                btnModelViewsCheckInOut.Visibility = System.Windows.Visibility.Collapsed;
                btnLevelsCheckInOut.Visibility = System.Windows.Visibility.Collapsed;
                btnGroupsLockedUnlocked.Visibility = System.Windows.Visibility.Collapsed;
                btnQueriesLockedUnlocked.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // save checkin status of structure levels and workingPlane
                structuresPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut("", TreeViewItemType.kStructure);
                // GetActiveStructureName is called again for each of the four panels. All four
                // therefore read the structure that the database reports as active at this moment,
                // before the structures tree exists.
                modelViewsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kModelView);
                levelsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kLevel);
                groupsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kGroups);
                queriesPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kQuery);
            }
            // The scope closes before any tree is built. Each Create*Tree method then opens its
            // own.
            LocalTransactionManager.EndSafeCode();

            // InitializeGUI must run before CreateStructuresTree, because it sets
            // defaultStructureName. That tree may create a default structure named from that
            // prefix when the database has none.
            InitializeGUI();

            // Each tree receives this control as its parent before any tree is filled.
            treeViewStructure.StructuresControlParent = this;
            treeViewLevel.StructuresControlParent = this;
            treeViewGroups.StructuresControlParent = this;
            treeViewQueries.StructuresControlParent = this;
            treeViewModel.StructuresControlParent = this;

            // The structures tree is built first. The other four trees are read for
            // treeViewStructure.ActiveItemName, which is set here.
            CreateStructuresTree();
            // Each of these four sets its tree's TVType and fills it from the database tree root
            // of the matching type under treeViewStructure.ActiveItemName.
            CreateModelViewsTree();
            CreateLevelsTree();
            CreateGroupsTree();
            CreateQueriesTree();

            // The expander menus must exist before EnableDisableControls, which enables or
            // disables their entries. It skips a menu that is still null.
            CreateContextMenusForExpanders();

            // Runs the five property getters, so the flags cached above are queried again and
            // overwritten. It also applies the lock button styles, the add and remove structure
            // states and the create button states.
            EnableDisableControls();

            // Each section starts expanded only when it has content. The Expanded handlers would
            // fold an empty one back anyway.
            if (treeViewLevel.Items.Count > 0 || treeViewModel.Items.Count > 0)
                this.expanderModel.IsExpanded = true;

            // The queries and groups sections each depend on a single tree. The model section
            // opens when either the levels tree or the model views tree has items.
            if (treeViewQueries.Items.Count > 0)
                this.expanderQueries.IsExpanded = true;

            if (treeViewGroups.Items.Count > 0)
                this.expanderGroups.IsExpanded = true;
        }

        #region Properties
        /// <summary>
        /// Every get queries the database and overwrites the cached field. Code that reads the
        /// field directly sees the value from the last get or assignment.
        /// </summary>
        public bool IsStructuresPanelCheckOut
        {
            get
            {
                // Each read calls BeginSafeCode again, even when the caller, such as
                // EnableDisableControls, has already opened a scope of its own.
                LocalTransactionManager.BeginSafeCode();
                structuresPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut("", TreeViewItemType.kStructure);
                LocalTransactionManager.EndSafeCode();
                return structuresPanelIsCheckedOut;
            }
            // The setter changes only the cache. The next get replaces the value with what the
            // database reports.
            set
            {
                structuresPanelIsCheckedOut = value;
            }
        }

        /// <summary>
        /// Reads the level panel state for the active structure, not a fixed one.
        /// </summary>
        public bool IsLevelsPanelCheckedOut
        {
            // Because the query uses the structure active at the time of the read, changing the
            // active structure changes the result without any call to the setter.
            get
            {
                LocalTransactionManager.BeginSafeCode();
                levelsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kLevel);
                LocalTransactionManager.EndSafeCode();
                return levelsPanelIsCheckedOut;
            }
            set
            {
                levelsPanelIsCheckedOut = value;
            }
        }

        /// <summary>
        /// The query uses TreeViewItemType.kGroups, while the tree methods use TreeViewType.kGroup
        /// for the same panel.
        /// </summary>
        public bool IsGroupsPanelCheckedOut
        {
            get
            {
                LocalTransactionManager.BeginSafeCode();
                groupsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kGroups);
                LocalTransactionManager.EndSafeCode();
                return groupsPanelIsCheckedOut;
            }
            set
            {
                groupsPanelIsCheckedOut = value;
            }
        }

        /// <summary>
        /// EnableDisableControls picks the model views lock button style from this getter.
        /// CheckOutModelView reads only the cached field.
        /// </summary>
        public bool IsModelViewsPanelCheckedOut
        {
            get
            {
                LocalTransactionManager.BeginSafeCode();
                modelViewsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kModelView);
                LocalTransactionManager.EndSafeCode();
                return modelViewsPanelIsCheckedOut;
            }
            set
            {
                modelViewsPanelIsCheckedOut = value;
            }
        }

        /// <summary>
        /// The create query mouse handlers read this getter on every enter and leave, so moving the
        /// pointer over that button queries the database each time.
        /// </summary>
        public bool IsQueriesPanelCheckedOut
        {
            get
            {
                LocalTransactionManager.BeginSafeCode();
                queriesPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kQuery);
                LocalTransactionManager.EndSafeCode();
                return queriesPanelIsCheckedOut;
            }
            set
            {
                queriesPanelIsCheckedOut = value;
            }
        }
        #endregion

        /// <summary>
        /// Fills every tooltip and caption from the prompt store, passing the English text as the
        /// fallback to Utils.ReadPrompt. It sets no enabled or visible state; EnableDisableControls
        /// handles that.
        /// </summary>
        private void InitializeGUI()
        {
            btnStructure.ToolTip = Utils.ReadPrompt(Strings.StringStructure, "Structure");
            btnAddStructure.ToolTip = Utils.ReadPrompt(Strings.StringAddStructure, "Add structure");
            btnRemoveStructure.ToolTip = Utils.ReadPrompt(Strings.StringRemoveStructure, "Remove structure");
            btnCreateLevel.ToolTip = Utils.ReadPrompt(Strings.StringCreateLevel, "Create level");
            btnShowAll.ToolTip = Utils.ReadPrompt(Strings.StringShowAll, "Show all elements");
            btnCreateNewQuery.ToolTip = Utils.ReadPrompt(Strings.StringCreateNewQuery, "Create new query");
            btnCreateNewGroup.ToolTip = Utils.ReadPrompt(Strings.StringCreateNewGroup, "Create new group");
            btnCreateNewModelView.ToolTip = Utils.ReadPrompt(Strings.StringCreateNewModelView, "Create new model view");

            // Uses the same prompt as the structure button tooltip, so the prefix for new
            // structure names and that tooltip show the same text.
            defaultStructureName = Utils.ReadPrompt(Strings.StringStructure, "Structure");
            
            tbExpanderModelViews.Text = Utils.ReadPrompt(Strings.StringModelViews, "Model views");
            tbExpanderQueries.Text = Utils.ReadPrompt(Strings.StringQueries, "Queries");
            tbExpanderGroups.Text = Utils.ReadPrompt(Strings.StringGroups, "Groups");

            // The two tab-like captions are text blocks inside the buttons. The work planes text
            // block is also the target of the hover styles below.
            buttonStructuresText.Text = Utils.ReadPrompt(Strings.StringStructures, "Structures");
            buttonWorkPlanesText.Text = Utils.ReadPrompt(Strings.StringWorkPlanes, "Work Planes");
        }

        /// <summary>
        /// The lock button of the given tree is shown only while the drawing is connected to the
        /// project database.
        /// </summary>
        public void UpdateLock(TreeViewType tvt)
        {
            // Each branch asks about the connection at call time. Any other TreeViewType value
            // matches no case, so kWorkPlane, for example, changes nothing.
            switch (tvt)
            {
                case TreeViewType.kGroup:
                    {
                        if (!ProjectExplorerInquirer.IsDwgConnectedToDatabase())
                            btnGroupsLockedUnlocked.Visibility = System.Windows.Visibility.Collapsed;
                        else
                            btnGroupsLockedUnlocked.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case TreeViewType.kLevel:
                    {
                        if (!ProjectExplorerInquirer.IsDwgConnectedToDatabase())
                            btnLevelsCheckInOut.Visibility = System.Windows.Visibility.Collapsed;
                        else
                            btnLevelsCheckInOut.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case TreeViewType.kModelView:
                    {
                        if (!ProjectExplorerInquirer.IsDwgConnectedToDatabase())
                            btnModelViewsCheckInOut.Visibility = System.Windows.Visibility.Collapsed;
                        else
                            btnModelViewsCheckInOut.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case TreeViewType.kQuery:
                    {
                        if (!ProjectExplorerInquirer.IsDwgConnectedToDatabase())
                            btnQueriesLockedUnlocked.Visibility = System.Windows.Visibility.Collapsed;
                        else
                            btnQueriesLockedUnlocked.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case TreeViewType.kStructure:
                    {
                        if (!ProjectExplorerInquirer.IsDwgConnectedToDatabase())
                            btnStructuresCheckInOut.Visibility = System.Windows.Visibility.Collapsed;
                        else
                            btnStructuresCheckInOut.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
            }
        }

        #region Events
        /// <summary>
        /// Toggles the structures section and keeps the button's look in step with it: pressed
        /// while expanded, the plain active style while collapsed. The mouse handlers read the same
        /// expanded flag to choose between the hover variants.
        /// </summary>
        private void BtnStructure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                expanderStructure.IsExpanded = !expanderStructure.IsExpanded;
                if (expanderStructure.IsExpanded)
                {
                    StructuresBtnSetPressedStyle();
                }
                else
                {
                    StructuresBtnSetActiveStyle();
                }
            }
            catch (System.Exception ex)
            {
                // Errors are reported through ExceptionHandler, and the event is still marked
                // handled below.
                ExceptionHandler.Handle(ex);
            }

            // Tolerates a null argument.
            if (e != null)
                e.Handled = true;
        }

        /// <summary>
        /// Turns everything off through DisableASFilters, which has its own try/catch, so this
        /// outer catch sees only what escapes that method.
        /// </summary>
        private void BtnShowAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DisableASFilters();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            if (e != null)
                e.Handled = true;
        }

        /// <summary>
        /// There is no try/catch here because AddStructure catches internally. Unlike the structure
        /// and show-all handlers, this one does not check e for null.
        /// </summary>
        private void BtnAddStructure_Click(object sender, RoutedEventArgs e)
        {
            AddStructure();
            e.Handled = true;
        }

        /// <summary>
        /// Targets the structure that is active in the tree. The confirmation dialog and all
        /// database work are in RemoveStructure.
        /// </summary>
        private void BtnRemoveStructure_Click(object sender, RoutedEventArgs e)
        {
            RemoveStructure(treeViewStructure.ActiveItemName);
            e.Handled = true;
        }

        /// <summary>
        /// Opens an undo scope around the reference lookup and the dialog. CreateLevel calls
        /// BeginSafeCodeUndo again inside it.
        /// </summary>
        private void BtnCreateLevel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                //1.Get the reference level name
                string referenceLevelName = "";
                LevelObject level;
                // Utils.lastLevelAbove picks the highest level as reference, otherwise the lowest.
                // With no levels, the reference name stays empty.
                if (Utils.lastLevelAbove)
                {
                    // Both lookups use treeViewStructure.ActiveItemName, so the reference comes
                    // from the structure shown as active. The result is null when that structure
                    // has no levels.
                    level = ProjectExplorerInquirer.GetHighestLevel(treeViewStructure.ActiveItemName);
                }
                else
                {
                    level = ProjectExplorerInquirer.GetLowestLevel(treeViewStructure.ActiveItemName);
                }
                // An empty reference name goes to CreateLevel when there is no level. The creation
                // dialog receives it unchanged.
                if (null != level)
                {
                    // The name is read from the level's parent, which is how structure and level
                    // names are read throughout this control.
                    referenceLevelName = level.Parent.GetStructureItemName(level);
                }

                //2.Show the Form Level Creation
                CreateLevel(referenceLevelName);

                // The work planes control is updated even when the dialog was cancelled, so it
                // re-reads the current state in every case.
                if (Utils.CurrentWorkPlanesControl != null)
                    Utils.CurrentWorkPlanesControl.Update();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Works like BtnCreateLevel_Click, but the reference is the lowest level whatever
        /// Utils.lastLevelAbove says, and the call goes to CreateLevelBelow, which opens the dialog
        /// in its below mode.
        /// </summary>
        private void BtnCreateLevelBelow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                //1.Get the reference level name
                string referenceLevelName = "";
                // Always uses the lowest level as reference.
                LevelObject level = ProjectExplorerInquirer.GetLowestLevel(treeViewStructure.ActiveItemName);
                if (null != level)
                {
                    referenceLevelName = level.Parent.GetStructureItemName(level);
                }

                //2.Show the Form Level Creation
                CreateLevelBelow(referenceLevelName);

                if (Utils.CurrentWorkPlanesControl != null)
                    Utils.CurrentWorkPlanesControl.Update();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Unlike the create handlers, this one opens no transaction itself. CopyLevelAbove opens
        /// its own undo scope.
        /// </summary>
        private void BtnCopyCurrentLevelAbove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The active level in the levels tree is the reference. Nothing is created if no
                // level object matches it.
                CopyLevelAbove(treeViewLevel.ActiveItemName);
                if (Utils.CurrentWorkPlanesControl != null)
                    Utils.CurrentWorkPlanesControl.Update();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Mirrors the handler above and copies below the active level of the levels tree.
        /// </summary>
        private void BtnCopyCurrentLevelBelow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CopyLevelBelow(treeViewLevel.ActiveItemName);
                if (Utils.CurrentWorkPlanesControl != null)
                    Utils.CurrentWorkPlanesControl.Update();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        private void BtnCreateNewQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty folder name is passed. The tree is refreshed and the section opened
                // even when CreateQuery created nothing; in that case the Expanded handler folds
                // an empty section shut again.
                CreateQuery("");
                treeViewQueries.Refresh();
                expanderQueries.IsExpanded = true;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        private void BtnCreateNewGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null folder goes to CreateGroup, which passes it on unchanged to
                // ProjectExplorerCommands.CreateGroup.
                CreateGroup(null);
                treeViewGroups.Refresh();
                expanderGroups.IsExpanded = true;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        private void BtnCreateNewModelView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateModelView();

                this.expanderModel.IsExpanded = true;

                // Runs after the model section is opened, and closes it again when the levels and
                // model views trees are both empty.
                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Reads the cached flag rather than the property, so the branch reflects the last refresh
        /// and not the database at this moment.
        /// </summary>
        private void BtnModelViewsCheckInOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When already checked out, this only explains how to check in. Check-in itself
                // does not happen here.
                if (modelViewsPanelIsCheckedOut)
                {
                    var advanceSteelCaption = Utils.ReadPrompt(Strings.StringProjectExplorer, "Project explorer");
                    // Informational only. The dialog has a single OK button, and no state changes
                    // after it closes.
                    System.Windows.MessageBox.Show(Utils.ReadPrompt(Strings.StringModelViewsPanelAlreadyCheckedOut, "To commit your changes to the master database and lock the Model Views Panel back, use the check-in command"), advanceSteelCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    CheckOutModelViewsPanel();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Also attached to the check-out entry of the model views expander menu, which reaches the
        /// levels panel through this handler.
        /// </summary>
        private void BtnLevelsCheckInOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (levelsPanelIsCheckedOut)
                {
                    var advanceSteelCaption = Utils.ReadPrompt(Strings.StringProjectExplorer, "Project explorer");
                    System.Windows.MessageBox.Show(Utils.ReadPrompt(Strings.StringLevelsPanelAlreadyCheackedOut, "To commit your changes to the master database and lock the Levels Panel back, use the check-in command"), advanceSteelCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    CheckOutLevelsPanel();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Also attached to the check-out entry of the groups expander menu.
        /// </summary>
        private void btnGroupsLockedUnlocked_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (groupsPanelIsCheckedOut)
                {
                    var advanceSteelCaption = Utils.ReadPrompt(Strings.StringProjectExplorer, "Project explorer");
                    System.Windows.MessageBox.Show(Utils.ReadPrompt(Strings.StringGroupsPanelAlreadyCheckedOut, "To commit your changes to the master database and lock the Groups Panel back, use the check-in command"), advanceSteelCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    CheckOutGroupsPanel();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Also attached to the check-out entry of the queries expander menu.
        /// </summary>
        private void btnQueriesLockedUnlocked_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (queriesPanelIsCheckedOut)
                {
                    var advanceSteelCaption = Utils.ReadPrompt(Strings.StringProjectExplorer, "Project explorer");
                    System.Windows.MessageBox.Show(Utils.ReadPrompt(Strings.StringQueriesPanelAlreadyCheckedOut, "To commit your changes to the master database and lock the Queries Panel back, use the check-in command"), advanceSteelCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    CheckOutQueriesPanel();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }

        /// <summary>
        /// When the structures panel is not checked out, this calls CheckOutStructuresPanel, which
        /// addresses the panel with an empty structure name rather than the active one.
        /// </summary>
        private void BtnStructuresCheckInOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (structuresPanelIsCheckedOut)
                {
                    var advanceSteelCaption = Utils.ReadPrompt(Strings.StringProjectExplorer, "Project explorer");
                    System.Windows.MessageBox.Show(Utils.ReadPrompt(Strings.StringLevelsPanelAlreadyCheackedOut, "To commit your changes to the master database and lock the Levels Panel back, use the check-in command"), advanceSteelCaption, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    CheckOutStructuresPanel();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            e.Handled = true;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Creates a structure under the next free numbered name, rebuilds the structures tree,
        /// selects the active structure, updates the remove button and refreshes the other controls
        /// and the work planes control, all within one undo scope.
        /// </summary>
        public void AddStructure()
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // GetNextAvailableStructureName reads the current structure list in its own
                // safe-code scope before the new structure exists, so the new name cannot clash
                // with an existing numbered one.
                ProjectExplorerCommands.CreateStructure(GetNextAvailableStructureName());
                CreateStructuresTree();
                // Selects whatever structure the database reports as active after the creation.
                treeViewStructure.ActivateItem(ProjectExplorerInquirer.GetActiveStructureName());

                // Same rule as in RemoveStructure: at least two structures before removal is
                // allowed.
                btnRemoveStructure.IsEnabled = (treeViewStructure.Items.Count > 1);
                // The enabled flag and the style are set together, because the style alone decides
                // how the button looks.
                if(btnRemoveStructure.IsEnabled)
                    Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyle", this);
                else
                    Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyleInactive", this);

                EnableDisableControls();

                if (Utils.CurrentWorkPlanesControl != null)
                    Utils.CurrentWorkPlanesControl.Update();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        public void RemoveStructure(string structureName)
        {
            try
            {
                // Both texts come from the prompt store, with English fallbacks.
                var advanceSteelCaption = Utils.ReadPrompt(Strings.StringDeleteStructureTitle, "Erase structure");
                var advanceSteelMessage = Utils.ReadPrompt(Strings.StringDeleteStructureConfirmation, "Delete the selected structure?");

                // Nothing is opened or deleted unless the user answers Yes.
                if (MessageBoxResult.Yes == System.Windows.MessageBox.Show(advanceSteelMessage, advanceSteelCaption, MessageBoxButton.YesNo, MessageBoxImage.Question))
                {
                    LocalTransactionManager.BeginSafeCodeUndo();
                    // The argument is passed as given. When the caller is the remove button, it is
                    // the tree's active structure.
                    ProjectExplorerCommands.DeleteStructure(structureName);
                    // Rebuilding recreates a default structure if the last one was deleted, so the
                    // tree never stays empty.
                    CreateStructuresTree();

                    // Guards the ActivateItem call against an empty tree, although the rebuild
                    // above recreates a structure when none is left.
                    if (treeViewStructure.Items.Count > 0)
                        treeViewStructure.ActivateItem(ProjectExplorerInquirer.GetActiveStructureName());

                    // The remove button is enabled only with two or more structures, so the last
                    // one cannot be removed from here.
                    btnRemoveStructure.IsEnabled = (treeViewStructure.Items.Count > 1);
                    if (btnRemoveStructure.IsEnabled)
                        Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyle", this);
                    else
                        Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyleInactive", this);

                    // Brings every button back in line with the database after the deletion,
                    // including the add structure button.
                    EnableDisableControls();

                    if (Utils.CurrentWorkPlanesControl != null)
                        Utils.CurrentWorkPlanesControl.Update();

                    LocalTransactionManager.EndSafeCode();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Keeps the tree and the database in step. It guarantees at least one structure, fills the
        /// tree, and makes sure one structure is active both in the database and in the tree. It is
        /// public because commands rebuild it after adding or deleting structures.
        /// </summary>
        public void CreateStructuresTree()
        {
            LocalTransactionManager.BeginSafeCode();
            // Set before synchronizing, so the tree knows its kind when it is filled.
            treeViewStructure.TVType = TreeViewType.kStructure;

            //1.Extract the structures from current database
            List<BuildingStructureObject> structures = ProjectExplorerInquirer.GetStructures();

            //2.Create a default structure (the project database must have at least one structure, but when turning
            //of the lock panel option, all structures can be erased from the database, so we need to verify if there
            //are any structures left
            if (structures.Count == 0)
            {
                ProjectExplorerCommands.CreateStructure(GetNextAvailableStructureName());
                // Re-read after the creation so that the tree is filled from the database's own
                // list, including the new structure.
                structures = ProjectExplorerInquirer.GetStructures();
                // This runs only after a structure had to be created. With that single structure
                // the count is 1, so the remove button ends up disabled and inactive.
                btnRemoveStructure.IsEnabled = (structures.Count > 1);
                if (btnRemoveStructure.IsEnabled)
                    Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyle", this);
                else
                    Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyleInactive", this);
            }

            //3.Insert the structures into tree
            Utils.SynchronizeWPFTreeWithAS(treeViewStructure, structures);

            //4.Update the active structure in pe global data
            if (structures.Count > 0)
            {
                // With no active structure recorded, the first one is activated, so the other
                // trees always have a structure to read.
                if (string.IsNullOrEmpty(ProjectExplorerInquirer.GetActiveStructureName()))
                {
                    // The name is read through the first structure's parent, as in
                    // GetNextAvailableStructureName.
                    ProjectExplorerCommands.ActivateStructure(structures[0].Parent.GetStructureName(structures[0]));
                }

                // ActivateItem is called only when the tree and the database disagree.
                if (ProjectExplorerInquirer.GetActiveStructureName() != treeViewStructure.ActiveItemName)
                    treeViewStructure.ActivateItem(ProjectExplorerInquirer.GetActiveStructureName());
            }

            // Closes the scope opened at the top. The dependent trees are rebuilt by their own
            // callers.
            LocalTransactionManager.EndSafeCode();
        }

        /// <summary>
        /// Reads the model views root of the structure active in the tree, so it has to run after
        /// the structures tree has an active item.
        /// </summary>
        private void CreateModelViewsTree()
        {
            LocalTransactionManager.BeginSafeCode();

            // The tree type is set before the fill, as in the other Create*Tree methods.
            treeViewModel.TVType = TreeViewType.kModelView;

            //1.Extract the model views from current active structure
            BuildingStructureTreeObjectData treeRoot = ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, TreeViewType.kModelView);

            //2.Insert the model views into tree
            Utils.SynchronizeWPFTreeWithAS(treeViewModel, treeRoot);

            LocalTransactionManager.EndSafeCode();
        }

        /// <summary>
        /// Public, because level commands such as CreateLevel and ShowLevelProperties rebuild it
        /// after changing levels. CreateLevel rebuilds it before ActivateLevel looks items up by
        /// name.
        /// </summary>
        public void CreateLevelsTree()
        {
            LocalTransactionManager.BeginSafeCode();

            treeViewLevel.TVType = TreeViewType.kLevel;

            //1.Extract the levels from current active structure
            BuildingStructureTreeObjectData treeRoot = ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, TreeViewType.kLevel);

            //2.Insert the levels into tree
            Utils.SynchronizeWPFTreeWithAS(treeViewLevel, treeRoot);

            LocalTransactionManager.EndSafeCode();
        }

        /// <summary>
        /// Same pattern for groups, with TreeViewType.kGroup as the root type.
        /// </summary>
        private void CreateGroupsTree()
        {
            LocalTransactionManager.BeginSafeCode();

            treeViewGroups.TVType = TreeViewType.kGroup;

            //1.Extract the groups from current active structure
            BuildingStructureTreeObjectData treeRoot = ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, TreeViewType.kGroup);

            //2.Insert the groups into tree
            Utils.SynchronizeWPFTreeWithAS(treeViewGroups, treeRoot);

            LocalTransactionManager.EndSafeCode();
        }

        /// <summary>
        /// Same pattern for queries, with TreeViewType.kQuery as the root type.
        /// </summary>
        private void CreateQueriesTree()
        {
            LocalTransactionManager.BeginSafeCode();

            treeViewQueries.TVType = TreeViewType.kQuery;

            //1.Extract the queries from current active structure
            BuildingStructureTreeObjectData treeRoot = ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, TreeViewType.kQuery);

            //2.Insert the queries into tree
            Utils.SynchronizeWPFTreeWithAS(treeViewQueries, treeRoot);

            LocalTransactionManager.EndSafeCode();
        }

        /// <summary>
        /// Returns the prefix plus the lowest positive number not yet taken. With prefix "Structure
        /// " and existing "Structure 1", "Structure 3" and "Structure 01", the numbers are {1, 3}.
        /// "01" is rejected because 1.ToString() is "1", so the result is "Structure 2". With no
        /// matches the result is "Structure 1".
        /// </summary>
        public static string GetNextAvailableStructureName()
        {
            // defaultStructureName is static and is set by InitializeGUI, so the prefix is the one
            // loaded by the last control constructed.
            string newStructureName = defaultStructureName + " ";

            // The candidate number. The loop below only raises it by one at a time, so the first
            // gap from 1 upward wins. With numbers {1, 2, 4} it tries 1, 2 and 3, and stops at 3.
            int n = 1;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                List<BuildingStructureObject> structures = ProjectExplorerInquirer.GetStructures();
                // Collects the numeric suffixes of names that start with the prefix and its space.
                // Names without that prefix play no part.
                List<int> numbers = new List<int>();
                foreach (BuildingStructureObject structure in structures)
                {
                    // Null structures, and structures without a parent, are skipped. A bare
                    // "Structure" does not match, because the prefix includes the trailing space.
                    if (null != structure && null != structure.Parent && structure.Parent.GetStructureName(structure).StartsWith(newStructureName))
                    {
                        // The suffix is everything after the prefix. For "Structure 12" with
                        // prefix "Structure " it is "12", which parses to 12 and is kept.
                        var structureSufix = structure.Parent.GetStructureName(structure).Substring(newStructureName.Length);
                        int number = 0;
                        // The round-trip check keeps only canonical integers, so suffixes like
                        // "01" or "+2" never block a number. Negative suffixes parse but are never
                        // reached, because n starts at 1.
                        if (int.TryParse(structureSufix, out number) && number.ToString() == structureSufix)
                        {
                            // Duplicate numbers may be added, for example from two structures
                            // sharing a name. Contains below gives the same answer either way.
                            numbers.Add(number);
                        }
                    }
                }

                bool ok = false;
                numbers.Sort();
                // With k numbers in the list, n passes at most k values before it reaches one that
                // is not in the list, so the loop ends with n no greater than k + 1.
                while (!ok)
                {
                    if (numbers.Contains(n))
                        n++;
                    else
                        ok = true;
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                // If anything throws, a name is still returned using the n reached so far, which
                // is 1 when the failure happens before the loop.
                ExceptionHandler.Handle(ex);
            }

            return newStructureName + n.ToString();
        }

        /// <summary>
        /// The structure must be in treeViewStructure. The database is updated only when its active
        /// structure differs. The four dependent trees are then rebuilt, since they belong to one
        /// structure.
        /// </summary>
        public void ActivateStructure(string structureName)
        {
            // Clears the active and on marks from every structure item, so that only the new one
            // carries them afterwards.
            foreach (var item in treeViewStructure.Items)
            {
                ((WPFTreeViewItem)item).RemoveStatus(TreeViewItemStatus.kActive);
                ((WPFTreeViewItem)item).RemoveStatus(TreeViewItemStatus.kOn);
            }

            // There is no try/catch in this method. If the name is not in the tree, the null item
            // makes AddStatus throw to the caller.
            var newActiveStructureItem = treeViewStructure.FindItem(structureName);
            newActiveStructureItem.AddStatus(TreeViewItemStatus.kActive);
            newActiveStructureItem.AddStatus(TreeViewItemStatus.kOn);
            treeViewStructure.ActiveItem = newActiveStructureItem;

            // The tree is updated first and the database second. The comparison skips the
            // ActivateStructure command when both already agree.
            LocalTransactionManager.BeginSafeCode();
            if (treeViewStructure.ActiveItemName != ProjectExplorerInquirer.GetActiveStructureName())
                ProjectExplorerCommands.ActivateStructure(treeViewStructure.ActiveItemName);
            LocalTransactionManager.EndSafeCode();

            // These four rebuilds read treeViewStructure.ActiveItemName, which was set just above,
            // so they show the new structure's contents.
            CreateModelViewsTree();
            CreateLevelsTree();
            CreateQueriesTree();
            CreateGroupsTree();
            // Panel flags are re-read here. Since three of the getters depend on the active
            // structure, the lock buttons now show the new structure's panels.
            EnableDisableControls();
            if (Utils.CurrentWorkPlanesControl != null)
                Utils.CurrentWorkPlanesControl.Update();
        }

        /// <summary>
        /// This method and the four check-out methods after it share one shape: send CheckOutPanel
        /// for the panel type, read the state back into the cached field, register the error text,
        /// and refresh the controls.
        /// </summary>
        private void CheckOutStructuresPanel()
        {
            try
            {
                // The check-out command is sent only when the panel is not already checked out.
                // The state is read back afterwards, since the command may not succeed. The error
                // text is registered either way.
                if (!structuresPanelIsCheckedOut)
                {
                    LocalTransactionManager.BeginSafeCode();
                    // The structures panel is addressed with an empty structure name, matching the
                    // query used for it everywhere else.
                    ProjectExplorerCommands.CheckOutPanel("", TreeViewType.kStructure);
                    structuresPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut("", TreeViewItemType.kStructure);
                    LocalTransactionManager.EndSafeCode();
                }

                Utils.SetCheckOutErrorMessageInfo(Strings.StringLevelsPanelCheckOutNotPossible, "Check out is not possible!");

                // Runs the getters again, so the flag just read back is queried a second time and
                // the lock buttons change style if the check-out took effect.
                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Addresses the levels panel of the active structure. The result goes into
        /// levelsPanelIsCheckedOut, which in EnableDisableControls also governs the create model
        /// view button.
        /// </summary>
        private void CheckOutLevelsPanel()
        {
            try
            {
                if (!levelsPanelIsCheckedOut)
                {
                    LocalTransactionManager.BeginSafeCode();
                    // The active structure is taken from the database rather than from the tree,
                    // in both the command and the read-back.
                    ProjectExplorerCommands.CheckOutPanel(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kLevel);
                    levelsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kLevel);
                    LocalTransactionManager.EndSafeCode();
                }

                Utils.SetCheckOutErrorMessageInfo(Strings.StringLevelsPanelCheckOutNotPossible, "Check out is not possible!");

                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// The state read back here sets the model views lock button style and gates
        /// CheckOutModelView.
        /// </summary>
        private void CheckOutModelViewsPanel()
        {
            try
            {
                if (!modelViewsPanelIsCheckedOut)
                {
                    LocalTransactionManager.BeginSafeCode();
                    ProjectExplorerCommands.CheckOutPanel(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kModelView);
                    modelViewsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kModelView);
                    LocalTransactionManager.EndSafeCode();
                }

                Utils.SetCheckOutErrorMessageInfo(Strings.StringLevelsPanelCheckOutNotPossible, "Check out is not possible!");

                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Sends TreeViewType.kGroup to the command and reads the state back with
        /// TreeViewItemType.kGroups; the two enums name the same panel differently.
        /// </summary>
        private void CheckOutGroupsPanel()
        {
            try
            {
                if (!groupsPanelIsCheckedOut)
                {
                    LocalTransactionManager.BeginSafeCode();
                    ProjectExplorerCommands.CheckOutPanel(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kGroup);
                    groupsPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kGroups);
                    LocalTransactionManager.EndSafeCode();
                }

                Utils.SetCheckOutErrorMessageInfo(Strings.StringLevelsPanelCheckOutNotPossible, "Check out is not possible!");

                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Queries variant. Like the other check-out methods, it does nothing in the database when
        /// the cached flag is already true.
        /// </summary>
        private void CheckOutQueriesPanel()
        {
            try
            {
                if (!queriesPanelIsCheckedOut)
                {
                    LocalTransactionManager.BeginSafeCode();
                    ProjectExplorerCommands.CheckOutPanel(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kQuery);
                    queriesPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kQuery);
                    LocalTransactionManager.EndSafeCode();
                }

                Utils.SetCheckOutErrorMessageInfo(Strings.StringLevelsPanelCheckOutNotPossible, "Check out is not possible!");

                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Creates a level through the creation dialog. It then places the node next to the
        /// reference, rebuilds the levels tree, records the index, activates the new level,
        /// recomputes clipping, refreshes the controls, mirrors the node into the work-plane tree
        /// and opens the model section.
        /// </summary>
        public void CreateLevel(string referenceLevelName)
        {
            try
            {
                // The undo scope covers the index lookup, the dialog and every command that
                // follows, and closes once whatever the dialog result.
                LocalTransactionManager.BeginSafeCodeUndo();

                //1.Get the next level index
                int nextLevelNumber = ProjectExplorerInquirer.GetNextLevelIndex(treeViewStructure.ActiveItemName);

                //2.Show the level dialog
                FormLevelCreation formLevelCreation = new FormLevelCreation(referenceLevelName, nextLevelNumber, treeViewStructure.ActiveItemName, true);
                // Utils.SetWindowOwner ties the dialog to this control before it is shown modally.
                // The last constructor argument is true here and false in CreateLevelBelow.
                Utils.SetWindowOwner(this, formLevelCreation);

                // ShowDialog returns a nullable bool. Only an explicit true continues, so a
                // cancelled or closed dialog leaves the database untouched.
                if (formLevelCreation.ShowDialog() == true)
                {
                    // The branch follows the dialog's final choice, so the user can still switch
                    // to below after opening the dialog from a create-above action.
                    if (formLevelCreation.IsCreateAbove())
                    {
                        // CreateLevelAbove takes the reference level before the altitude.
                        // CreateLevelBelow at 1106 takes the altitude before the reference level.
                        if (null != ProjectExplorerCommands.CreateLevelAbove(treeViewStructure.ActiveItemName, formLevelCreation.LevelName,
                            formLevelCreation.LevelHeight, formLevelCreation.ReferenceLevel, formLevelCreation.LevelAltitude))
                        {
                            // The last argument is false here and true in the below branch, which
                            // places the new node relative to the reference level in the saved
                            // tree order.
                            ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kLevel,
                                formLevelCreation.LevelName, formLevelCreation.ReferenceLevel, false);

                            // The tree must be rebuilt before ActivateLevel, which finds the new
                            // level's item in treeViewLevel by name.
                            CreateLevelsTree();

                            // The level index is recorded only after a successful creation, so a
                            // cancelled dialog or a failed create does not use up a number.
                            ProjectExplorerInquirer.SetLastLevelIndex(treeViewStructure.ActiveItemName, nextLevelNumber);
                            // With false, other levels keep their on state and only the active
                            // mark moves.
                            ActivateLevel(formLevelCreation.LevelName, false);

                            // Clipping is recomputed after the level exists, so the new level is
                            // taken into account.
                            BuildingStructureFunctionalities.updateClips(0);
                            // Only this method refreshes the model views tree after a level is
                            // created; CreateLevelBelow and the copy methods do not.
                            treeViewModel.Refresh();

                            EnableDisableControls();

                            // The matching work-plane node is placed only while a work planes
                            // control exists.
                            if (Utils.CurrentWorkPlanesControl != null)
                            {
                                // Uses the same name, reference and placement flag as the level
                                // tree, so the level and work-plane trees keep their nodes in the
                                // same order.
                                ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane,
                                formLevelCreation.LevelName, formLevelCreation.ReferenceLevel, false);
                                Utils.CurrentWorkPlanesControl.Update();
                            }

                            // Opens the model section so that the new level is visible.
                            this.expanderModel.IsExpanded = true;
                        }
                    }
                    else
                    {
                        // The below branch runs the same sequence as the above branch, with true
                        // passed to both DropNodeOn calls.
                        if (null != ProjectExplorerCommands.CreateLevelBelow(treeViewStructure.ActiveItemName, formLevelCreation.LevelName,
                                formLevelCreation.LevelHeight, formLevelCreation.LevelAltitude, formLevelCreation.ReferenceLevel))
                        {
                            ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kLevel,
                                formLevelCreation.LevelName, formLevelCreation.ReferenceLevel, true);

                            CreateLevelsTree();

                            ProjectExplorerInquirer.SetLastLevelIndex(treeViewStructure.ActiveItemName, nextLevelNumber);
                            ActivateLevel(formLevelCreation.LevelName, false);

                            BuildingStructureFunctionalities.updateClips(0);
                            treeViewModel.Refresh();

                            EnableDisableControls();

                            if (Utils.CurrentWorkPlanesControl != null)
                            {
                                ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane,
                                formLevelCreation.LevelName, formLevelCreation.ReferenceLevel, true);
                                Utils.CurrentWorkPlanesControl.Update();
                            }

                            this.expanderModel.IsExpanded = true;
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Opens the creation dialog in its below mode, then follows whichever direction the user
        /// confirmed, with createBelow switching the arguments. Unlike CreateLevel, it neither
        /// refreshes the model views tree nor opens the model section.
        /// </summary>
        public void CreateLevelBelow(string referenceLevelName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                //1.Get the next level index
                int nextLevelNumber = ProjectExplorerInquirer.GetNextLevelIndex(treeViewStructure.ActiveItemName);

                //2.Show the level dialog
                FormLevelCreation formLevelCreation = new FormLevelCreation(referenceLevelName, nextLevelNumber, treeViewStructure.ActiveItemName, false);
                Utils.SetWindowOwner(this, formLevelCreation);

                // As in CreateLevel, only an accepted dialog leads to any database change.
                if (formLevelCreation.ShowDialog() == true)
                {
                    // The dialog can end in either direction; the level is created in that one.
                    bool createBelow = !formLevelCreation.IsCreateAbove();
                    // A null result from either command means nothing was created. Everything
                    // after it is then skipped, including SetLastLevelIndex, so the index stays
                    // unused.
                    if (null != (createBelow ? ProjectExplorerCommands.CreateLevelBelow(treeViewStructure.ActiveItemName, formLevelCreation.LevelName,
                            formLevelCreation.LevelHeight, formLevelCreation.LevelAltitude, formLevelCreation.ReferenceLevel)
                        : ProjectExplorerCommands.CreateLevelAbove(treeViewStructure.ActiveItemName, formLevelCreation.LevelName,
                            formLevelCreation.LevelHeight, formLevelCreation.ReferenceLevel, formLevelCreation.LevelAltitude)))
                    {
                        // createBelow doubles as the DropNodeOn flag: true for a level below and
                        // false for one above, as in CreateLevel's two branches.
                        ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kLevel,
                            formLevelCreation.LevelName, formLevelCreation.ReferenceLevel, createBelow);

                        // The rebuild must come before ActivateLevel, which finds the new item in
                        // treeViewLevel by name.
                        CreateLevelsTree();

                        ProjectExplorerInquirer.SetLastLevelIndex(treeViewStructure.ActiveItemName, nextLevelNumber);
                        ActivateLevel(formLevelCreation.LevelName, false);

                        // Clipping is recomputed after the new level has been activated.
                        BuildingStructureFunctionalities.updateClips(0);

                        EnableDisableControls();

                        if (Utils.CurrentWorkPlanesControl != null)
                        {
                            ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane,
                            formLevelCreation.LevelName, formLevelCreation.ReferenceLevel, createBelow);
                            Utils.CurrentWorkPlanesControl.Update();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Copies a level above the named reference without showing a dialog. The new name is the
        /// level prompt plus the next index; when GetNextLevelIndex returns 4, the name is "Level
        /// 4". Its elevation is the reference's absolute height plus its main plane height.
        /// </summary>
        public void CopyLevelAbove(string referenceLevelName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // Looked up in the structure active in the tree. A name not found there ends the
                // method with nothing created.
                LevelObject referenceLevel = ProjectExplorerInquirer.GetLevelObject(treeViewStructure.ActiveItemName, referenceLevelName);

                if (null != referenceLevel)
                {
                    //1. Get the next level index
                    int nextLevelNumber = ProjectExplorerInquirer.GetNextLevelIndex(treeViewStructure.ActiveItemName);

                    //2. Add new offset labels on all levels
                    string currentLevelName = Utils.ReadPrompt(Strings.StringLevel, "Level") + " " + nextLevelNumber.ToString();

                    // A zero result from the height call falls back to the default level height.
                    // The absolute elevation is raised only when its own call succeeds. Example:
                    // absolute 3000 and height 3500 give 6500.
                    double baseLevelOffset = defaultLevelHeight;
                    // Both values are passed as out arguments below, so the callee assigns them
                    // and these starting values are replaced.
                    double currentAbsoluteElevation = defaultLevelHeight;
                    // A return value of 0 counts as failure here and any other value as success,
                    // for both height calls.
                    if (referenceLevel.CalculateMainPlaneHeight(out baseLevelOffset) == 0)
                    {
                        baseLevelOffset = defaultLevelHeight;
                    }
                    if (referenceLevel.CalculateMainPlaneAbsoluteHeight(out currentAbsoluteElevation) != 0)
                    {
                        currentAbsoluteElevation += baseLevelOffset;
                    }

                    //3. Create a new level above
                    if (null != ProjectExplorerCommands.CopyLevelAbove(referenceLevel, currentLevelName, currentAbsoluteElevation))
                    {
                        // false places the copy on the above side of the reference, as in
                        // CreateLevel's above branch.
                        ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kLevel,
                            currentLevelName, referenceLevelName, false);

                        CreateLevelsTree();

                        // Recorded only after a successful copy, so the next copy or creation gets
                        // the following number.
                        ProjectExplorerInquirer.SetLastLevelIndex(treeViewStructure.ActiveItemName, nextLevelNumber);
                        ActivateLevel(currentLevelName, false);

                        BuildingStructureFunctionalities.updateClips(0);

                        // Runs after the copy is activated, so the lock and create buttons reflect
                        // the new level.
                        EnableDisableControls();

                        if (Utils.CurrentWorkPlanesControl != null)
                        {
                            // The work-plane node is placed with the same name, reference and flag
                            // as the level node.
                            ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane,
                                currentLevelName, referenceLevelName, false);
                            Utils.CurrentWorkPlanesControl.Update();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Works like CopyLevelAbove, but subtracts the height so the copy sits one storey below
        /// the reference, and passes true to both DropNodeOn calls.
        /// </summary>
        public void CopyLevelBelow(string referenceLevelName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                LevelObject referenceLevel = ProjectExplorerInquirer.GetLevelObject(treeViewStructure.ActiveItemName, referenceLevelName);

                if (null != referenceLevel)
                {
                    //1. Get the next level index
                    int nextLevelNumber = ProjectExplorerInquirer.GetNextLevelIndex(treeViewStructure.ActiveItemName);

                    //2. Add new offset labels on all levels
                    string currentLevelName = Utils.ReadPrompt(Strings.StringLevel, "Level") + " " + nextLevelNumber.ToString();

                    double baseLevelOffset = defaultLevelHeight;
                    // As in CopyLevelAbove, the out arguments replace these starting values.
                    double currentAbsoluteElevation = defaultLevelHeight;
                    // A zero result from the height call falls back to the default level height.
                    // The absolute elevation is reduced only when its own call succeeds. Example:
                    // absolute 6000 and height 3000 give 3000.
                    if (referenceLevel.CalculateMainPlaneHeight(out baseLevelOffset) == 0)
                    {
                        baseLevelOffset = defaultLevelHeight;
                    }
                    if (referenceLevel.CalculateMainPlaneAbsoluteHeight(out currentAbsoluteElevation) != 0)
                    {
                        // Example: absolute 3000 and height 3000 give 0, so copying below the
                        // lowest storey can produce an elevation of zero or below.
                        currentAbsoluteElevation -= baseLevelOffset;
                    }

                    //3. Create a new level below
                    if (null != ProjectExplorerCommands.CopyLevelBelow(referenceLevel, currentLevelName, currentAbsoluteElevation))
                    {
                        ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kLevel,
                            currentLevelName, referenceLevelName, true);

                        CreateLevelsTree();

                        ProjectExplorerInquirer.SetLastLevelIndex(treeViewStructure.ActiveItemName, nextLevelNumber);
                        // The copy becomes the active level, and the other levels keep their on or
                        // off state.
                        ActivateLevel(currentLevelName, false);

                        BuildingStructureFunctionalities.updateClips(0);

                        EnableDisableControls();

                        if (Utils.CurrentWorkPlanesControl != null)
                        {
                            ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane,
                                currentLevelName, referenceLevelName, true);
                            Utils.CurrentWorkPlanesControl.Update();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        #region ModelViews
        /// <summary>
        /// The model view is created by a command that takes no name or position, inside a plain
        /// safe-code scope rather than an undo scope.
        /// </summary>
        public void CreateModelView()
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                ProjectExplorerCommands.CreateModelView();
                LocalTransactionManager.EndSafeCode();

                // The tree is refreshed after the transaction closes.
                treeViewModel.Refresh();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion

        #region Remove
        /// <summary>
        /// Removes a level, or a folder with everything beneath it, from the active structure. A
        /// name not found in treeViewLevel leads only to the final EnableDisableControls call.
        /// </summary>
        public void RemoveTreeLevelItem(string itemName)
        {
            try
            {
                WPFTreeViewItem item = treeViewLevel.FindItem(itemName);

                if (null != item)
                {
                    LocalTransactionManager.BeginSafeCode();
                    // The folder test relies on the item's status flag. Any item without kFolder
                    // is treated as a level.
                    if (item.HasStatus(TreeViewItemStatus.kFolder))
                    {
                        // Nested folders are cleared recursively by name. Child levels are deleted
                        // without their working planes. Then the folder node is dropped from both
                        // the level and the work-plane trees, which share folder names.
                        for(int i = 0; i < item.Items.Count; i++)
                        {
                            // Children that are not WPFTreeViewItem instances are skipped.
                            WPFTreeViewItem childItem = item.Items[i] as WPFTreeViewItem;

                            if(null != childItem)
                            {
                                if (childItem.HasStatus(TreeViewItemStatus.kFolder))
                                {
                                    // The recursive call opens its own safe-code scope inside this
                                    // one and runs the whole removal sequence for the subfolder,
                                    // including its own refreshes.
                                    RemoveTreeLevelItem(childItem.TVIName);
                                }
                                else
                                {
                                    // Uses the active structure name from the database, while the
                                    // folder node removals below use the tree's active name.
                                    ProjectExplorerCommands.DeleteLevel(ProjectExplorerInquirer.GetActiveStructureName(), childItem.TVIName, false);
                                }
                            }
                        }

                        // The level tree node and the work-plane tree node of the folder are
                        // removed by the same name.
                        ProjectExplorerCommands.RemoveTreeNode(treeViewStructure.ActiveItemName, TreeViewType.kLevel, itemName);
                        ProjectExplorerCommands.RemoveTreeNode(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane, itemName);
                    }
                    else
                    {
                        // A plain level is looked up first. When it is missing nothing is deleted,
                        // but the refresh below still runs.
                        LevelObject level = ProjectExplorerInquirer.GetLevelObject(treeViewStructure.ActiveItemName, itemName);

                        if (null != level)
                        {
                            // Tag must hold a boxed MessageBoxResult set by the caller. Yes also
                            // deletes the level's working plane. A null or other Tag makes the
                            // cast throw, and the catch below reports it.
                            bool deleteWorkingPlane = ((MessageBoxResult)Tag == MessageBoxResult.Yes);
                            ProjectExplorerCommands.DeleteLevel(ProjectExplorerInquirer.GetActiveStructureName(), itemName, deleteWorkingPlane);
                        }
                    }

                    // Refreshes the model views tree, not the levels tree.
                    treeViewModel.Refresh();

                    EnableDisableControls();

                    if (Utils.CurrentWorkPlanesControl != null)
                        Utils.CurrentWorkPlanesControl.Update();

                    LocalTransactionManager.EndSafeCode();
                }

                // Runs whether or not the item was found. When it was found, this is a second call
                // after the one inside the branch.
                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Removes a model view, or a folder with all model views under it, from the active
        /// structure, then refreshes the model views tree and the control states.
        /// </summary>
        public void RemoveModelViewItem(string itemName)
        {
            try
            {
                WPFTreeViewItem item = treeViewModel.FindItem(itemName);

                if (null != item)
                {
                    LocalTransactionManager.BeginSafeCode();
                    if (item.HasStatus(TreeViewItemStatus.kFolder))
                    {
                        // Child model views are deleted from the database one by one. The folder
                        // node itself is removed from the saved tree only after its contents are
                        // gone.
                        for (int i = 0; i < item.Items.Count; i++)
                        {
                            WPFTreeViewItem childItem = item.Items[i] as WPFTreeViewItem;

                            if (null != childItem)
                            {
                                if (childItem.HasStatus(TreeViewItemStatus.kFolder))
                                {
                                    RemoveModelViewItem(childItem.TVIName);
                                }
                                else
                                {
                                    // Each child model view is fetched by name in the active
                                    // structure, and a name with no object is skipped.
                                    ModelViewObject modelView = ProjectExplorerInquirer.GetModelViewObject(ProjectExplorerInquirer.GetActiveStructureName(), childItem.TVIName);
                                    if (null != modelView)
                                    {
                                        // Deletion goes directly through the object's DelFromDb,
                                        // not through a ProjectExplorerCommands call.
                                        modelView.DelFromDb();
                                    }
                                }
                            }
                        }

                        ProjectExplorerCommands.RemoveTreeNode(treeViewStructure.ActiveItemName, TreeViewType.kModelView, itemName);
                    }
                    else
                    {
                        // A plain model view is found by name. If none is found, nothing is
                        // deleted and the refresh still runs.
                        ModelViewObject modelView = ProjectExplorerInquirer.GetModelViewObject(ProjectExplorerInquirer.GetActiveStructureName(), itemName);
                        if (null != modelView)
                        {
                            modelView.DelFromDb();
                        }
                    }

                    treeViewModel.Refresh();

                    EnableDisableControls();

                    LocalTransactionManager.EndSafeCode();
                }

                // As in RemoveTreeLevelItem, this runs even when the item was not found.
                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Clears the active mark from every level item. Only when turnOtherLevelsOff is set are
        /// the others also turned off. The item is marked active and on only when the command
        /// accepts the level.
        /// </summary>
        public void ActivateLevel(string levelName, bool turnOtherLevelsOff)
        {
            try
            {
                // One undo scope covers the activation and, when requested, the turning off of the
                // other levels.
                LocalTransactionManager.BeginSafeCodeUndo();
                // Every level item is visited. When turnOtherLevelsOff is true, this includes the
                // level about to be activated, which is turned back on below if activation
                // succeeds.
                foreach (var item in treeViewLevel.GetAllItems(false))
                {
                    WPFTreeViewItem wpfItem = (WPFTreeViewItem)item;
                    wpfItem.RemoveStatus(TreeViewItemStatus.kActive);

                    if (turnOtherLevelsOff)
                    {
                        // Turning off updates both the item's status and the database, through
                        // TurnItemOnOff.
                        wpfItem.RemoveStatus(TreeViewItemStatus.kOn);
                        // set status off
                        ProjectExplorerCommands.TurnItemOnOff(wpfItem.TVIName, false, TreeViewType.kLevel);
                    }
                }

                // The level must already be in treeViewLevel, because the item is looked up before
                // the command runs.
                var newActiveLevelItem = treeViewLevel.FindItem(levelName);
                // If the command rejects the level, no item ends up active, because the loop has
                // already cleared every active mark.
                if (ProjectExplorerCommands.ActivateLevel(treeViewStructure.ActiveItemName, levelName))
                {
                    newActiveLevelItem.AddStatus(TreeViewItemStatus.kActive);
                    newActiveLevelItem.AddStatus(TreeViewItemStatus.kOn);
                    // The tree's active item is set only when the database accepted the
                    // activation, so the two stay in agreement.
                    treeViewLevel.ActiveItem = newActiveLevelItem;
                    // set status On
                    ProjectExplorerCommands.TurnItemOnOff(levelName, true, TreeViewType.kLevel);
                }

                EnableDisableControls();
                // Levels drive the work planes, so that control is updated after any activation
                // attempt.
                if (Utils.CurrentWorkPlanesControl != null)
                    Utils.CurrentWorkPlanesControl.Update();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Hands the request straight to ProjectExplorerCommands inside its own undo scope. No tree
        /// is refreshed here.
        /// </summary>
        public void TurnModelViewBoxVisibilityOnOff(string itemName, bool turnOn, TreeViewType type)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                ProjectExplorerCommands.TurnModelViewBoxVisibilityOnOff(itemName, turnOn, type);

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Removes a group, or a folder with all groups beneath it, from the active structure. Each
        /// deleted group is turned off first, and clipping is recomputed only when a deleted group
        /// was visible.
        /// </summary>
        public void RemoveGroupsItem(string itemName)
        {
            try
            {
                WPFTreeViewItem item = treeViewGroups.FindItem(itemName);

                if (null != item)
                {
                    LocalTransactionManager.BeginSafeCode();

                    if (item.HasStatus(TreeViewItemStatus.kFolder))
                    {
                        // This counts how many deleted groups were visible, so clipping is updated
                        // once at the end, and only if at least one of them was shown.
                        int visible = 0;

                        for (int i = 0; i < item.Items.Count; i++)
                        {
                            WPFTreeViewItem childItem = item.Items[i] as WPFTreeViewItem;

                            if (null != childItem)
                            {
                                if (childItem.HasStatus(TreeViewItemStatus.kFolder))
                                {
                                    // A subfolder is removed by a recursive call, which does its
                                    // own clip update, so its groups are not counted here.
                                    RemoveGroupsItem(childItem.TVIName);
                                }
                                else
                                {

                                    ObjectsGroup group = ProjectExplorerInquirer.GetObjectsGroup(ProjectExplorerInquirer.GetActiveStructureName(), childItem.TVIName);

                                    if (null != group)
                                    {
                                        // Visible is summed as an int. For example, three groups
                                        // with Visible 1, 0 and 1 give 2, so the clips are updated
                                        // once after the loop.
                                        visible += group.Visible;
                                        // Each group is turned off before deletion, so its
                                        // visibility is cleared while the object still exists.
                                        TurnItemOnOff(childItem.TVIName, false, TreeViewType.kGroup);
                                        group.DelFromDb();
                                    }
                                }
                            }
                        }
                        // Clipping is recomputed only when a deleted group was visible.
                        if (visible > 0)
                            BuildingStructureFunctionalities.updateClips(0);

                        // The folder node is removed from the saved group tree only after its
                        // contents.
                        ProjectExplorerCommands.RemoveTreeNode(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kGroup, itemName);
                    }
                    else
                    {
                        ObjectsGroup group = ProjectExplorerInquirer.GetObjectsGroup(ProjectExplorerInquirer.GetActiveStructureName(), itemName);

                        if (null != group)
                        {
                            int visible = group.Visible;
                            // TurnItemOnOff calls BeginSafeCodeUndo inside the safe-code scope
                            // opened above.
                            TurnItemOnOff(itemName, false, TreeViewType.kGroup);
                            group.DelFromDb();
                            if (visible > 0)
                                BuildingStructureFunctionalities.updateClips(0);
                        }
                    }

                    LocalTransactionManager.EndSafeCode();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Removes a query, or a folder of queries. No tree refresh or EnableDisableControls call
        /// follows, unlike the level and model view removals.
        /// </summary>
        public void RemoveQueriesItem(string itemName)
        {
            try
            {
                WPFTreeViewItem item = treeViewQueries.FindItem(itemName);

                if (null != item)
                {
                    LocalTransactionManager.BeginSafeCode();

                    if (item.HasStatus(TreeViewItemStatus.kFolder))
                    {
                        // Works like the groups branch, except queries are not turned off before
                        // deletion.
                        int visible = 0;
                        for (int i = 0; i < item.Items.Count; i++)
                        {
                            WPFTreeViewItem childItem = item.Items[i] as WPFTreeViewItem;

                            if (null != childItem)
                            {
                                if (childItem.HasStatus(TreeViewItemStatus.kFolder))
                                {
                                    RemoveQueriesItem(childItem.TVIName);
                                }
                                else
                                {

                                    ObjectsQuery query = ProjectExplorerInquirer.GetQueriesObject(ProjectExplorerInquirer.GetActiveStructureName(), childItem.TVIName);

                                    if (null != query)
                                    {
                                        // For example, two visible queries and one hidden one give
                                        // visible = 2.
                                        visible += query.Visible;
                                        query.DelFromDb();
                                    }
                                }
                            }
                        }
                        // Same rule for queries: clip update once, only if something visible was
                        // removed.
                        if (visible > 0)
                            BuildingStructureFunctionalities.updateClips(0);

                        ProjectExplorerCommands.RemoveTreeNode(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kQuery, itemName);
                    }
                    else
                    {
                        ObjectsQuery query = ProjectExplorerInquirer.GetQueriesObject(ProjectExplorerInquirer.GetActiveStructureName(), itemName);

                        if (null != query)
                        {
                            int visible = query.Visible;
                            query.DelFromDb();
                            if(visible > 0)
                                BuildingStructureFunctionalities.updateClips(0);
                        }
                    }

                    LocalTransactionManager.EndSafeCode();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// The catch here goes to ExceptionHandler.HandleSafeCode, as do the group element methods
        /// and the create group and create query methods below.
        /// </summary>
        public void TurnItemOnOff(string itemName, bool turnOn, TreeViewType type)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                ProjectExplorerCommands.TurnItemOnOff(itemName, turnOn, type);

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// Acts on the named group of the active structure in a plain safe-code scope, while the
        /// removal below uses an undo scope.
        /// </summary>
        public void AddElementsToGroup(string groupName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
            
                ProjectExplorerCommands.AddElementsToGroup(ProjectExplorerInquirer.GetActiveStructureName(), groupName);

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        public void RemoveElementsFromGroup(string groupName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                ProjectExplorerCommands.RemoveElementsFromGroup(ProjectExplorerInquirer.GetActiveStructureName(), groupName);

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// Picks a group name not yet used in the active structure and creates the group in
        /// folderName.
        /// </summary>
        public void CreateGroup(string folderName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                string title = Utils.ReadPrompt(Strings.StringGroup, "Group");
                string proposedGroupName = title;
                // The candidate is checked against the names returned for the active structure's
                // group tree.
                List<string> allItems = ProjectExplorerInquirer.GetAllItems(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kGroup);
                int count = 1;
                // The first fallback is "Group 1". With "Group" and "Group 1" taken, the result is
                // "Group 2".
                while (allItems.Contains(proposedGroupName))
                {
                    // Example: with "Group" taken and "Group 1" free, the loop runs once and the
                    // group is named "Group 1".
                    proposedGroupName = title + " " + count.ToString();
                    count++;
                }

                // A null result means no group was created, and the section is left as it was.
                if (ProjectExplorerCommands.CreateGroup(proposedGroupName, folderName) != null)
                {
                    this.expanderGroups.IsExpanded = true;
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// Opens the query properties through the same command that ShowQueriesProperties uses,
        /// with an empty query name and the given folder.
        /// </summary>
        public void CreateQuery(string folderName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // The queries section is expanded only when this call returns non-zero.
                if (ProjectExplorerCommands.ShowQueryProperties("", folderName, 0, 1) != 0)
                {
                    this.expanderQueries.IsExpanded = true;
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }
        #endregion

        #region Check In/Check out
        /// <summary>
        /// The structure named by the argument is the object checked out, and the tree's active
        /// structure is passed as the first argument.
        /// </summary>
        public void CheckOutStructure(string structureName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                // A full check-out of one item needs its panel checked out, per the cached flag.
                // The Partially* variants below skip this check.
                if (structuresPanelIsCheckedOut)
                {
                    ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, structureName, TreeViewItemType.kStructure, false);
                    // The error text is registered only when the check-out was attempted.
                    Utils.SetCheckOutErrorMessageInfo(Strings.StringCheckOutStructureError, "Structure cannot be checked out.");
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// A full check-out of one level, attempted only while the cached flag says the levels
        /// panel is checked out. false as the last argument separates it from the partial variant.
        /// </summary>
        public void CheckOutLevel(string levelName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                if (levelsPanelIsCheckedOut)
                {
                    ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, levelName, TreeViewItemType.kLevel, false);
                    Utils.SetCheckOutErrorMessageInfo(Strings.StringCheckOutLevelError, "Level cannot be checked out.");
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// The partial check-out passes true as the last argument and runs whatever the panel
        /// state.
        /// </summary>
        public void PartiallyCheckOutLevel(string levelName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, levelName, TreeViewItemType.kLevel, true);
                Utils.SetCheckOutErrorMessageInfo(Strings.StringPartiallyCheckOutLevelError, "Level cannot be partially checked out.");
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Model view variant of the full check-out, gated by the cached model views flag.
        /// </summary>
        public void CheckOutModelView(string modelViewName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                if (modelViewsPanelIsCheckedOut)
                {
                    ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, modelViewName, TreeViewItemType.kModelView, false);
                    Utils.SetCheckOutErrorMessageInfo(Strings.StringCheckOutModelViewError, "Model view cannot be checked out.");
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        public void PartiallyCheckOutModelView(string modelViewName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, modelViewName, TreeViewItemType.kModelView, true);
                Utils.SetCheckOutErrorMessageInfo(Strings.StringPartiallyCheckOutModelViewError, "Model view cannot be partially checked out.");
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        public void CheckOutGroup(string groupName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                if (groupsPanelIsCheckedOut)
                {
                    // A full group check-out goes through CheckOutGroup. A partial one uses
                    // CheckOutObject with kGroups.
                    ProjectExplorerCommands.CheckOutGroup(treeViewStructure.ActiveItemName, groupName);
                    Utils.SetCheckOutErrorMessageInfo(Strings.StringCheckOutGroupError, "Group cannot be checked out.");
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// The partial variant uses CheckOutObject with TreeViewItemType.kGroups.
        /// </summary>
        public void PartiallyCheckOutGroup(string groupName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, groupName, TreeViewItemType.kGroups, true);
                Utils.SetCheckOutErrorMessageInfo(Strings.StringPartiallyCheckOutGroupError, "Group cannot be partially checked out.");
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Query variant of the full check-out, gated by the cached queries flag.
        /// </summary>
        public void CheckOutQuery(string queryName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                if (queriesPanelIsCheckedOut)
                {
                    ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, queryName, TreeViewItemType.kQuery, false);
                    Utils.SetCheckOutErrorMessageInfo(Strings.StringCheckOutQueryError, "Query cannot be checked out.");
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        public void PartiallyCheckOutQuery(string queryName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, queryName, TreeViewItemType.kQuery, true);
                Utils.SetCheckOutErrorMessageInfo(Strings.StringPartiallyCheckOutQueryError, "Query cannot be partially checked out.");
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Clears the active level in both the tree and the database, turns the level off and
        /// recomputes clipping, all within one undo scope.
        /// </summary>
        public void DeactivateLevel(string levelName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                // If the name is not in treeViewLevel, the null item makes RemoveStatus throw, and
                // the catch reports it.
                var currentLevelItem = treeViewLevel.FindItem(levelName);
                currentLevelItem.RemoveStatus(TreeViewItemStatus.kActive);
                currentLevelItem.RemoveStatus(TreeViewItemStatus.kOn);
                treeViewLevel.ActiveItem = null;
                // An empty name clears the active level in the database, and the level is also
                // turned off before clipping is recomputed.
                ProjectExplorerCommands.ActivateLevel(treeViewStructure.ActiveItemName, "");
                ProjectExplorerCommands.TurnItemOnOff(levelName, false, TreeViewType.kLevel);
                // Clipping is recomputed after the level has been turned off, so its effect is
                // removed.
                BuildingStructureFunctionalities.updateClips(0);
                EnableDisableControls();
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion

        #region ShowProperties
        /// <summary>
        /// Opens the level properties dialog and applies its result: a new name for the level and
        /// its main working plane, a new absolute altitude and possibly a new reference level. It
        /// then rebuilds the levels tree.
        /// </summary>
        public void ShowLevelProperties(string levelName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                //Get current level + upper level
                LevelObject currentLevel = ProjectExplorerInquirer.GetLevelObject(treeViewStructure.ActiveItemName, levelName);

                //Get altitudes
                double currentAbsoluteElevation = 0.0f;
                double upperAbsoluteElevation = 0.0f;
                string upperLevelName = "";
                // When no level is found, both altitudes stay 0 and the reference name stays empty
                // when they are passed to the dialog.
                if(null != currentLevel)
                {
                    currentLevel.CalculateMainPlaneAbsoluteHeight(out currentAbsoluteElevation);

                    if(null != currentLevel.LevelBelow)
                    {
                        // The level below supplies the second altitude and the reference name
                        // given to the dialog. When there is no level below, they stay 0 and
                        // empty.
                        currentLevel.LevelBelow.CalculateMainPlaneAbsoluteHeight(out upperAbsoluteElevation);
                        upperLevelName = currentLevel.LevelBelow.Parent.GetStructureItemName(currentLevel.LevelBelow);
                    }
                }

                BuildingStructureManager bsm = BuildingStructureManager.getBuildingStructureManager();
                // The dialog opens only when a building structure manager is available. Otherwise
                // the method closes its scope and does nothing else.
                if (null != bsm)
                {
                    var bso = bsm.CurrentBSO;

                    // Any properties dialog still open from an earlier call is closed first, so at
                    // most one exists per control.
                    if (null != formLevelProperties)
                    {
                        formLevelProperties.Close();
                        formLevelProperties = null;
                    }

                    // The last argument is true when the levels panel is not checked out.
                    formLevelProperties = new FormLevelProperties(levelName, currentAbsoluteElevation, upperAbsoluteElevation,
                        upperLevelName, !IsLevelsPanelCheckedOut);
                    Utils.SetWindowOwner(this, formLevelProperties);
                    // ShowDialog blocks until the dialog closes. formLevelProperties stays
                    // assigned afterwards and is closed again at the next call.
                    if (formLevelProperties.ShowDialog() == true)
                    {
                        // The level and its main working plane receive the same name, as in
                        // RenameLevel.
                        currentLevel.Parent.SetStructureItemName(currentLevel, formLevelProperties.LevelName);
                        var workingPlane = currentLevel.MainWorkingPlane;
                        if (null != workingPlane)
                        {
                            workingPlane.Parent.SetStructureItemName(workingPlane, formLevelProperties.LevelName);
                        }
                        // Moves the main plane to the altitude entered in the dialog, which is an
                        // absolute height like the one read above.
                        currentLevel.MoveMainPlaneToAbsoluteHeight(formLevelProperties.LevelAltitude);

                        // The reference level is reassigned only when the user picked a different
                        // one.
                        if(upperLevelName != formLevelProperties.ReferenceLevel)
                        {
                            // The new reference is looked up by name in the active structure. A
                            // name not found gives null.
                            currentLevel.LevelBelow = ProjectExplorerInquirer.GetLevelObject(treeViewStructure.ActiveItemName,
                                formLevelProperties.ReferenceLevel);
                        }

                        // The levels tree is rebuilt so it shows the new name and order.
                        CreateLevelsTree();
                        
                        if (Utils.CurrentWorkPlanesControl != null)
                            Utils.CurrentWorkPlanesControl.Update();

                        Utils.FocusToAcad();
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Selects the model view, then opens the properties of the selection.
        /// ShowModelViewProperties takes no name, so the selection is what identifies the model
        /// view.
        /// </summary>
        public void ShowModelViewProperties(string modelViewName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();

                //1. Select the object
                ProjectExplorerCommands.SelectObject(ProjectExplorerInquirer.GetActiveStructureName(),
                    modelViewName, TreeViewItemType.kModelView);

                //2. Show the object properties
                ProjectExplorerCommands.ShowModelViewProperties();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        public bool ShowGroupProperties(string groupName)
        {
            bool success = false;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // The locked state is read fresh from the database through the property, not from
                // the cached field.
                bool isPanelLocked = !IsGroupsPanelCheckedOut;
                // The dialog receives every group name of the active structure along with the
                // current name.
                List<string> allGroups = ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, TreeViewType.kGroup);
                // Returns true only when the dialog is accepted. The rename then checks for name
                // clashes again.
                FormGroupProperties formGroupProperties = new FormGroupProperties(isPanelLocked, groupName, allGroups);
                Utils.SetWindowOwner(this, formGroupProperties);
                if (formGroupProperties.ShowDialog() == true)
                {
                    // RenameGroup calls BeginSafeCodeUndo again inside this scope and refreshes
                    // the group tree itself.
                    RenameGroup(groupName, formGroupProperties.GroupName);
                    success = true;
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            return success;
        }

        /// <summary>
        /// Passes all four arguments to the command inside an undo scope.
        /// </summary>
        public void ShowQueriesProperties(string queryName, string folderName, int nRunQuery, int nResetQuery)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                ProjectExplorerCommands.ShowQueryProperties(queryName, folderName, nRunQuery, nResetQuery);

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        public void ShowFolderProperties(string folderName, TreeViewType tvType)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // The status is read for the named folder in the tree of the given type in the
                // active structure.
                FolderCheckOutStatus status = ProjectExplorerInquirer.GetFolderCheckOutStatus(treeViewStructure.ActiveItemName, folderName, tvType);
                bool isPanelLocked = false;
                // Only levels and model views read a panel state. For any other type, the folder
                // dialog gets false. Names in the work-plane tree always count as existing.
                if (TreeViewType.kLevel == tvType)
                {
                    isPanelLocked = !IsLevelsPanelCheckedOut;
                }
                else if (TreeViewType.kModelView == tvType)
                {
                    isPanelLocked = !IsModelViewsPanelCheckedOut;
                }

                // false here; CreateFolder passes false for the same dialog argument.
                bool showScaleHideOptions = false;
                List<string> existingFolders = ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, tvType);
                existingFolders.AddRange(ProjectExplorerInquirer.GetFolders(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane));

                FormFolderProperties formFolderProperties = new FormFolderProperties(status, isPanelLocked,
                    folderName, existingFolders, showScaleHideOptions);
                Utils.SetWindowOwner(this, formFolderProperties);

                if (formFolderProperties.ShowDialog() == true)
                {
                    // The result of RenameFolder is not used here.
                    RenameFolder(folderName, formFolderProperties.FolderName, tvType);
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        public void CheckOutFolderContents(string folderName, TreeViewType tvType)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();

                // Level and model-view folders are handled. Every item under the folder is checked
                // out one by one as its kind, and the warning text is set once after the loop.
                // Other tree types do nothing.
                if (TreeViewType.kLevel == tvType || TreeViewType.kModelView == tvType)
                {
                    // The folder node is found by name under the tree root of the given type.
                    BuildingStructureTreeObjectData folderNode = ProjectExplorerInquirer.GetTreeNode(ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, tvType), folderName);
                    List<string> levelNames = new List<string>();
                    ProjectExplorerInquirer.GetSubItems(folderNode, false, true, ref levelNames);

                    for (int i = 0; i < levelNames.Count; i++)
                    {
                        // Each name is checked out as a level or a model view according to tvType,
                        // with false for a full check-out.
                        ProjectExplorerCommands.CheckOutObject(treeViewStructure.ActiveItemName, levelNames[i], TreeViewType.kLevel == tvType ? TreeViewItemType.kLevel : TreeViewItemType.kModelView, false);
                    }
                    Utils.SetCheckOutErrorMessageInfo(Strings.StringCheckOutWarningText, "The following items could not be checked out: ");
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion

        #region Rename
        /// <summary>
        /// Renames a level and its main working plane when the new name is free in the level tree,
        /// then refreshes the levels tree and the work planes control and returns focus to the
        /// drawing.
        /// </summary>
        public void RenameLevel(string oldName, string newName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                List<string> allItems = ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, TreeViewType.kLevel);
                // A taken name skips the rename without notice, and the refresh below runs either
                // way.
                if (!allItems.Contains(newName))
                {
                    LevelObject level = ProjectExplorerInquirer.GetLevelObject(treeViewStructure.ActiveItemName, oldName);
                    if (null != level)
                    {
                        // The main working plane is renamed too, so the level and its plane keep
                        // the same name.
                        level.Parent.SetStructureItemName(level, newName);

                        var workingPlane = level.MainWorkingPlane;
                        if (null != workingPlane)
                        {
                            workingPlane.Parent.SetStructureItemName(workingPlane, newName);
                        }
                    }
                }

                treeViewLevel.Refresh();

                if (Utils.CurrentWorkPlanesControl != null)
                    Utils.CurrentWorkPlanesControl.Update();

                Utils.FocusToAcad();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Same check and refresh pattern for model views, with no work planes involved.
        /// </summary>
        public void RenameModelView(string oldName, string newName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                List<string> allItems = ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, TreeViewType.kModelView);
                if (!allItems.Contains(newName))
                {
                    ModelViewObject modelView = ProjectExplorerInquirer.GetModelViewObject(treeViewStructure.ActiveItemName, oldName);
                    if (null != modelView)
                    {
                        modelView.Parent.SetStructureItemName(modelView, newName);
                    }
                }

                treeViewModel.Refresh();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Same pattern for queries.
        /// </summary>
        public void RenameQuery(string oldName, string newName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                List<string> allItems = ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, TreeViewType.kQuery);
                if (!allItems.Contains(newName))
                {
                    ObjectsQuery query = ProjectExplorerInquirer.GetQueriesObject(treeViewStructure.ActiveItemName, oldName);
                    if (null != query)
                    {
                        query.Parent.SetStructureItemName(query, newName);
                    }
                }

                treeViewQueries.Refresh();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        public void RenameGroup(string oldName, string newName)
        {
            try
            {
                // The undo scope lets the rename and the node move be undone together.
                LocalTransactionManager.BeginSafeCodeUndo();

                List<string> allItems = ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, TreeViewType.kGroup);
                // Renames are skipped without notice when the new name is already used in this
                // tree. The tree is refreshed either way.
                if (!allItems.Contains(newName))
                {
                    // The parent folder is looked up by the old name before renaming, because the
                    // lookup is by name. DropNodeOn then puts the renamed node back under that
                    // same folder.
                    BuildingStructureTreeObjectData parentFolder = ProjectExplorerInquirer.GetTreeParentNode(ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, TreeViewType.kGroup), oldName);
                    ObjectsGroup group = ProjectExplorerInquirer.GetObjectsGroup(treeViewStructure.ActiveItemName, oldName);
                    if (null != group)
                    {
                        group.Parent.SetStructureItemName(group, newName);
                    }
                    // Puts the renamed node back under the folder found before the rename, since
                    // the node now carries the new name.
                    ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kGroup, newName, parentFolder.Name, true);
                }

                Utils.GetTree(TreeViewType.kGroup).Refresh();

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Renames a folder in the tree of the given type and, for level folders, in the work-plane
        /// tree as well. Returns true on success or when nothing had to change, and false when the
        /// new name is taken or an exception occurs.
        /// </summary>
        public bool RenameFolder(string oldName, string newName, TreeViewType tvType)
        {
            bool success = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // Renaming to the same name or to an empty name changes nothing.
                if (oldName == newName || String.IsNullOrEmpty(newName))
                {
                    // Example: an oldName of "A" with a newName of "A" or "" returns true without
                    // any database change.
                    success = true;
                }
                else
                {
                    List<string> allItems = ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, tvType);
                    // Level folders are mirrored in the work-plane tree, so a new name must be
                    // free in both trees, and both folders are renamed.
                    if (tvType == TreeViewType.kLevel)
                    {
                        allItems.AddRange(ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane));
                    }
                    // With the name taken, success stays false, and the trees below are still
                    // refreshed.
                    if (!allItems.Contains(newName))
                    {
                        BuildingStructureTreeObjectData parentNode = ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, tvType);
                        BuildingStructureTreeObjectData parentWpNode = ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane);

                        // Folder nodes are found by name in each tree. A missing node is not
                        // renamed, but DropNodeOn is still called.
                        BuildingStructureTreeObjectData nodeFolder = ProjectExplorerInquirer.GetTreeNode(parentNode, oldName);
                        BuildingStructureTreeObjectData nodeWpFolder = ProjectExplorerInquirer.GetTreeNode(parentWpNode, oldName);
                        // The parent is looked up by the old name before the rename, because the
                        // node answers to the new name afterwards.
                        BuildingStructureTreeObjectData parentFolder = ProjectExplorerInquirer.GetTreeParentNode(parentNode, oldName);
                        if (null != nodeFolder)
                        {
                            // The node object is renamed in place. DropNodeOn then moves it, under
                            // its new name, beneath the parent found above.
                            nodeFolder.Name = newName;
                        }

                        ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, tvType, newName, parentFolder.Name, true);

                        if (tvType == TreeViewType.kLevel)
                        {
                            if (null != nodeWpFolder)
                            {
                                nodeWpFolder.Name = newName;
                            }

                            // The work-plane folder is dropped under the name of the level tree's
                            // parent folder, which the two mirrored trees share.
                            ProjectExplorerCommands.DropNodeOn(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane, newName, parentFolder.Name, true);
                        }
                        success = true;
                    }
                }

                // The tree is refreshed even when nothing was renamed, for example when the name
                // was taken.
                if (null != Utils.GetTree(tvType))
                {
                    // Refresh rebuilds the items. The expanded state is read by the old name first
                    // and reapplied under the new name. It defaults to expanded when the old item
                    // is not found.
                    bool isExpanded = true;
                    WPFTreeViewItem item = Utils.GetTree(tvType).FindItem(oldName);
                    if (null != item)
                        isExpanded = item.IsExpanded;

                    Utils.GetTree(tvType).Refresh();

                    item = Utils.GetTree(tvType).FindItem(newName);
                    if (null != item)
                        item.IsExpanded = isExpanded;
                }
                // For level folders, the work-plane tree gets the same refresh and expanded-state
                // restore.
                if (tvType == TreeViewType.kLevel && null != Utils.GetTree(TreeViewType.kWorkPlane))
                {
                    bool isExpanded = true;
                    WPFTreeViewItem itemWp = Utils.GetTree(TreeViewType.kWorkPlane).FindItem(oldName);
                    if (null != itemWp)
                        isExpanded = itemWp.IsExpanded;

                    Utils.GetTree(TreeViewType.kWorkPlane).Refresh();

                    itemWp = Utils.GetTree(TreeViewType.kWorkPlane).FindItem(newName);
                    if (null != itemWp)
                        itemWp.IsExpanded = isExpanded;
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            return success;
        }

        /// <summary>
        /// Proposes "New folder", then "New folder 1", "New folder 2" and so on until the name is
        /// free. For level folders, names used in the work-plane tree count as taken. There is no
        /// try/catch here, so exceptions reach the caller.
        /// </summary>
        public string CreateFolder(BuildingStructureTreeObjectData parentFolder, TreeViewType tvType)
        {
            // One undo scope covers the dialog and both folder creations.
            LocalTransactionManager.BeginSafeCodeUndo();

            List<string> allItems = ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, tvType);
            if (tvType == TreeViewType.kLevel)
            {
                allItems.AddRange(ProjectExplorerInquirer.GetAllItems(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane));
            }
            // Example: with "New folder" and "New folder 1" taken, the loop tries "New folder 1",
            // then "New folder 2", and stops there.
            string folderName = defaultFolderName;

            int count = 1;
            while (allItems.Contains(folderName))
            {
                folderName = defaultFolderName + " " + count.ToString();
                count++;
            }

            // The dialog opens with a not-connected status and not locked, and it receives the
            // taken names.
            FormFolderProperties formFolderProperties = new FormFolderProperties(FolderCheckOutStatus.kNotConnected, false, folderName, 
                allItems, false);
            Utils.SetWindowOwner(this, formFolderProperties);

            if (formFolderProperties.ShowDialog() == true)
            {
                // The user may change the proposed name, and the entered name is used for both
                // trees.
                folderName = formFolderProperties.FolderName;

                // The tree is refreshed only when the folder was created.
                if (null != ProjectExplorerCommands.CreateFolder(treeViewStructure.ActiveItemName, folderName, parentFolder, tvType))
                {
                    if (null != Utils.GetTree(tvType))
                    {
                        Utils.GetTree(tvType).Refresh();
                    }
                }

                if (tvType == TreeViewType.kLevel)
                {
                    // The work-plane copy of a level folder is created under the work-plane folder
                    // of the same name. A null parent means the root.
                    BuildingStructureTreeObjectData nodeWp = null;
                    if (null != parentFolder)
                    {
                        nodeWp = ProjectExplorerInquirer.GetTreeNode(ProjectExplorerInquirer.GetTreeRoot(treeViewStructure.ActiveItemName, TreeViewType.kWorkPlane), parentFolder.Name);
                    }

                    // This work-plane creation passes one more argument, true, than the call
                    // above.
                    if (null != ProjectExplorerCommands.CreateFolder(treeViewStructure.ActiveItemName, folderName, nodeWp, TreeViewType.kWorkPlane, true))
                    {
                        if (null != Utils.GetTree(TreeViewType.kWorkPlane))
                        {
                            Utils.GetTree(TreeViewType.kWorkPlane).Refresh();
                        }
                    }
                }
            }

            LocalTransactionManager.EndSafeCode();

            // When the dialog is cancelled, the proposed name is returned and nothing is created.
            return folderName;
        }
        #endregion
        #endregion

        /// <summary>
        /// Asks the parent control bar, through parentControlBarHandle, to move focus to the
        /// drawing.
        /// </summary>
        public void FocusToAcad()
        {
            // Posted, not sent, so this returns before the parent handles the request.
            User32.PostMessage(parentControlBarHandle, User32.WM_FOCUS_TO_ACAD, 0, 0);
        }

        #region ASFilters
        public void DisableASFilters()
        {
            try
            {
                // This turns off every level, model view, group and query in every structure, not
                // only the active one. Clipping is then updated once.
                LocalTransactionManager.BeginSafeCodeUndo();

                List<BuildingStructureObject> structures = ProjectExplorerInquirer.GetStructures();
                foreach (BuildingStructureObject structure in structures)
                {
                    // Structures without a parent are skipped, since their name cannot be read.
                    if (null != structure && null != structure.Parent)
                    {
                        string sn = structure.Parent.GetStructureName(structure);
                        ProjectExplorerCommands.TurnAllLevelsOnOff(sn, false);
                        ProjectExplorerCommands.TurnAllModelViewOnOff(sn, false);
                        ProjectExplorerCommands.TurnAllGroupsOnOff(sn, false);
                        ProjectExplorerCommands.TurnAllQueriesOnOff(sn, false);
                    }
                }
                // Clipping is recomputed once, after all structures have been processed.
                BuildingStructureFunctionalities.updateClips(0);

                LocalTransactionManager.EndSafeCode();

                // The trees are refreshed after the transaction closes, so they read the committed
                // state.
                treeViewLevel.Refresh();
                treeViewModel.Refresh();
                treeViewGroups.Refresh();
                treeViewQueries.Refresh();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
        #endregion

        #region MiscButtons
        #region Mouse
        /// <summary>
        /// The structures button has four looks: active, hover, pressed and pressed-hover.
        /// expanderStructure.IsExpanded picks between the plain pair and the pressed pair on enter
        /// and leave.
        /// </summary>
        private void BtnStructure_MouseEnter(object sender, MouseEventArgs e)
        {
            if (expanderStructure.IsExpanded)
            {
                StructuresBtnSetPressedHoverStyle();
            }
            else
            {
                StructuresBtnSetHoverStyle();
            }
        }

        private void BtnStructure_MouseLeave(object sender, MouseEventArgs e)
        {
            if (expanderStructure.IsExpanded)
            {
                StructuresBtnSetPressedStyle();
            }
            else
            {
                StructuresBtnSetActiveStyle();
            }
        }

        /// <summary>
        /// The show-all button has only an active look and a hover look.
        /// </summary>
        private void BtnShowAll_MouseEnter(object sender, MouseEventArgs e)
        {

            ShowAllBtnSetHoverStyle();
        }

        private void BtnShowAll_MouseLeave(object sender, MouseEventArgs e)
        {
            ShowAllBtnSetActiveStyle();
        }

        /// <summary>
        /// The work planes tab changes the style of its text block, not of the button itself.
        /// </summary>
        private void ButtonWorkPlanes_MouseEnter(object sender, MouseEventArgs e)
        {
            TablikeButtonSetHoverStyle();
        }

        private void ButtonWorkPlanes_MouseLeave(object sender, MouseEventArgs e)
        {
            TablikeButtonSetInactiveStyle();
        }

        /// <summary>
        /// Once disabled here, the button stays disabled until EnableDisableControls enables it
        /// again.
        /// </summary>
        private void BtnCreateLevel_MouseEnter(object sender, MouseEventArgs e)
        {

            // Hovering re-reads the panel state from the database. If the panel has been checked
            // in since, the button is disabled instead of highlighted.
            if (btnCreateLevel.IsEnabled)
            {
                if (IsLevelsPanelCheckedOut == true)
                    CreateLevelAboveBtnSetHoverStyle();
                else
                    btnCreateLevel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Leaving queries the database as well, so one pass of the pointer runs the check twice.
        /// </summary>
        private void BtnCreateLevel_MouseLeave(object sender, MouseEventArgs e)
        {

            if (btnCreateLevel.IsEnabled)
            {
                if (IsLevelsPanelCheckedOut == true)
                    CreateLevelAboveBtnSetActiveStyle();
                else
                    btnCreateLevel.IsEnabled = false;
            }
        }

        private void BtnCreateNewQuery_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same lazy re-check as the create level button, here for the queries panel.
            if (btnCreateNewQuery.IsEnabled)
            {
                if (IsQueriesPanelCheckedOut == true)
                    NewQueryBtnSetHoverStyle();
                else
                    btnCreateNewQuery.IsEnabled = false;
            }
        }

        private void BtnCreateNewQuery_MouseLeave(object sender, MouseEventArgs e)
        {
            if (btnCreateNewQuery.IsEnabled)
            {
                if (IsQueriesPanelCheckedOut == true)
                    NewQueryBtnSetActiveStyle();
                else
                    btnCreateNewQuery.IsEnabled = false;
            }
        }

        /// <summary>
        /// Groups follow the same hover pattern, with the groups panel getter.
        /// </summary>
        private void BtnCreateNewGroup_MouseEnter(object sender, MouseEventArgs e)
        {
            if (btnCreateNewGroup.IsEnabled)
            {
                if (IsGroupsPanelCheckedOut == true)
                    newGroupBtnSetHoverStyle();
                else
                    btnCreateNewGroup.IsEnabled = false;
            }
        }

        private void BtnCreateNewGroup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (btnCreateNewGroup.IsEnabled)
            {
                if (IsGroupsPanelCheckedOut == true)
                    newGroupBtnSetActiveStyle();
                else
                    btnCreateNewGroup.IsEnabled = false;
            }
        }

        /// <summary>
        /// Uses the model views panel getter, while EnableDisableControls enables this button from
        /// the levels panel flag.
        /// </summary>
        private void BtnCreateNewModelView_MouseEnter(object sender, MouseEventArgs e)
        {
            if (btnCreateNewModelView.IsEnabled)
            {
                if (IsModelViewsPanelCheckedOut == true)
                    newModelViewBtnSetHoverStyle();
                else
                    btnCreateNewModelView.IsEnabled = false;
            }
        }

        private void BtnCreateNewModelView_MouseLeave(object sender, MouseEventArgs e)
        {
            if (btnCreateNewModelView.IsEnabled)
            {
                if (IsModelViewsPanelCheckedOut == true)
                    newModelViewBtnSetActiveStyle();
                else
                    btnCreateNewModelView.IsEnabled = false;
            }

        }
        #endregion

        #region Context menus
        /// <summary>
        /// Runs on each context menu opening within the control. A fresh menu is built and attached
        /// to both buttons, so its label matches the current value of single.
        /// </summary>
        void StructuresControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu menu = CreateContextMenu();
            buttonWorkPlanes.ContextMenu = menu;
            buttonStructures.ContextMenu = menu;
        }

        /// <summary>
        /// Builds a one-entry menu: Separate with the Remove image when joined, Join with the Add
        /// image when single. Both entries use miAddRemove_Click.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();

            MenuItem splitOrJoinMenuItem = new MenuItem();
            if (!single)
            {
                splitOrJoinMenuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringSeparate, "Separate"), "Remove", this);
                splitOrJoinMenuItem.Click += new RoutedEventHandler(miAddRemove_Click);
            }
            else
            {
                splitOrJoinMenuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringJoin, "Join"), "Add", this);
                splitOrJoinMenuItem.Click += new RoutedEventHandler(miAddRemove_Click);
            }

            contextMenu.Items.Add(splitOrJoinMenuItem);

            return contextMenu;
        }

        /// <summary>
        /// Flips the mode and stores it for all instances. The parent bar then acts on the posted
        /// message after this handler returns, since PostMessage does not wait.
        /// </summary>
        void miAddRemove_Click(object sender, RoutedEventArgs e)
        {
            // single flips here. The parent learns of it only through the posted WM_ADD_REMOVE
            // message.
            single = !single;
            Utils.isSingle = single;
            User32.PostMessage(parentControlBarHandle, User32.WM_ADD_REMOVE, 0, 0);
        }

        /// <summary>
        /// Sets the mode for this and every instance without posting any message. The menu label
        /// follows at its next opening.
        /// </summary>
        public void SetIsSingle(bool newValue)
        {
            single = newValue;
            Utils.isSingle = single;
        }

        public void ShowWorkPlanesButton()
        {
            buttonWorkPlanes.Visibility = System.Windows.Visibility.Visible;
        }

        public void HideWorkPlanesButton()
        {
            buttonWorkPlanes.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the right-click menus of the three expanders. EnableDisableControls later toggles
        /// the last entry of each by index, so each check-out entry has to be added last. The model
        /// views menu uses the levels panel check-out handler.
        /// </summary>
        private void CreateContextMenusForExpanders()
        {
            // Model views
            System.Windows.Controls.ContextMenu contextMenuModelViews = new System.Windows.Controls.ContextMenu();

            MenuItem miCreateAboveLevel = new System.Windows.Controls.MenuItem();
            miCreateAboveLevel.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateLevel, "Create level"), "CreateLevelAboveContextMenu", this);
            // The create level entry reuses the button handler, so it follows Utils.lastLevelAbove
            // just as the button does.
            miCreateAboveLevel.Click += new RoutedEventHandler(BtnCreateLevel_Click);

            MenuItem miCreateNewModelView = new System.Windows.Controls.MenuItem();
            miCreateNewModelView.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateModelView, "Create model view"), "CreateModelViewContextMenu", this);
            miCreateNewModelView.Click += new RoutedEventHandler(BtnCreateNewModelView_Click);

            MenuItem miCheckOut = new System.Windows.Controls.MenuItem();
            miCheckOut.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOut, "Check out"), "CheckOutLevel", this);
            miCheckOut.Click += new RoutedEventHandler(BtnLevelsCheckInOut_Click);

            contextMenuModelViews.Items.Add(miCreateAboveLevel);
            contextMenuModelViews.Items.Add(miCreateNewModelView);
            contextMenuModelViews.Items.Add(miCheckOut);

            expanderModel.ContextMenu = contextMenuModelViews;

            // Queries
            System.Windows.Controls.ContextMenu contextMenuQueries = new System.Windows.Controls.ContextMenu();

            MenuItem miCreateNewQuery = new System.Windows.Controls.MenuItem();
            // "CreateFolder" is only the image key passed to the header builder. The entry creates
            // a query.
            miCreateNewQuery.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateNewQuery, "Create new query"), "CreateFolder", this);
            miCreateNewQuery.Click += new RoutedEventHandler(BtnCreateNewQuery_Click);
            
            MenuItem miCheckOutQueries = new System.Windows.Controls.MenuItem();
            miCheckOutQueries.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOut, "Check out"), "CheckOutLevel", this);
            miCheckOutQueries.Click += new RoutedEventHandler(btnQueriesLockedUnlocked_Click);

            contextMenuQueries.Items.Add(miCreateNewQuery);
            contextMenuQueries.Items.Add(miCheckOutQueries);

            expanderQueries.ContextMenu = contextMenuQueries;

            // Groups
            System.Windows.Controls.ContextMenu contextMenuGroup = new System.Windows.Controls.ContextMenu();

            MenuItem miCreateNewGroup = new System.Windows.Controls.MenuItem();
            miCreateNewGroup.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateNewGroup, "Create new group"), "CreateNewGroupContextMenu", this);
            miCreateNewGroup.Click += new RoutedEventHandler(BtnCreateNewGroup_Click);

            MenuItem miCheckOutGroups = new System.Windows.Controls.MenuItem();
            miCheckOutGroups.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOut, "Check out"), "CheckOutLevel", this);
            miCheckOutGroups.Click += new RoutedEventHandler(btnGroupsLockedUnlocked_Click);

            contextMenuGroup.Items.Add(miCreateNewGroup);
            contextMenuGroup.Items.Add(miCheckOutGroups);

            expanderGroups.ContextMenu = contextMenuGroup;
        }

        /// <summary>
        /// Expanded and Collapsed share this handler. An empty section is forced shut. That raises
        /// Collapsed and re-enters here, which applies the not-expanded style.
        /// </summary>
        private void ExpanderModel_Expanded(object sender, RoutedEventArgs e)
        {
            // The model section counts as empty only when both the levels tree and the model views
            // tree are empty.
            if (treeViewLevel.Items.Count == 0 && treeViewModel.Items.Count == 0)
            {
                expanderModel.IsExpanded = false;
            }

            if (expanderModel.IsExpanded)
            {
                ExpanderModelSetExpandedStyle();
            }
            else
            {
                ExpanderModelSetNotExpandedStyle();
            }
        }

        private void ExpanderQueries_Expanded(object sender, RoutedEventArgs e)
        {
            if (treeViewQueries.Items.Count == 0)
            {
                expanderQueries.IsExpanded = false;
            }

            if (expanderQueries.IsExpanded)
            {
                ExpanderQueriesSetExpandedStyle();
            }
            else
            {
                ExpanderQueriesSetNotExpandedStyle();
            }
        }

        private void ExpanderGroups_Expanded(object sender, RoutedEventArgs e)
        {
            if (treeViewGroups.Items.Count == 0)
            {
                expanderGroups.IsExpanded = false;
            }

            if (expanderGroups.IsExpanded)
            {
                ExpanderGroupsSetExpandedStyle();
            }
            else
            {
                ExpanderGroupsSetNotExpandedStyle();
            }
        }
        #endregion

        #region Styles
        /// <summary>
        /// Each pair sets the section's image style and the expander style. ExpanderStyle1 and
        /// ExpanderStyle1NotExpanded are shared by all three sections.
        /// </summary>
        private void ExpanderModelSetExpandedStyle()
        {
            Utils.SetStyle(ModelViewsExpanderImage, "ModelExpanderImageStyleExpanded", this);
            Utils.SetStyle(expanderModel, "ExpanderStyle1", this);
        }

        private void ExpanderModelSetNotExpandedStyle()
        {
            Utils.SetStyle(ModelViewsExpanderImage, "ModelExpanderImageStyle", this);
            Utils.SetStyle(expanderModel, "ExpanderStyle1NotExpanded", this);
        }

        private void ExpanderQueriesSetExpandedStyle()
        {
            Utils.SetStyle(QueryViewsExpanderImage, "QueriesExpanderImageStyleExpanded", this);
            Utils.SetStyle(expanderQueries, "ExpanderStyle1", this);
        }

        private void ExpanderQueriesSetNotExpandedStyle()
        {
            Utils.SetStyle(QueryViewsExpanderImage, "QueriesExpanderImageStyle", this);
            Utils.SetStyle(expanderQueries, "ExpanderStyle1NotExpanded", this);
        }

        private void ExpanderGroupsSetExpandedStyle()
        {
            Utils.SetStyle(GroupsViewsExpanderImage, "GroupsExpanderImageStyleExpanded", this);
            Utils.SetStyle(expanderGroups, "ExpanderStyle1", this);
        }

        private void ExpanderGroupsSetNotExpandedStyle()
        {
            Utils.SetStyle(GroupsViewsExpanderImage, "GroupsExpanderImageStyle", this);
            Utils.SetStyle(expanderGroups, "ExpanderStyle1NotExpanded", this);
        }
        private void StructuresBtnSetActiveStyle()
        {
            Utils.SetStyle(btnStructure, "StructuresButtonActive", this);
        }

        private void StructuresBtnSetHoverStyle()
        {
            Utils.SetStyle(btnStructure, "StructuresButtonHover", this);
        }

        private void StructuresBtnSetPressedStyle()
        {
            Utils.SetStyle(btnStructure, "StructuresButtonPressed", this);
        }

        private void StructuresBtnSetPressedHoverStyle()
        {
            Utils.SetStyle(btnStructure, "StructuresButtonPressedHover", this);
        }

        private void ShowAllBtnSetActiveStyle()
        {
            Utils.SetStyle(btnShowAll, "ShowAllButtonActive", this);
        }

        private void ShowAllBtnSetHoverStyle()
        {
            Utils.SetStyle(btnShowAll, "ShowAllButtonHover", this);
        }

        private void CreateLevelAboveBtnSetActiveStyle()
        {
            Utils.SetStyle(btnCreateLevel, "CreateLevelAboveButtonActive", this);
        }

        private void CreateLevelAboveBtnSetHoverStyle()
        {
            Utils.SetStyle(btnCreateLevel, "CreateLevelAboveButtonHover", this);
        }

        private void CreateLevelAboveBtnSetInactiveStyle()
        {
            Utils.SetStyle(btnCreateLevel, "CreateLevelAboveButtonInactive", this);
        }

        private void newGroupBtnSetActiveStyle()
        {
            Utils.SetStyle(btnCreateNewGroup, "CreateNewGroupButtonActive", this);
        }

        private void newGroupBtnSetHoverStyle()
        {
            Utils.SetStyle(btnCreateNewGroup, "CreateNewGroupButtonHover", this);
        }

        private void newGroupBtnSetInactiveStyle()
        {
            Utils.SetStyle(btnCreateNewGroup, "CreateNewGroupButtonInactive", this);
        }

        private void newModelViewBtnSetActiveStyle()
        {
            Utils.SetStyle(btnCreateNewModelView, "CreateNewModelViewButtonActive", this);
        }

        private void newModelViewBtnSetHoverStyle()
        {
            Utils.SetStyle(btnCreateNewModelView, "CreateNewModelViewButtonHover", this);
        }

        private void newModelViewBtnSetInactiveStyle()
        {
            Utils.SetStyle(btnCreateNewModelView, "CreateNewModelViewButtonInactive", this);
        }

        private void NewQueryBtnSetActiveStyle()
        {
            Utils.SetStyle(btnCreateNewQuery, "CreateNewQueryButtonActive", this);
        }

        private void NewQueryBtnSetHoverStyle()
        {
            Utils.SetStyle(btnCreateNewQuery, "CreateNewQueryButtonHover", this);
        }

        private void NewQueryBtnSetInactiveStyle()
        {
            Utils.SetStyle(btnCreateNewQuery, "CreateNewQueryButtonInactive", this);
        }

        /// <summary>
        /// All lock buttons share the ModelViewsCheckInOutButtonStyle keys; only the target button
        /// differs.
        /// </summary>
        private void GroupsLockButtonSetLockedStyle()
        {
            Utils.SetStyle(btnGroupsLockedUnlocked, "ModelViewsCheckInOutButtonStyleLocked", this);
        }
        private void GroupsLockButtonSetUnlockedStyle()
        {
            Utils.SetStyle(btnGroupsLockedUnlocked, "ModelViewsCheckInOutButtonStyleUnlocked", this);
        }

        private void StructuresLockButtonSetLockedStyle()
        {
            Utils.SetStyle(btnStructuresCheckInOut, "ModelViewsCheckInOutButtonStyleLocked", this);
        }
        private void StructuresLockButtonSetUnlockedStyle()
        {
            Utils.SetStyle(btnStructuresCheckInOut, "ModelViewsCheckInOutButtonStyleUnlocked", this);
        }

        private void LevelsLockButtonSetLockedStyle()
        {
            Utils.SetStyle(btnLevelsCheckInOut, "ModelViewsCheckInOutButtonStyleLocked", this);
        }
        private void LevelsLockButtonSetUnlockedStyle()
        {
            Utils.SetStyle(btnLevelsCheckInOut, "ModelViewsCheckInOutButtonStyleUnlocked", this);
        }

        private void LevelsLockButtonSetLockedBySomebodyElseStyle()
        {
            Utils.SetStyle(btnLevelsCheckInOut, "ModelViewsCheckInOutButtonStyleLockedBySomebodyElse", this);
        }

        private void QueriesLockButtonSetLockedStyle()
        {
            Utils.SetStyle(btnQueriesLockedUnlocked, "ModelViewsCheckInOutButtonStyleLocked", this);
        }
        private void QueriesLockButtonSetUnlockedStyle()
        {
            Utils.SetStyle(btnQueriesLockedUnlocked, "ModelViewsCheckInOutButtonStyleUnlocked", this);
        }

        private void TablikeButtonSetInactiveStyle()
        {
            Utils.SetStyle(buttonWorkPlanesText, "TablikeButtonTextStyle", this);
        }

        private void TablikeButtonSetHoverStyle()
        {
            Utils.SetStyle(buttonWorkPlanesText, "TablikeButtonTextStyleHover", this);
        }
        #endregion
        #endregion

        #region Enable/Disable controls
        /// <summary>
        /// Recomputes every lock button style and enabled state from fresh database reads, then
        /// closes expanders whose trees are empty. Most commands call it, so the buttons follow the
        /// database after each change.
        /// </summary>
        public void EnableDisableControls()
        {
            LocalTransactionManager.BeginSafeCode();

            // The unlocked style is used when the panel is checked out and the locked style
            // otherwise, and the same pairing repeats for the other four panels.
            if (IsStructuresPanelCheckOut == true)
                StructuresLockButtonSetUnlockedStyle();
            else
                StructuresLockButtonSetLockedStyle();

            if (IsLevelsPanelCheckedOut == true)
                LevelsLockButtonSetUnlockedStyle();
            else
                LevelsLockButtonSetLockedStyle();

            if (IsModelViewsPanelCheckedOut == true)
                Utils.SetStyle(btnModelViewsCheckInOut, "ModelViewsCheckInOutButtonStyleUnlocked", this);
            else
                Utils.SetStyle(btnModelViewsCheckInOut, "ModelViewsCheckInOutButtonStyleLocked", this);

            if (IsGroupsPanelCheckedOut == true)
                GroupsLockButtonSetUnlockedStyle();
            else
                GroupsLockButtonSetLockedStyle();

            if (IsQueriesPanelCheckedOut == true)
                QueriesLockButtonSetUnlockedStyle();
            else
                QueriesLockButtonSetLockedStyle();

            // This and the level, group and query checks below read the cached fields, not the
            // properties. The property getters called above have just refreshed those fields from
            // the database, so these checks must stay after them.
            if (structuresPanelIsCheckedOut)
            {
                // Example: with three structures the remove button is enabled, and with one it is
                // disabled and shown as inactive.
                btnAddStructure.IsEnabled = true;
                btnRemoveStructure.IsEnabled = (treeViewStructure.Items.Count > 1);
                Utils.SetStyle(btnAddStructure, "AddStructureBtnStyle", this);
                if (btnRemoveStructure.IsEnabled)
                    Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyle", this);
                else
                    Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyleInactive", this);
            }
            else
            {
                btnAddStructure.IsEnabled = false;
                btnRemoveStructure.IsEnabled = false;
                Utils.SetStyle(btnAddStructure, "AddStructureBtnStyleInactive", this);
                Utils.SetStyle(btnRemoveStructure, "RemoveStructureBtnStyleInactive", this);
            }

            // Creating levels, model views, groups and queries depends on the panel being checked
            // out, at least one structure existing, and the model layout being active.
            if (levelsPanelIsCheckedOut && treeViewStructure.Items.Count > 0 && DWGTableUtilities.isActiveLayoutModel())
            {
                btnCreateLevel.IsEnabled = true;
                btnCreateNewModelView.IsEnabled = true;
                CreateLevelAboveBtnSetActiveStyle();
                newModelViewBtnSetActiveStyle();
                // For the model views menu, whose entries are create level, create model view and
                // check out: when the panel is checked out, the first two are enabled and check
                // out is disabled; otherwise the first two are disabled and check out is enabled
                // whenever a structure exists.
                if (null != expanderModel.ContextMenu)
                {
                    // The foreach casts every entry to MenuItem, so this menu must hold only
                    // MenuItem entries, or the cast throws.
                    foreach (MenuItem item in expanderModel.ContextMenu.Items)
                    {
                        item.IsEnabled = true;
                    }
                    (expanderModel.ContextMenu.Items.GetItemAt(expanderModel.ContextMenu.Items.Count - 1) as MenuItem).IsEnabled =false;
                }
            }
            else
            {
                btnCreateLevel.IsEnabled = false;
                btnCreateNewModelView.IsEnabled = false;
                CreateLevelAboveBtnSetInactiveStyle();
                newModelViewBtnSetInactiveStyle();
                if (null != expanderModel.ContextMenu)
                {
                    foreach (MenuItem item in expanderModel.ContextMenu.Items)
                    {
                        item.IsEnabled = false;
                    }
                    (expanderModel.ContextMenu.Items.GetItemAt(expanderModel.ContextMenu.Items.Count - 1) as MenuItem).IsEnabled = (treeViewStructure.Items.Count > 0);
                }                        
            }

            // Groups follow the same rule with the groups flag: create group on and check out off
            // while checked out, and the reverse otherwise.
            if (groupsPanelIsCheckedOut && treeViewStructure.Items.Count > 0 && DWGTableUtilities.isActiveLayoutModel())
            {
                btnCreateNewGroup.IsEnabled = true;
                newGroupBtnSetActiveStyle();
                if (null != expanderGroups.ContextMenu)
                {
                    foreach (MenuItem item in expanderGroups.ContextMenu.Items)
                    {
                        item.IsEnabled = true;
                    }
                    (expanderGroups.ContextMenu.Items.GetItemAt(expanderGroups.ContextMenu.Items.Count - 1) as MenuItem).IsEnabled = false;
                }
            }
            else
            {
                btnCreateNewGroup.IsEnabled = false;
                newGroupBtnSetInactiveStyle();
                if (null != expanderGroups.ContextMenu)
                {
                    foreach (MenuItem item in expanderGroups.ContextMenu.Items)
                    {
                        item.IsEnabled = false;
                    }
                    (expanderGroups.ContextMenu.Items.GetItemAt(expanderGroups.ContextMenu.Items.Count - 1) as MenuItem).IsEnabled = (treeViewStructure.Items.Count > 0);
                }
            }

            // Queries follow the same rule with the queries flag.
            if (queriesPanelIsCheckedOut && treeViewStructure.Items.Count > 0 && DWGTableUtilities.isActiveLayoutModel())
            {
                btnCreateNewQuery.IsEnabled = true;
                NewQueryBtnSetActiveStyle();
                if (null != expanderQueries.ContextMenu)
                {
                    foreach (MenuItem item in expanderQueries.ContextMenu.Items)
                    {
                        item.IsEnabled = true;
                    }
                    (expanderQueries.ContextMenu.Items.GetItemAt(expanderQueries.ContextMenu.Items.Count - 1) as MenuItem).IsEnabled = false;
                }
            }
            else
            {
                btnCreateNewQuery.IsEnabled = false;
                NewQueryBtnSetInactiveStyle();
                if (null != expanderQueries.ContextMenu)
                {
                    foreach (MenuItem item in expanderQueries.ContextMenu.Items)
                    {
                        item.IsEnabled = false;
                    }
                    (expanderQueries.ContextMenu.Items.GetItemAt(expanderQueries.ContextMenu.Items.Count - 1) as MenuItem).IsEnabled = (treeViewStructure.Items.Count > 0);
                }
            }

            // This block runs after the per-panel blocks. For the model layout, the IsEnabled
            // values set here on the four create buttons are the ones that stand. Outside the
            // model layout, all four end up disabled.
            if (DWGTableUtilities.isActiveLayoutModel())
            {
                btnShowAll.IsEnabled = true;
                btnShowAll.Visibility = System.Windows.Visibility.Visible;

                btnCreateLevel.IsEnabled = true;
                btnCreateNewModelView.IsEnabled = true;
                btnCreateNewQuery.IsEnabled = true;
                btnCreateNewGroup.IsEnabled = true;
            }
            else
            {
                btnShowAll.IsEnabled = false;
                btnShowAll.Visibility = System.Windows.Visibility.Collapsed;

                btnCreateLevel.IsEnabled = false;
                btnCreateNewModelView.IsEnabled = false;
                btnCreateNewQuery.IsEnabled = false;
                btnCreateNewGroup.IsEnabled = false;
            }

            // An expander is closed when all its trees are empty. Otherwise the level and model
            // grids are each collapsed when their own tree is empty.
            if (treeViewLevel.Items.Count == 0 && treeViewModel.Items.Count == 0)
            {
                // Setting IsExpanded to false raises Collapsed, and its handler applies the
                // not-expanded style.
                expanderModel.IsExpanded = false;
            }
            else
            {
                // Example: with levels but no model views, the level grid is shown and the model
                // grid is collapsed.
                gridLevelViews.Visibility = ((treeViewLevel.Items.Count == 0) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
                gridModelViews.Visibility = ((treeViewModel.Items.Count == 0) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            }

            if (treeViewQueries.Items.Count == 0)
            {
                expanderQueries.IsExpanded = false;
            }

            if (treeViewGroups.Items.Count == 0)
            {
                expanderGroups.IsExpanded = false;
            }

            LocalTransactionManager.EndSafeCode();
        }
        #endregion
    }
}
