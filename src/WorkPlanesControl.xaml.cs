/*
 * Hosts the work planes panel of the project explorer as a WPF control inside a native control
 * bar, whose window handle receives posted messages for collapse, expand, join/separate and focus
 * requests. Construction syncs the single/joined mode and the collapsed state with static fields
 * on Utils, so a control created later starts in the state the previous one left. The top (sup)
 * and bottom (inf) slots use a waiting-selection mode: clicking a slot button arms it, choosing a
 * checked-out, non-folder tree item activates that plane, and Escape, a left mouse-down, leaving
 * the control or collapsing restores the slot's last text. Calls that read or change the building
 * structure are wrapped in LocalTransactionManager.BeginSafeCode or BeginSafeCodeUndo and
 * EndSafeCode, and most public commands pass exceptions to ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.BuildingStructure;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    // Control for the work planes panel
    public partial class WorkPlanesControl : UserControl
    {
        // Constructor
        public WorkPlanesControl(IntPtr parentHandle, bool isSingle, bool isCollapsedFromRegVal)
        {
            // Initializes the component
            InitializeComponent();

            // Stores from UI
            wasCollapsedBeforeJoin = isCollapsedFromRegVal;

            // Stores in global variables
            this.parentControlBarHandle = parentHandle;
            // Only the first control to reach this point takes the caller's isSingle and publishes
            // it; later instances ignore the argument and use Utils.isSingle, which SetIsSingle
            // and the join/separate menu also write. For example, if the first control is created
            // with true and the user then joins (Utils.isSingle becomes false), a new control
            // created with true still starts joined.
            if (!Utils.singleChanged)
            {
                this.single = isSingle;
                Utils.singleChanged = true;
                Utils.isSingle = isSingle;
            }
            else
            {
                this.single = Utils.isSingle;
            }
            // Same first-instance rule for the collapsed state: Utils.wpCollapsed is later kept
            // current by Button_Click, so the registry-derived argument only matters the first
            // time a control is created.
            if (!Utils.wpCreated)
            {
                this.isCollapsed = isCollapsedFromRegVal;
                Utils.wpCollapsed = isCollapsedFromRegVal;
                Utils.wpCreated = true;
            }
            else
            {
                this.isCollapsed = Utils.wpCollapsed;
            }

            // The hook is added on Loaded because PresentationSource.FromVisual only finds a
            // source once the control is in a presented visual tree; the null check skips hosts
            // that are not an HwndSource.
            this.Loaded += delegate (object sender, RoutedEventArgs e)
            {
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                if (source != null)
                    source.AddHook(ChildHwndSourceHook);
            };

            // Adds treeview select event handler
            treeViewWorkPlanes.SelectedItemChanged += TreeViewItem_Selected;

            // KeyDown lets Escape cancel a waiting slot, and ContextMenuOpening rebuilds the menu
            // so its single item reflects the current single value.
            this.KeyDown += WorkPlanesControl_KeyDown;
            this.ContextMenuOpening += WorkPlanesControl_ContextMenuOpening;

            // Create context menu
            ContextMenu contextmenu = createContextMenu();
            // Both tab buttons share one ContextMenu instance, so its single item always acts on
            // the same mode flag.
            buttonWorkPlanes.ContextMenu = contextmenu;
            buttonStructures.ContextMenu = contextmenu;

            // Creates work planes tree
            this.CreateWorkPlanesTree();

            // Sets buttons state
            if (single)
            {
                // Single mode shows only the Work Planes tab, styled active at left margin 15;
                // joined mode places it at margin 117, the same margin SetSeparatedStyle uses when
                // it makes the Structures button visible.
                SetTablikeButtonActiveStyle();
                this.buttonWorkPlanes.Visibility = System.Windows.Visibility.Visible;
                this.buttonWorkPlanes.Margin = new System.Windows.Thickness(15, 5, 0, 0);
                ExpanderSetStyle();
                this.buttonStructures.Visibility = System.Windows.Visibility.Collapsed;
                // Starting collapsed hides the same three elements Button_Click hides, but no
                // minimize message is posted to the parent here.
                if (this.isCollapsed)
                {
                    this.expander.Visibility = System.Windows.Visibility.Collapsed;
                    this.bottomNav.Visibility = System.Windows.Visibility.Collapsed;
                    this.BottomRect.Visibility = System.Windows.Visibility.Collapsed;
                    ExpanderSetCollapsedStyle();
                }
            }
            else
            {
                this.buttonWorkPlanes.Margin = new System.Windows.Thickness(117, 5, 0, 0);
            }

            // Sets control parent
            treeViewWorkPlanes.WorkPlanesControlParent = this;

            // Reads strings
            defaultFolderName = Utils.ReadPrompt(Strings.StringNewFolder, "New folder");
            // defaultNoName is shown in a slot when the database reports no plane name, and
            // defaultSelectPlane is the placeholder shown while a slot waits for a tree pick; the
            // slot click handlers compare slot text against it.
            defaultNoName = Utils.ReadPrompt(Strings.StringNoName, "None");
            defaultSelectPlane = Utils.ReadPrompt(Strings.StringSelectPlane, "Select work plane ...");
            buttonStructuresText.Text = Utils.ReadPrompt(Strings.StringStructures, "Structures");
            buttonWorkPlanesText.Text = Utils.ReadPrompt(Strings.StringWorkPlanes, "Work Planes");

            // Controls the lock of the worpPlanes panel
            LocalTransactionManager.BeginSafeCode();
            // With no database connection the panel counts as checked out (editable) and the
            // check-in/out button is hidden; otherwise the real status for the active structure is
            // queried.
            if (!ProjectExplorerInquirer.IsDwgConnectedToDatabase())
            {
                this.workPlanesPanelIsCheckedOut = true;
                this.btnCheckInOut.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.workPlanesPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kWorkPlane);
            }
            LocalTransactionManager.EndSafeCode();

            // EnableDisableControls reads IsWorkPlanesPanelCheckedOut, which queries the status
            // again before picking the locked or unlocked button style.
            EnableDisableControls();
        }

        // Gets the current status of the workPlanes panel
        public bool IsWorkPlanesPanelCheckedOut
        {
            get
            {
                // Each read re-queries the database for the active structure and overwrites the
                // cached field, which BtnWorkPlanesCheckInOut_Click, CheckOutWorkPlanesPanel and
                // CheckOutWorkPlane read directly without querying; the query runs whether or not
                // the drawing is connected.
                LocalTransactionManager.BeginSafeCode();
                this.workPlanesPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kWorkPlane);
                LocalTransactionManager.EndSafeCode();
                return this.workPlanesPanelIsCheckedOut;
            }
        }

        // Creates the work planes tree
        private void CreateWorkPlanesTree()
        {
            LocalTransactionManager.BeginSafeCode();
            treeViewWorkPlanes.TVType = TreeViewType.kWorkPlane;
            // Items are cleared first so the tree is rebuilt from the active structure's work
            // plane root rather than merged with old entries.
            treeViewWorkPlanes.Items.Clear();
            BuildingStructureTreeObjectData root = ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kWorkPlane);
            Utils.SynchronizeWPFTreeWithAS(treeViewWorkPlanes, root);
            LocalTransactionManager.EndSafeCode();
        }

        // Updates the treeview
        public void Update()
        {
            // Called after every activation, clear, rename and delete, so the slots end up showing
            // what the database reports, not the text a handler just wrote.
            treeViewWorkPlanes.Refresh();
            UpdateWorkPlanesTexts();
        }

        // Updates texts of supper and inferior work planes
        public void UpdateWorkPlanesTexts()
        {
            LocalTransactionManager.BeginSafeCode();

            // The boolean selects the slot: false is the bottom (inf) plane and true the top (sup)
            // plane, matching ActivateWorkPlane(name, true) for the top slot; a null or empty name
            // shows defaultNoName.
            string wpInfName = ProjectExplorerInquirer.GetCurrentWorkingPlaneName(false);
            string wpSupName = ProjectExplorerInquirer.GetCurrentWorkingPlaneName(true);
            textWorkPlaneInf.Text = !string.IsNullOrEmpty(wpInfName) ? wpInfName : defaultNoName;
            textWorkPlaneSup.Text = !string.IsNullOrEmpty(wpSupName) ? wpSupName : defaultNoName;

            LocalTransactionManager.EndSafeCode();
        }

        // Sets the single property
        public void SetIsSingle(bool newValue)
        {
            // Writing Utils.isSingle as well makes controls created later start in the same mode.
            single = newValue;
            Utils.isSingle = single;
        }

        // Sets the bar handl property
        public void SetParent(IntPtr handle)
        {
            this.parentControlBarHandle = handle;
        }

        // Enable disable separate panel option
        public void SetSeparatedStyle(bool separated)
        {
            // Separating restores the look the panel had before joining; joining remembers
            // isCollapsed in wasCollapsedBeforeJoin, forces the panel open and greys out the
            // expander.
            if (separated)
            {
                // Button_Click only acts while single is true, so this re-collapse relies on the
                // mode already being single when the caller separates; a panel that was collapsed,
                // joined and then separated ends up collapsed again with a minimize message
                // posted.
                if (this.wasCollapsedBeforeJoin)
                {
                    // Collapse panel
                    this.Button_Click(null, null);
                }
                else
                {
                    // Enable panel
                    ExpanderSetStyle();
                }

                // Display correct icons and hide struture panel
                this.buttonStructures.Visibility = System.Windows.Visibility.Collapsed;
                // Same tab layout the constructor applies in single mode.
                SetTablikeButtonActiveStyle();
                this.buttonWorkPlanes.Margin = new System.Windows.Thickness(15, 5, 0, 0);
                this.buttonWorkPlanes.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.wasCollapsedBeforeJoin = isCollapsed;

                // Display correct icons and show struture panel
                this.buttonStructures.Visibility = System.Windows.Visibility.Visible;
                this.buttonWorkPlanes.Margin = new System.Windows.Thickness(117, 5, 0, 0);

                // Collapse panel
                if (isCollapsed)
                {
                    // Button_Click ignores calls while single is false, so single is forced to
                    // true for one call to expand the collapsed panel, then restored; the expand
                    // also posts WM_MAXIMIZE_CONTROL to the parent.
                    bool wasSingle = single;
                    single = true;
                    this.Button_Click(null, null);
                    single = wasSingle;
                }

                // Disable panel
                ExpanderSetDisabledStyle();

                // Unselect button
                TablikeButtonSetInactiveStyle();
            }
        }

        // Sets context menu
        private void WorkPlanesControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Rebuilt on every opening because the label depends on single, which can change
            // between openings.
            ContextMenu contextmenu = createContextMenu();
            buttonWorkPlanes.ContextMenu = contextmenu;
            buttonStructures.ContextMenu = contextmenu;
        }

        // Creates context menu
        private ContextMenu createContextMenu()
        {
            // Create Add to/Remove from command context menu
            ContextMenu ContextMenuStruc = new ContextMenu();
            // Joined mode offers Separate with the Remove icon, single mode offers Join with the
            // Add icon; both use the same toggling handler.
            MenuItem miJoinSep = new MenuItem();
            if (!this.single)
            {
                miJoinSep.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringSeparate, "Separate"), "Remove", this);
                miJoinSep.Click += MiAddRemove_Click;
            }
            else
            {
                miJoinSep.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringJoin, "Join"), "Add", this);
                miJoinSep.Click += MiAddRemove_Click;
            }
            ContextMenuStruc.Items.Add(miJoinSep);
            return ContextMenuStruc;
        }

        // Handles join separate command
        private void MiAddRemove_Click(object sender, RoutedEventArgs e)
        {
            // Only the mode flags flip here; the posted WM_ADD_REMOVE reaches the parent control
            // bar later through its message queue, and any layout change such as SetSeparatedStyle
            // must come from that side.
            single = !single;
            Utils.isSingle = single;
            User32.PostMessage(this.parentControlBarHandle, User32.WM_ADD_REMOVE, 0, 0);
        }

        // Handles escape key
        private void WorkPlanesControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape cancels a pending pick: each waiting slot gets its last confirmed text back,
            // both slots return to normal styles, and a panel that a slot button opened is closed
            // again.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Determians if a work plane is waiting selection
                if (this.planeSupIsSelected || this.planeInfIsSelected)
                {
                    if (this.planeSupIsSelected)
                    {
                        this.textWorkPlaneSup.Text = this.planeSupLastString;
                        this.planeSupIsSelected = false;
                    }
                    if (this.planeInfIsSelected)
                    {
                        this.textWorkPlaneInf.Text = this.planeInfLastString;
                        this.planeInfIsSelected = false;
                    }
                    WorkPlanesTopSetTextStyle();
                    WorkPlanesBottomSetTextStyle();
                    TopLvlDeleteButtonSetActiveStyle();
                    BottomLvlDeleteButtonSetActiveStyle();
                    WorkPlaneTopButtonSetNotSelectedStyle();
                    WorkPlaneBottomButtonSetNotSelectedStyle();
                    // The close applies only in single mode, with the panel open and opened by a
                    // slot button; with isCollapsed false, Button_Click takes its collapse branch.
                    if (!this.isCollapsed && this.isExpandedFromWorkPlaneButton && this.single)
                    {
                        this.expander.Visibility = Visibility.Collapsed;
                        this.Button_Click(sender, e);
                    }
                }
            }
        }

        // Frindly windows messager handler
        private IntPtr ChildHwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Messages other than WM_GETDLGCODE return zero with handled left untouched, so WPF
            // processes them normally.
            IntPtr ret = IntPtr.Zero;

            switch (msg)
            {
                // Answering WM_GETDLGCODE with these flags tells the host's dialog handling that
                // this window wants arrow keys and all other keys, so keystrokes such as Escape
                // reach the WPF KeyDown handler.
                case (int)WM_GETDLGCODE:
                    handled = true;
                    ret = new IntPtr(DLGC_WANTARROWS | DLGC_WANTALLKEYS | DLGC_HASSETSEL);
                    break;
            }

            return ret;
        }

        // Top level button click event handler
        private void TopLvlButton_Clicked(object sender, RoutedEventArgs e)
        {
            // A click on a collapsed panel opens it first and records that a slot button opened
            // it, so finishing or cancelling the pick can close it again; Button_Click clears that
            // flag, which is why it is set after the call.
            if (this.isCollapsed)
            {
                Button_Click(sender, e);
                this.isExpandedFromWorkPlaneButton = true;
            }
            // A second click on the waiting top slot cancels the pick; if the slot button had
            // opened the panel, it is closed again, and Button_Click also restores the text
            // because planeSupIsSelected is still set when it runs.
            if (this.planeSupIsSelected)
            {
                if (this.isExpandedFromWorkPlaneButton)
                {
                    this.isExpandedFromWorkPlaneButton = false;
                    if (this.single)
                    {
                        this.expander.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    if (!this.isCollapsed)
                    {
                        this.Button_Click(sender, e);
                    }
                }
                this.planeSupIsSelected = false;
                this.textWorkPlaneSup.Text = planeSupLastString;
                WorkPlanesTopSetTextStyle();
                WorkPlaneTopButtonSetNotSelectedStyle();
                TopLvlDeleteButtonSetActiveStyle();
            }
            else
            {
                this.planeSupIsSelected = true;
                // Only one slot waits at a time: arming the top slot disarms the bottom one and
                // restores the bottom text only if it still shows the placeholder.
                if (this.isCollapsed)
                {
                    this.Button_Click(sender, e);
                }
                this.textWorkPlaneSup.Text = defaultSelectPlane;
                if (this.planeInfIsSelected)
                {
                    this.planeInfIsSelected = false;
                    if (this.textWorkPlaneInf.Text.CompareTo(defaultSelectPlane) == 0)
                    {
                        this.textWorkPlaneInf.Text = this.planeInfLastString;
                    }
                    WorkPlanesBottomSetTextStyle();
                    BottomLvlDeleteButtonSetActiveStyle();
                }
                else
                {
                    // The expander may have been hidden by a cancel path, so it is shown again
                    // when no other slot was already waiting.
                    this.expander.Visibility = System.Windows.Visibility.Visible;
                }
                // While waiting, the text shows the waiting style, the slot button shows selected,
                // the other slot button shows not selected, and the delete button gets its
                // inactive style.
                WorkPlanesTopSetTextWaitingStyle();
                WorkPlaneBottomButtonSetNotSelectedStyle();
                WorkPlaneTopButtonSetSelectedStyle();
                TopLvlDeleteButtonSetInactiveStyle();
            }
        }

        // Tol level button double click event handler
        void TopLvlButton_DblClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Remove top level plane
            this.planeSupLastString = defaultNoName;
            // A null name clears the top plane; the last-string field is reset first so a later
            // cancel restores the no-plane text instead of the removed plane's name.
            ProjectExplorerCommands.ActivateWorkPlane(null, true);
            this.Update();
        }

        // Bottom level button click event handler
        void BottomLvlButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Mirrors the top slot click for the bottom slot: opening a collapsed panel, toggling
            // the waiting state and disarming the top slot.
            if (this.isCollapsed)
            {
                Button_Click(sender, e);
                this.isExpandedFromWorkPlaneButton = true;
            }
            // A second click on the waiting bottom slot cancels the pick and closes a panel that
            // the slot button had opened.
            if (this.planeInfIsSelected)
            {
                if (this.isExpandedFromWorkPlaneButton)
                {
                    this.isExpandedFromWorkPlaneButton = false;
                    if (this.single)
                    {
                        this.expander.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    if (!this.isCollapsed)
                    {
                        this.Button_Click(sender, e);
                    }
                }
                this.planeInfIsSelected = false;
                this.textWorkPlaneInf.Text = planeInfLastString;
                WorkPlanesBottomSetTextStyle();
                WorkPlaneBottomButtonSetNotSelectedStyle();
                BottomLvlDeleteButtonSetActiveStyle();
            }
            else
            {
                // Arming the bottom slot disarms the top one, restoring the top text only if it
                // still shows the placeholder.
                this.planeInfIsSelected = true;
                if (this.isCollapsed)
                {
                    this.Button_Click(sender, e);
                }
                this.textWorkPlaneInf.Text = defaultSelectPlane;
                if (this.planeSupIsSelected)
                {
                    this.planeSupIsSelected = false;
                    if (this.textWorkPlaneSup.Text.CompareTo(defaultSelectPlane) == 0)
                    {
                        this.textWorkPlaneSup.Text = this.planeSupLastString;
                    }
                    WorkPlanesTopSetTextStyle();
                    TopLvlDeleteButtonSetActiveStyle();
                }
                else
                {
                    this.expander.Visibility = System.Windows.Visibility.Visible;
                }
                // Waiting styles for the bottom slot, with the top button reset to not selected.
                WorkPlanesBottomSetTextWaitingStyle();
                WorkPlaneTopButtonSetNotSelectedStyle();
                WorkPlaneBottomButtonSetSelectedStyle();
                BottomLvlDeleteButtonSetInactiveStyle();
            }
        }

        // Bottom level button double click event handler
        void BottomLvlButton_DblClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Remove bottom level plane
            this.planeInfLastString = defaultNoName;
            // A null name with false clears the bottom plane, after resetting the text a cancel
            // would restore.
            ProjectExplorerCommands.ActivateWorkPlane(null, false);
            this.Update();
        }

        // Top delete button click event handler
        void TopLvlDeleteButtonBottom_Click(object sender, RoutedEventArgs e)
        {
            // The delete button does the same as double-clicking the top slot: clear the plane,
            // reset the restore text and refresh.
            this.planeSupLastString = defaultNoName;
            ProjectExplorerCommands.ActivateWorkPlane(null, true);
            this.Update();
        }

        // Bottom delete button click event hanler
        void BottomLvlDeleteButtonBottom_Click(object sender, RoutedEventArgs e)
        {
            // Same clearing as double-clicking the bottom slot.
            this.planeInfLastString = defaultNoName;
            ProjectExplorerCommands.ActivateWorkPlane(null, false);
            this.Update();
        }

        // Tree selection event handler
        void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // Tree selection is acted on here only while a slot is waiting; ordinary selection has
            // no effect in this handler.
            if (this.planeSupIsSelected || this.planeInfIsSelected)
            {
                // Each guard returns early and leaves the slot waiting: no tree, no selected item,
                // a folder, a null or empty name, or a plane that is neither checked out nor
                // partially checked out in the active structure.
                WPFTreeView item = sender as WPFTreeView;
                if (item == null) return;
                if (item.LastSelectedItem == null) return;
                if (item.LastSelectedItem.TVIType == TreeViewItemType.kFolder) return;
                string name = item.LastSelectedItem.TVIName;
                if (name == null) return;
                if (name.CompareTo("") == 0) return;
                if (!(ProjectExplorerInquirer.IsItemPartiallyCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), name, TreeViewItemType.kWorkPlane) ||
                   ProjectExplorerInquirer.IsItemCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), name, TreeViewItemType.kWorkPlane))) return;
                // The bottom slot is tested first; since the click handlers let only one slot
                // wait, the else branch means the top slot was waiting.
                if (this.planeInfIsSelected)
                {
                    this.textWorkPlaneInf.Text = name;
                    this.planeInfLastString = name;
                    ProjectExplorerCommands.ActivateWorkPlane(name, false);
                }
                else
                {
                    this.textWorkPlaneSup.Text = name;
                    this.planeSupLastString = name;
                    ProjectExplorerCommands.ActivateWorkPlane(name, true);
                }
                // Both waiting flags and all styles are reset before Update, which re-reads both
                // names from the database and so replaces the text just set if the activation did
                // not take effect.
                this.planeInfIsSelected = false;
                this.planeSupIsSelected = false;
                WorkPlanesTopSetTextStyle();
                WorkPlanesBottomSetTextStyle();
                TopLvlDeleteButtonSetActiveStyle();
                BottomLvlDeleteButtonSetActiveStyle();
                WorkPlaneTopButtonSetNotSelectedStyle();
                WorkPlaneBottomButtonSetNotSelectedStyle();
                if (!this.isCollapsed && this.isExpandedFromWorkPlaneButton && this.single)
                {
                    this.expander.Visibility = Visibility.Collapsed;
                    this.Button_Click(sender, e);
                }
                this.Update();
            }
        }

        // Aculates when the user clicks outside of the components
        private void LayoutRoot_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left button press cancels; the cancel steps match the Escape handler,
            // including closing a panel a slot button opened.
            if (this.planeSupIsSelected || this.planeInfIsSelected)
            {
                if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    if (this.planeSupIsSelected)
                    {
                        this.textWorkPlaneSup.Text = this.planeSupLastString;
                        this.planeSupIsSelected = false;
                    }
                    if (this.planeInfIsSelected)
                    {
                        this.textWorkPlaneInf.Text = this.planeInfLastString;
                        this.planeInfIsSelected = false;
                    }
                    WorkPlanesTopSetTextStyle();
                    WorkPlanesBottomSetTextStyle();
                    TopLvlDeleteButtonSetActiveStyle();
                    BottomLvlDeleteButtonSetActiveStyle();
                    WorkPlaneTopButtonSetNotSelectedStyle();
                    WorkPlaneBottomButtonSetNotSelectedStyle();
                    if (!this.isCollapsed && this.isExpandedFromWorkPlaneButton && this.single)
                    {
                        this.expander.Visibility = Visibility.Collapsed;
                        this.Button_Click(sender, e);
                    }
                }
            }
        }

        // Expand/Collapse button click handler
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Collapse control
            if (single)
            {
                // Collapsing cancels a waiting slot, restoring its last text; else-if is enough
                // because only one slot waits at a time. Utils.wpCollapsed is updated so new
                // controls start collapsed, and the parent bar is told to shrink.
                if (!isCollapsed)
                {
                    isCollapsed = true;
                    Utils.wpCollapsed = true;
                    this.expander.Visibility = System.Windows.Visibility.Collapsed;
                    this.bottomNav.Visibility = System.Windows.Visibility.Collapsed;
                    this.BottomRect.Visibility = System.Windows.Visibility.Collapsed;
                    if (planeSupIsSelected)
                    {
                        this.planeSupIsSelected = false;
                        this.textWorkPlaneSup.Text = this.planeSupLastString;
                        TopLvlDeleteButtonSetActiveStyle();
                        WorkPlaneTopButtonSetNotSelectedStyle();
                        WorkPlanesTopSetTextStyle();

                    }
                    else if (planeInfIsSelected)
                    {
                        this.planeInfIsSelected = false;
                        this.textWorkPlaneInf.Text = this.planeInfLastString;
                        BottomLvlDeleteButtonSetActiveStyle();
                        WorkPlaneBottomButtonSetNotSelectedStyle();
                        WorkPlanesBottomSetTextStyle();
                    }
                    // The expander button style switches to its collapsed look before the parent
                    // is notified.
                    ExpanderSetCollapsedStyle();
                    User32.PostMessage(parentControlBarHandle, User32.WM_MINIMIZE_CONTROL, 0, 0);
                }
                else // Display control and find the required plane
                {
                    // Expanding clears isExpandedFromWorkPlaneButton; the slot click handlers set
                    // it again right after this call returns when they caused the expand.
                    ExpanderSetStyle();
                    this.isExpandedFromWorkPlaneButton = false;
                    isCollapsed = false;
                    Utils.wpCollapsed = false;
                    if (Visibility.Collapsed == this.expander.Visibility)
                    {
                        this.expander.Visibility = System.Windows.Visibility.Visible;
                    }
                    this.expander.Visibility = System.Windows.Visibility.Visible;
                    this.bottomNav.Visibility = System.Windows.Visibility.Visible;
                    this.BottomRect.Visibility = System.Windows.Visibility.Visible;
                    // The parent control bar is asked to grow to fit the shown content.
                    User32.PostMessage(parentControlBarHandle, User32.WM_MAXIMIZE_CONTROL, 0, 0);
                }
            }
        }

        // Color default user control when the mouse leaves the control
        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moving the pointer out of the control cancels a waiting slot with the same steps as
            // Escape.
            if (this.planeSupIsSelected || this.planeInfIsSelected)
            {
                if (this.planeSupIsSelected)
                {
                    this.textWorkPlaneSup.Text = this.planeSupLastString;
                    this.planeSupIsSelected = false;
                }
                if (this.planeInfIsSelected)
                {
                    this.textWorkPlaneInf.Text = this.planeInfLastString;
                    this.planeInfIsSelected = false;
                }
                WorkPlanesTopSetTextStyle();
                WorkPlanesBottomSetTextStyle();
                TopLvlDeleteButtonSetActiveStyle();
                BottomLvlDeleteButtonSetActiveStyle();
                WorkPlaneTopButtonSetNotSelectedStyle();
                WorkPlaneBottomButtonSetNotSelectedStyle();
                if (!this.isCollapsed && this.isExpandedFromWorkPlaneButton && this.single)
                {
                    this.expander.Visibility = Visibility.Collapsed;
                    this.Button_Click(sender, e);
                }
            }
        }

        // Color top level delete button when the user enters on the top delete button
        private void TopLvlDeleteButtonBottom_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TopLvlDeleteButtonSetHoverStyle();
        }

        // Color top level delete button when the user leaves the top delete button
        private void TopLvlDeleteButtonBottom_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the delete button restores the style matching the slot state: inactive while
            // the top slot waits, active otherwise.
            if (this.planeSupIsSelected)
            {
                TopLvlDeleteButtonSetInactiveStyle();
            }
            else
            {
                TopLvlDeleteButtonSetActiveStyle();
            }
        }

        // Color bottom level delete button when the user enters on the bottom delete button
        private void BottomLvlDeleteButtonBottom_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            BottomLvlDeleteButtonSetHoverStyle();
        }

        // Color bottom level delete button when the user leaves the bottom delete button
        private void BottomLvlDeleteButtonBottom_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Same restore rule for the bottom delete button, keyed on the bottom slot's waiting
            // state.
            if (this.planeInfIsSelected)
            {
                BottomLvlDeleteButtonSetInactiveStyle();
            }
            else
            {
                BottomLvlDeleteButtonSetActiveStyle();
            }
        }

        // Color structures button when the user enters on the structures button
        private void ButtonStructures_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TablikeButtonSetHoverStyle();
        }

        // Color structures button when the user leaves the structures button
        private void ButtonStructures_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving always restores the inactive tab look, since the Structures button is only
            // visible while joined.
            TablikeButtonSetInactiveStyle();
        }

        // Color top level button when the user enters on the top level button
        private void TopLvlButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover style depends on whether the top slot is waiting, so hovering keeps the
            // selected look visible.
            if (this.planeSupIsSelected)
            {
                WorkPlaneTopButtonSetSelectedHoverStyle();
            }
            else
            {
                WorkPlaneTopButtonSetNotSelectedHoverStyle();
            }
        }

        // Color top level button when the user leaves the top level button
        private void TopLvlButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the non-hover style that matches the waiting state.
            if (this.planeSupIsSelected)
            {
                WorkPlaneTopButtonSetSelectedStyle();
            }
            else
            {
                WorkPlaneTopButtonSetNotSelectedStyle();
            }
        }

        // Color bottom level button when the user enters on the bottom level button
        private void BottomLvlButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Bottom slot counterpart of the top hover rule.
            if (this.planeInfIsSelected)
            {
                WorkPlaneBottomButtonSetSelectedHoverStyle();
            }
            else
            {
                WorkPlaneBottomButtonSetNotSelectedHoverStyle();
            }
        }

        // Color bottom level button when the user leaves the bottom level button
        private void BottomLvlButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.planeInfIsSelected)
            {
                WorkPlaneBottomButtonSetSelectedStyle();
            }
            else
            {
                WorkPlaneBottomButtonSetNotSelectedStyle();
            }
        }

        // Handles check-in/out button click
        private void BtnWorkPlanesCheckInOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the cached status rather than re-querying: when checked out, only an
                // information box is shown; otherwise a check-out is attempted.
                if (this.workPlanesPanelIsCheckedOut)
                {
                    string title = Utils.ReadPrompt(Strings.StringProjectExplorer, "Project explorer");
                    MessageBox.Show(Utils.ReadPrompt(Strings.StringLevelsPanelAlreadyCheackedOut, "To commit your changes to the master database and lock the Levels Panel back, use the check-in command"),
                                                    title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    this.CheckOutWorkPlanesPanel();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            // Marking the routed event handled stops the click from bubbling to parent elements,
            // even after an exception.
            e.Handled = true;
        }

        // Sets the structures button in unselected state
        private void TablikeButtonSetInactiveStyle()
        {
            // Every style helper looks a style up by key through Utils.SetStyle with this control
            // passed along.
            Utils.SetStyle(this.buttonStructuresText, "TablikeButtonTextStyle", this);
            Utils.SetStyle(this.buttonStructures, "TablikeButtonStyle", this);
        }

        // Sets the structures button in hover state
        private void TablikeButtonSetHoverStyle()
        {
            Utils.SetStyle(this.buttonStructuresText, "TablikeButtonTextStyleHover", this);
            Utils.SetStyle(this.buttonStructures, "TablikeButtonStyle", this);
        }

        // Sets the top work plane button in selected state
        private void WorkPlaneTopButtonSetSelectedStyle()
        {
            Utils.SetStyle(this.topLvlButton, "WorkPlaneButtonStyleSelected", this);
        }

        // Sets the bottom work plane button in selected state
        private void WorkPlaneBottomButtonSetSelectedStyle()
        {
            Utils.SetStyle(this.bottomLvlButton, "WorkPlaneButtonStyleSelected", this);
        }

        // Sets the top work plane button in not selected state
        private void WorkPlaneTopButtonSetNotSelectedStyle()
        {
            Utils.SetStyle(this.topLvlButton, "WorkPlaneButtonStyleNotSelected", this);
        }

        // Sets the bottom work plane button in not selected state
        private void WorkPlaneBottomButtonSetNotSelectedStyle()
        {
            Utils.SetStyle(this.bottomLvlButton, "WorkPlaneButtonStyleNotSelected", this);
        }

        // Setst the top work plane button in selected/hover state
        private void WorkPlaneTopButtonSetSelectedHoverStyle()
        {
            Utils.SetStyle(this.topLvlButton, "WorkPlaneButtonStyleSelectedHover", this);
        }

        // Sets the bottom work plane button in selected/hover state
        private void WorkPlaneBottomButtonSetSelectedHoverStyle()
        {
            Utils.SetStyle(this.bottomLvlButton, "WorkPlaneButtonStyleSelectedHover", this);
        }

        // Sets the top work plane button in not selected/hover state
        private void WorkPlaneTopButtonSetNotSelectedHoverStyle()
        {
            Utils.SetStyle(this.topLvlButton, "WorkPlaneButtonStyleNotSelectedHover", this);
        }

        // Sets the bottom work plane button in not selected/hover state
        private void WorkPlaneBottomButtonSetNotSelectedHoverStyle()
        {
            Utils.SetStyle(this.bottomLvlButton, "WorkPlaneButtonStyleNotSelectedHover", this);
        }

        // Sets the top work plane text in not editable state but waiting for plane selection
        private void WorkPlanesTopSetTextWaitingStyle()
        {
            // The waiting text style is applied together with the defaultSelectPlane placeholder
            // text by the slot click handlers.
            Utils.SetStyle(this.textWorkPlaneSup, "WorkPlanesInputTextBlockStyleWaiting", this);
        }

        // Sets the top work plane text in not editable state with no plane selected
        private void WorkPlanesTopSetTextStyle()
        {
            Utils.SetStyle(this.textWorkPlaneSup, "WorkPlanesInputTextBlockStyle", this);
        }

        // Sets the bottom work plane text in not editable state but waiting for plane selection
        private void WorkPlanesBottomSetTextWaitingStyle()
        {
            Utils.SetStyle(this.textWorkPlaneInf, "WorkPlanesInputTextBlockStyleWaiting", this);
        }

        // Sets the bottom work plane text in not editable state with no plane selected
        private void WorkPlanesBottomSetTextStyle()
        {
            Utils.SetStyle(this.textWorkPlaneInf, "WorkPlanesInputTextBlockStyle", this);
        }

        // Sets the atop work plane delete button in active state
        private void TopLvlDeleteButtonSetActiveStyle()
        {
            // Delete buttons get this active style whenever their slot is not waiting, and the
            // inactive style while it waits.
            Utils.SetStyle(this.topLvlDeleteButtonBottom, "LvlDeleteButtonSelected", this);
        }

        // Sets the bottom work plane delete button in active state
        private void BottomLvlDeleteButtonSetActiveStyle()
        {
            Utils.SetStyle(this.bottomLvlDeleteButtonBottom, "LvlDeleteButtonSelected", this);
        }

        // Sets the top work plane delete button in inactive state
        private void TopLvlDeleteButtonSetInactiveStyle()
        {
            Utils.SetStyle(this.topLvlDeleteButtonBottom, "LvlDeleteButtonNotSelected", this);
        }

        // Sets the bottom work plane delete button in inactive state
        private void BottomLvlDeleteButtonSetInactiveStyle()
        {
            Utils.SetStyle(this.bottomLvlDeleteButtonBottom, "LvlDeleteButtonNotSelected", this);
        }

        // Sets the top work plane delete button in hover state
        void TopLvlDeleteButtonSetHoverStyle()
        {
            Utils.SetStyle(this.topLvlDeleteButtonBottom, "LvlDeleteButtonHover", this);
        }

        // Sets the bottom work plane delete button in hover state
        private void BottomLvlDeleteButtonSetHoverStyle()
        {
            Utils.SetStyle(this.bottomLvlDeleteButtonBottom, "LvlDeleteButtonHover", this);
        }

        // Sets the work planes panel in expanded state
        void ExpanderSetStyle()
        {
            // Expanded, collapsed and disabled are the three expander button looks; disabled is
            // used only while joined.
            Utils.SetStyle(this.buttonCollapseOpen, "ExpandWorkPlanesControl", this);
        }

        // Sets the work planes panel in collapsed state
        void ExpanderSetCollapsedStyle()
        {
            Utils.SetStyle(this.buttonCollapseOpen, "ExpandWorkPlanesControlCollapsed", this);
        }

        // Sets the work planes panel in disabled state
        void ExpanderSetDisabledStyle()
        {
            Utils.SetStyle(this.buttonCollapseOpen, "ExpandWorkPlanesControlDisabled", this);
        }

        // Sets the buttons in active state
        void SetTablikeButtonActiveStyle()
        {
            Utils.SetStyle(this.buttonWorkPlanes, "TablikeActiveButtonStyle", this);
        }

        // Updates the check in out button status
        public void UpdateLock(TreeViewType tvt)
        {
            // Only work plane tree notifications matter; the check-in/out button is hidden without
            // a database connection, and its locked or unlocked style is left unchanged.
            if (tvt == TreeViewType.kWorkPlane)
            {
                if (!ProjectExplorerInquirer.IsDwgConnectedToDatabase())
                {
                    this.btnCheckInOut.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.btnCheckInOut.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        // Creates a new folder
        public string CreateFolder(BuildingStructureTreeObjectData parentFolder, TreeViewType tvType)
        {
            // Runs inside an undo-able safe code block, because the dialog may lead to a folder
            // being created.
            LocalTransactionManager.BeginSafeCodeUndo();

            string structureName = ProjectExplorerInquirer.GetActiveStructureName();

            List<string> names = ProjectExplorerInquirer.GetAllItems(structureName, tvType);
            string folderName = this.defaultFolderName;
            int i = 1;
            // Appends an increasing number until the name is free; for example, if the names
            // "Folder" and "Folder 1" exist, the loop tries "Folder 1" and then settles on "Folder
            // 2".
            while (names.Contains(folderName))
            {
                folderName = this.defaultFolderName + " " + i.ToString();
                ++i;
            }
            // The dialog gets the existing names, which it may use to refuse duplicates; the first
            // argument marks the folder as not connected.
            FormFolderProperties form = new FormFolderProperties(FolderCheckOutStatus.kNotConnected, false, folderName, names, false);
            Utils.SetWindowOwner(this, form);
            if (form.ShowDialog() == true)
            {
                folderName = form.FolderName;
                // The work planes tree is refreshed only when creation returns a node, whatever
                // tvType was passed.
                if (null != ProjectExplorerCommands.CreateFolder(structureName, folderName, parentFolder, tvType, false))
                {
                    treeViewWorkPlanes.Refresh();
                }
            }

            LocalTransactionManager.EndSafeCode();
            // When the dialog is cancelled, the generated name is still returned.
            return folderName;
        }

        // Call to ProjectExplorerCommands to cheek out
        private void CheckOutWorkPlanesPanel()
        {
            try
            {
                // A check-out is attempted only when the cached status says locked, and the status
                // is queried again right after the command.
                if (!this.workPlanesPanelIsCheckedOut)
                {
                    LocalTransactionManager.BeginSafeCode();
                    ProjectExplorerCommands.CheckOutPanel(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kWorkPlane);
                    workPlanesPanelIsCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewItemType.kWorkPlane);
                    LocalTransactionManager.EndSafeCode();
                }

                // Tells the user that the operation wasn't possible
                if (!this.workPlanesPanelIsCheckedOut)
                {
                    string message = Utils.ReadPrompt(Strings.StringLevelsPanelCheckOutNotPossible, "Check out is not possible!");
                    string title = Utils.ReadPrompt(Strings.StringCheckOutWarningTitle, "Warning!");
                    MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                EnableDisableControls();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Command that checs out an work plane
        public void CheckOutWorkPlane(string workPlaneName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                // Objects are checked out only when the cached panel status says the panel is
                // checked out; otherwise the call does nothing.
                if (this.workPlanesPanelIsCheckedOut)
                {
                    ProjectExplorerCommands.CheckOutObject(ProjectExplorerInquirer.GetActiveStructureName(), workPlaneName, TreeViewItemType.kWorkPlane, false);
                    // Utils receives the error text key and its default text after the command
                    // runs.
                    Utils.SetCheckOutErrorMessageInfo(Strings.StringCheckOutWorkPlaneError, "Working plane cannot be checked out.");
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Command that partially checs out an work plane
        public void PartiallyCheckOutWorkPlane(string workPlaneName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                // The final true requests a partial check-out; unlike CheckOutWorkPlane, the
                // panel's check-out status is not consulted.
                ProjectExplorerCommands.CheckOutObject(ProjectExplorerInquirer.GetActiveStructureName(), workPlaneName, TreeViewItemType.kWorkPlane, true);
                Utils.SetCheckOutErrorMessageInfo(Strings.StringPartiallyCheckOutWorkPlaneError, "Working plane cannot be partially checked out.");
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Enables/disables the work planes panel
        public void EnableDisableControls()
        {
            // Reading the property refreshes the cached status as a side effect.
            if (this.IsWorkPlanesPanelCheckedOut)
            {
                Utils.SetStyle(this.btnCheckInOut, "ModelViewsCheckInOutButtonStyleUnlocked", this);
            }
            else
            {
                Utils.SetStyle(this.btnCheckInOut, "ModelViewsCheckInOutButtonStyleLocked", this);
            }
        }

        // Command that turns on/off a work plane
        public void TurnWorkPlaneOnOff(string itemName, bool turnOn)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                // The work plane is switched only while a structures control is registered in
                // Utils; otherwise nothing happens.
                if (null != Utils.CurrentStructuresControl)
                {
                    ProjectExplorerCommands.TurnItemOnOff(itemName, turnOn, TreeViewType.kWorkPlane);
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Puts the focus to acad
        public void FocusToAcad()
        {
            // Only a request is posted; the control bar's window procedure performs the actual
            // focus change.
            User32.PostMessage(this.parentControlBarHandle, User32.WM_FOCUS_TO_ACAD, 0, 0);
        }

        // Command that removes an structure element from the work plane panel
        public void RemoveTreeWorkPlaneItem(string itemName)
        {
            try
            {
                // Lookup is by display name in this control's tree; an unknown name does nothing.
                WPFTreeViewItem item = treeViewWorkPlanes.FindItem(itemName);
                // Deletes from data base
                if (null != item)
                {
                    LocalTransactionManager.BeginSafeCode();
                    string structureName = ProjectExplorerInquirer.GetActiveStructureName();
                    // A folder is emptied depth-first: child folders recurse by name, and child
                    // planes are deleted from the database before the folder node itself is
                    // removed.
                    if (item.HasStatus(TreeViewItemStatus.kFolder))
                    {
                        for (int i = 0; i < item.Items.Count; ++i)
                        {
                            WPFTreeViewItem child = item.Items[i] as WPFTreeViewItem;
                            if (null != child)
                            {
                                if (child.HasStatus(TreeViewItemStatus.kFolder))
                                {
                                    RemoveTreeWorkPlaneItem(child.TVIName);
                                }
                                else
                                {
                                    WorkingPlane plane = ProjectExplorerInquirer.GetWorkPlaneObject(structureName, child.TVIName);
                                    if (null != plane)
                                    {
                                        plane.DelFromDb();
                                    }
                                }
                            }
                        }

                        // Removes from folder
                        ProjectExplorerCommands.RemoveTreeNode(structureName, TreeViewType.kLevel, itemName);
                        // The folder node is removed by name from both the level tree and the work
                        // plane tree of the active structure.
                        ProjectExplorerCommands.RemoveTreeNode(structureName, TreeViewType.kWorkPlane, itemName);
                    }
                    else
                    {
                        WorkingPlane plane = ProjectExplorerInquirer.GetWorkPlaneObject(structureName, itemName);

                        // Removes plane
                        if (null != plane)
                        {
                            plane.DelFromDb();
                        }
                    }

                    // The registered current work planes control is refreshed, which may be a
                    // different instance than this one.
                    if (null != Utils.CurrentWorkPlanesControl)
                    {
                        Utils.CurrentWorkPlanesControl.Update();
                    }
                    
                    LocalTransactionManager.EndSafeCode();
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Command that shows the properties of a folder
        public void ShowFolderProperties(string folderName, TreeViewType tvType)
        {
            try
            {
                // Undo-able block, since a rename may follow the dialog.
                LocalTransactionManager.BeginSafeCodeUndo();
                string structureName = ProjectExplorerInquirer.GetActiveStructureName();
                FolderCheckOutStatus cos = ProjectExplorerInquirer.GetFolderCheckOutStatus(structureName, folderName, tvType);

                bool isLevelFolder = false;
                bool isPanelLocked = false;
                // Only for the work plane tree: the lock flag comes from a fresh status query, and
                // a folder whose name also appears among the level folders is marked as a level
                // folder.
                if (TreeViewType.kWorkPlane == tvType)
                {
                    isPanelLocked = !this.IsWorkPlanesPanelCheckedOut;
                    isLevelFolder = ProjectExplorerInquirer.GetFolders(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kLevel).Contains(folderName);
                }

                // Gets the list of names in the data base
                List<string> names = ProjectExplorerInquirer.GetAllItems(structureName, tvType);
                // Level item names are added so the dialog sees names used in either panel.
                names.AddRange(ProjectExplorerInquirer.GetAllItems(structureName, TreeViewType.kLevel));

                FormFolderProperties form = new FormFolderProperties(cos, isPanelLocked, folderName, names, isLevelFolder);
                Utils.SetWindowOwner(this, form);
                // Level folders are never renamed from here, even when the dialog is confirmed.
                if ((form.ShowDialog() == true) && !isLevelFolder)
                {
                    RenameFolder(folderName, form.FolderName, tvType);
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Renames a folder and refreshes its tree view
        public void RenameFolder(string oldName, string newName, TreeViewType tvType)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                string structureName = ProjectExplorerInquirer.GetActiveStructureName();

                // Checks if new name doesn't already exists in any panel
                List<string> oldWPNames = ProjectExplorerInquirer.GetAllItems(structureName, tvType);
                oldWPNames.AddRange(ProjectExplorerInquirer.GetAllItems(structureName, TreeViewType.kLevel));
                // The rename happens only if the new name is unused by both this tree and the
                // level tree; the refresh below runs either way.
                if (!oldWPNames.Contains(newName))
                {
                    BuildingStructureTreeObjectData root = ProjectExplorerInquirer.GetTreeRoot(structureName, tvType);
                    BuildingStructureTreeObjectData folder = ProjectExplorerInquirer.GetTreeNode(root, oldName);
                    BuildingStructureTreeObjectData parent = ProjectExplorerInquirer.GetTreeParentNode(root, oldName);
                    if (null != folder)
                    {
                        // The node's name is set first, so the follow-up DropNodeOn call refers to
                        // the folder by its new name under the same parent.
                        folder.Name = newName;
                    }

                    // Updates TreeView
                    ProjectExplorerCommands.DropNodeOn(structureName, tvType, newName, parent.Name, true);
                }

                if (null != Utils.GetTree(tvType))
                {
                    // Expansion survives the refresh: the old item's state is read (defaulting to
                    // expanded when the item is missing), the tree is rebuilt, and the state is
                    // applied to the item under its new name; a collapsed folder A renamed to B
                    // stays collapsed.
                    bool isExpanded = true;
                    WPFTreeViewItem item = Utils.GetTree(tvType).FindItem(oldName);
                    if (null != item)
                    {
                        isExpanded = item.IsExpanded;
                    }
                    Utils.GetTree(tvType).Refresh();
                    item = Utils.GetTree(tvType).FindItem(newName);
                    if (null != item)
                    {
                        item.IsExpanded = isExpanded;
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Command that renames an work plane
        public void RenameWorkPlane(string oldName, string newName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // Needs a registered structures control, and the new name must not already be a
                // work plane name; level names are not checked here, unlike folder renames.
                if ((null != Utils.CurrentStructuresControl) &&
                    !ProjectExplorerInquirer.GetAllItems(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kWorkPlane).Contains(newName))
                {
                    WorkingPlane plane = ProjectExplorerInquirer.GetWorkPlaneObject(ProjectExplorerInquirer.GetActiveStructureName(), oldName);

                    // Sets the new name of the work plane
                    if (null != plane)
                    {
                        plane.Parent.SetStructureItemName(plane, newName);
                    }
                }

                // Refreshes this control's tree and slot texts even when no rename took place.
                this.Update();
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Command that shows the properties of a work plane
        public void ShowWorkPlaneProperties(string workPlaneName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                WorkingPlane plane = ProjectExplorerInquirer.GetWorkPlaneObject(ProjectExplorerInquirer.GetActiveStructureName(), workPlaneName);
                if (null != plane)
                {
                    // A plane counts as a system plane when it is missing from the user work plane
                    // names; system planes open the dialog without their changes being saved.
                    bool isSystemPlane = !ProjectExplorerInquirer.GetUserWorkPlanesNames(ProjectExplorerInquirer.GetActiveStructureName()).Contains(workPlaneName);

                    // Is the work plane an hoizontal one?
                    bool modifiable = !plane.horizontal();

                    // Gets link method from work plane
                    LinkMethod wpLinkMethod = LinkMethod.kByWcsZAxis;
                    // The stored link behavior maps 0 to kByWcsZAxis and 1 to kByWcsXOYPlane; any
                    // other value falls back to kByWcsZAxis.
                    switch (plane.WorkingPlaneLinkBehavior())
                    {
                        case 0:
                            wpLinkMethod = LinkMethod.kByWcsZAxis; break;
                        case 1:
                            wpLinkMethod = LinkMethod.kByWcsXOYPlane; break;
                    }

                    // At most one properties window is kept: an earlier one is closed and released
                    // before the new one is created.
                    if (null != formWorkPlaneProperties)
                    {
                        formWorkPlaneProperties.Close();
                        formWorkPlaneProperties = null;
                    }

                    formWorkPlaneProperties = new FormWorkPlaneProperties(workPlaneName, plane.getAltitude(), isSystemPlane, modifiable, wpLinkMethod);
                    Utils.SetWindowOwner(this, formWorkPlaneProperties);
                    // Changes are written only on confirm and only for user planes, in this order:
                    // name, altitude, then link behavior.
                    if ((formWorkPlaneProperties.ShowDialog() == true) && !isSystemPlane)
                    {
                        // Asigns a new name
                        plane.Parent.SetStructureItemName(plane, formWorkPlaneProperties.WorkPlaneName);

                        // Asigns a new altitude
                        plane.setAltitude(formWorkPlaneProperties.WorkPlaneAltitude);

                        // Asigns new link method
                        wpLinkMethod = formWorkPlaneProperties.WorkPlaneLinkMethod;
                        int intVal = 0;
                        // The reverse of the mapping above: kByWcsZAxis is stored as 0 and
                        // kByWcsXOYPlane as 1.
                        switch (wpLinkMethod)
                        {
                            case LinkMethod.kByWcsZAxis:
                                intVal = 0; break;
                            case LinkMethod.kByWcsXOYPlane:
                                intVal = 1; break;
                        }
                        plane.SetWorkingPlaneLinkBehavior(intVal);
                    }
                }
                if (null != Utils.CurrentWorkPlanesControl)
                {
                    Utils.CurrentWorkPlanesControl.Update();
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                // This command reports exceptions through HandleSafeCode rather than Handle.
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        // Command that checs out the content of a folder
        public void CheckOutFolderContents(string folderName, TreeViewType tvType)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                string structureName = ProjectExplorerInquirer.GetActiveStructureName();
                // The folder node is looked up from the root of the given tree type in the active
                // structure.
                BuildingStructureTreeObjectData folder = ProjectExplorerInquirer.GetTreeNode(ProjectExplorerInquirer.GetTreeRoot(structureName, tvType), folderName);
                List<string> subItems = new List<string>();
                ProjectExplorerInquirer.GetSubItems(folder, false, true, ref subItems);
                // Each collected sub-item is checked out as a work plane item whatever tvType was,
                // and one error message summary is set up after all attempts.
                for (int i = 0; i < subItems.Count; ++i)
                {
                    ProjectExplorerCommands.CheckOutObject(structureName, subItems[i], TreeViewItemType.kWorkPlane, false);
                }
                Utils.SetCheckOutErrorMessageInfo(Strings.StringCheckOutWarningText, "The following items could not be checked out: ");

                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Calls the command to add the selected elements to a work plane
        public void AddElementsToWorkPlane(string workPlaneName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                // The active structure and the plane name are passed on; the elements affected are
                // chosen inside ProjectExplorerCommands.
                ProjectExplorerCommands.AddElementsToWorkPlane(ProjectExplorerInquirer.GetActiveStructureName(), workPlaneName);
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Calls the command to remove elements from a work plane
        public void RemoveElementsFromWorkPlane(string workPlaneName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                // Counterpart of AddElementsToWorkPlane for the same active structure and plane
                // name.
                ProjectExplorerCommands.RemoveElementsFromWorkPlane(ProjectExplorerInquirer.GetActiveStructureName(), workPlaneName);
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        // Files global data
        private const uint DLGC_WANTARROWS = 0x0001;	// Control wants arrow keys
        private const uint DLGC_WANTTAB = 0x0002;	// Control wants tab keys
        private const uint DLGC_WANTALLKEYS = 0x0004;	// Control wants all keys
        private const uint DLGC_HASSETSEL = 0x0008;	// Understands EM_SETSEL message
        private const uint DLGC_WANTCHARS = 0x0080;	// Wants WM_CHAR messages
        /// <summary>
        /// Message id matched by ChildHwndSourceHook; the DLGC flags above are combined into its
        /// reply.
        /// </summary>
        private const uint WM_GETDLGCODE = 0x0087;

        // Last string in plane sup
        string planeSupLastString = "None";
        // Last string in plane inf
        string planeInfLastString = "None";
        // Are we in single or join mode
        bool single;
        // Have we selected the top level panel
        bool planeSupIsSelected;
        // Have we selected the bottom level panel
        bool planeInfIsSelected;
        // If the control is collapsed
        bool isCollapsed;
        // Value read from UI if the panel is expanded or collapsed
        bool wasCollapsedBeforeJoin;
        // Has the control been expanded using the same button
        bool isExpandedFromWorkPlaneButton;
        // Handle of control bar
        IntPtr parentControlBarHandle = IntPtr.Zero;
        // Windows of work plane properties
        FormWorkPlaneProperties formWorkPlaneProperties = null;
        // Is work planes panel is checked out
        bool workPlanesPanelIsCheckedOut = true;
        // New folder name
        string defaultFolderName = "Folder";
        // Text for no work plane
        string defaultNoName = "None";
        // Text for select plane
        string defaultSelectPlane = "Select work plane ...";
    }
}
