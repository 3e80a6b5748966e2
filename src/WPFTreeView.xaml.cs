/*
 * Extends the WPF TreeView for one project-explorer tree. TVType sets the kind (structures, model
 * views, levels, groups, queries or work planes) and steers every switch below. The built-in
 * selection is cancelled. Left-Ctrl clicks build a multi-selection in SelectedTVItems, which
 * drags, bulk menu entries and TurnItemsOnOff then read. Drops, menu actions and renames change
 * the model through ProjectExplorerCommands or the owning parent control, and Refresh then
 * rebuilds the tree from the model. The matching parent control must be set before menus or
 * renames are used. Item headers must be a StackPanel with an Image at index 0 and a TextBlock at
 * index 1.
 */
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UserControl = System.Windows.Controls.UserControl;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for WPFTreeView.xaml
    /// </summary>
    public partial class WPFTreeView : TreeView
    {
        #region Public methods

        /// <summary>
        /// Starts with an empty selection and attaches the handlers for drag, click, selection and
        /// the context menu. Double click is not wired here, because OnPreviewMouseDoubleClick
        /// overrides the base method. TVType and both parent controls stay unset, so whoever
        /// creates the tree has to assign them before the first menu, rename or refresh.
        /// </summary>
        public WPFTreeView()
        {
            // SelectedTVItems has to exist before any handler runs. MouseMove, MouseLeftButtonUp,
            // ChangeSelectedState and Deselect read or change it without a null check, and only
            // some of the menu code tests it for null.
            SelectedTVItems = [];

            // WPFTreeView_Loaded has an empty body, so this subscription does no work.
            Loaded += WPFTreeView_Loaded;
            Drop += WPFTreeView_Drop;
            // MouseMove starts a drag as soon as the left button is down and the mouse moves.
            // There is no distance threshold, so even a slight drift during a click can begin a
            // drag.
            MouseMove += WPFTreeView_MouseMove;
            // DragLeave is the bubbling event, even though the handler name says Preview. The
            // handler only keeps the Move effect and marks the event handled.
            DragLeave += WPFTreeView_PreviewDragLeave;
            // PreviewDragOver tunnels from this tree down to the element under the pointer. The
            // effect and highlight are therefore set here before any item sees the bubbling
            // DragOver.
            PreviewDragOver += WPFTreeView_PreviewDragOver;
            // SelectedItemChanged is used only to cancel the built-in single selection. Selection
            // in this control lives in SelectedTVItems and in each item's kSelected status.
            SelectedItemChanged += MyTreeView_SelectedItemChanged;
            // Clicks are handled on button release. By then the selection change raised by the
            // mouse press has already been cancelled in MyTreeView_SelectedItemChanged.
            MouseLeftButtonUp += WPFTreeView_MouseLeftButtonUp;
            // The menu is rebuilt on every opening, so the enabled state of each entry reflects
            // the check-out state at that moment rather than when the tree was filled.
            ContextMenuOpening += WPFTreeView_ContextMenuOpening;
        }

        /// <summary>
        /// Orders dragged items by the flattened-tree index stored in Tag, highest index first.
        /// Example: Tags 2, 7 and 4 sort to 7, 4, 2. A Tag that does not parse counts as 0. Pairs
        /// where either side is not a WPFTreeViewItem compare as equal.
        /// </summary>
        private class myWPFTreeViewItemComparer : IComparer
        {
            int IComparer.Compare(Object x, Object y)
            {
                WPFTreeViewItem wpfTvItemX = x as WPFTreeViewItem;
                WPFTreeViewItem wpfTvItemY = y as WPFTreeViewItem;
                if (wpfTvItemX != null && wpfTvItemY != null)
                {
                    int iX = 0;
                    int iY = 0;
                    // Tag is expected to hold the index written by SortItemsForDrop. A null Tag
                    // makes ToString throw. ArrayList.Sort wraps that exception, and
                    // SortItemsForDrop swallows it, so the list then keeps its order.
                    int.TryParse(wpfTvItemX.Tag.ToString(), out iX);
                    int.TryParse(wpfTvItemY.Tag.ToString(), out iY);
                    // The comparison is reversed on purpose so the sort is descending. Returning 1
                    // when iX is smaller puts the larger index first.
                    if (iX < iY)
                        return 1;
                    else if (iX > iY)
                        return -1;
                }
                // Zero means the two keep no defined order. ArrayList.Sort is not a stable sort,
                // so items that compare equal can end up in either order. This includes items with
                // the same index and pairs where one side is not a WPFTreeViewItem.
                return 0;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// TVType decides which menu is built, which parent method a menu entry calls, which model
        /// tree Refresh reads and which drop rules apply. It has to be set before Refresh or any
        /// user interaction.
        /// </summary>
        public TreeViewType TVType
        {
            get { return m_TVType; }
            set { m_TVType = value; }
        }

        /// <summary>
        /// ActiveItem is a plain wrapper over ActiveTVItem. Inside this class only DeactivateItem
        /// writes it, and it writes null. Any non-null value comes from callers outside the class.
        /// </summary>
        public WPFTreeViewItem ActiveItem
        {
            get { return ActiveTVItem; }
            set { ActiveTVItem = value; }
        }

        /// <summary>
        /// Returns an empty string when nothing is active. Several menu builders pass the structure
        /// tree's ActiveItemName to the inquirer as a structure name, so with no active structure
        /// they pass an empty name.
        /// </summary>
        public string ActiveItemName
        {
            get
            {
                if (ActiveItem != null)
                    return ActiveItem.TVIName;

                return "";
            }
        }

        /// <summary>
        /// Only the left Ctrl key is read, and it is polled when the property is read rather than
        /// taken from the mouse event. A click with only the right Ctrl key held is treated as a
        /// plain click.
        /// </summary>
        public bool CtrlPressed
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftCtrl);
            }
        }

        /// <summary>
        /// StructuresControlParent serves the structure, model-view, level, group and query trees.
        /// The menu builders and the rename check read its panel flags without a null test, so it
        /// has to be set for those tree types.
        /// </summary>
        public StructuresControl StructuresControlParent
        {
            get { return WPFStructuresControlParent; }
            set { WPFStructuresControlParent = value; }
        }

        /// <summary>
        /// WorkPlanesControlParent serves only the work-plane tree. Its IsWorkPlanesPanelCheckedOut
        /// flag is read without a null test whenever a work-plane menu is built or a rename is
        /// attempted there.
        /// </summary>
        public WorkPlanesControl WorkPlanesControlParent
        {
            get { return WPFWorkPlanesControlParent; }
            set { WPFWorkPlanesControlParent = value; }
        }
        #endregion

        #region Private properties and variables

        /// <summary>
        /// Backing field for ActiveItem. DeactivateItem resets it to null.
        /// </summary>
        private WPFTreeViewItem ActiveTVItem;
        private TreeViewType m_TVType;
        /// <summary>
        /// Items toggled in with left Ctrl clicks, compared by reference. A plain click empties it,
        /// and a drop removes the moved items. Drags and menus switch to acting on the whole
        /// selection whenever it holds entries. Delete and Turn on/off then act on these items
        /// instead of the right-clicked one.
        /// </summary>
        public ArrayList SelectedTVItems;
        /// <summary>
        /// Gate for double-click activation. It starts true, and nothing in this class changes it.
        /// </summary>
        private bool AcceptActiveItems = true;
        private StructuresControl WPFStructuresControlParent = null;
        private WorkPlanesControl WPFWorkPlanesControlParent = null;
        /// <summary>
        /// The item whose name text got the previous plain click. The slow-double-click rename
        /// starts only when the second click hits this same item. A plain click on an item outside
        /// its text resets it to null.
        /// </summary>
        private WPFTreeViewItem LastClickedItem;
        /// <summary>
        /// Set each time the built-in selection fires, just before that selection is cancelled. It
        /// becomes null when the selected object is a TreeViewItem that is not a WPFTreeViewItem.
        /// </summary>
        public WPFTreeViewItem LastSelectedItem;
        /// <summary>
        /// True from the moment an edit box replaces an item's name until RenameTreeViewItem has
        /// sent the new name. While it is true, MouseMove starts no drag.
        /// </summary>
        private bool EditingTVI = false;
        /// <summary>
        /// Records whether the item being renamed is a folder. It is captured when the edit starts
        /// and read when the edit is committed.
        /// </summary>
        private bool EditingFolder = false;
        /// <summary>
        /// Time of the click that opened the current rename window. DateTime.MinValue means no
        /// click has been stored yet, so the next click on a name only stores its own time.
        /// </summary>
        private DateTime MomentOfLastClick = DateTime.MinValue;
        #endregion

        #region Private methods

        #region DragDrop events
        /// <summary>
        /// Runs for every pointer move while a drag is over this tree, so each call walks the whole
        /// tree through GetAllItems to reset highlights. Validity is judged on a filtered copy of
        /// the payload with the same rules Drop uses, so the cursor shown here matches what Drop
        /// will accept.
        /// </summary>
        private void WPFTreeView_PreviewDragOver(object sender, DragEventArgs e)
        {
            try
            {
                // Over empty tree area, or over an element that is not an item's icon, text or
                // body, TVI is null. Neither the effect nor any highlight changes then.
                WPFTreeViewItem TVI = GetTVIfromDependencyObject(e.Source as DependencyObject);
                if (TVI != null)
                {
                    // Filtering works on a copy, so the dragged payload is left intact for the
                    // next DragOver and for the final Drop. The payload must be an ArrayList,
                    // because MouseMove starts the drag with that type.
                    ArrayList items = (e.Data.GetData(typeof(ArrayList)) as ArrayList).Clone() as ArrayList;
                    // Passing false keeps the selection unchanged while the user is only hovering.
                    FilterItemsForDrop(items, false);
                    // A rejected target clears the highlight from every other item. The target
                    // itself is left as it was, so no stale highlight from an earlier position
                    // remains.
                    if (!IsDropPossible(items, TVI))
                    {
                        e.Effects = DragDropEffects.None;
                        // Folders are included in the list, so a folder that was highlighted
                        // earlier in the same drag is cleared too.
                        List<WPFTreeViewItem> wpfTVItems = GetAllItems(true);
                        for (int kk = 0; kk < wpfTVItems.Count; ++kk)
                        {
                            if (wpfTVItems[kk] != TVI)
                            {
                                // Zero padding removes the six-unit bottom gap that marks an
                                // insert-after target.
                                wpfTVItems[kk].Padding = new Thickness(0, 0, 0, 0);
                                (((wpfTVItems[kk].Header as StackPanel).Children[1]) as TextBlock).Foreground = Brushes.Black;
                                // A null Background lets the item fall back to its default look.
                                wpfTVItems[kk].Background = null;
                            }
                        }
                    }
                    else
                    {
                        // Move matches the only effect offered when MouseMove starts the drag.
                        e.Effects = DragDropEffects.Move;

                        // The target's header is assumed to be a StackPanel whose second child is
                        // the name TextBlock. This is the same layout used by rename, activation
                        // and GetTVIfromDependencyObject.
                        StackPanel sp = (TVI.Header as StackPanel);
                        // Only non-folder targets get the highlight: a bottom padding of 6 and the
                        // preview brushes. This marks an insert-after position. Folders receive
                        // the items as children instead.
                        if (!TVI.HasStatus(TreeViewItemStatus.kFolder))
                        {
                            ((sp.Children[1]) as TextBlock).Foreground = FindResource("TreeViewForegroundDragPreview") as System.Windows.Media.Brush;
                            // The six-unit bottom padding opens a visible gap under the target,
                            // where the dropped items will be placed.
                            TVI.Padding = new Thickness(0, 0, 0, 6);
                            TVI.Background = FindResource("TreeViewBackgroundDragPreview") as System.Windows.Media.Brush;
                        }

                        // Clears the highlight from every item except the current target. The
                        // preview therefore follows the mouse instead of piling up.
                        List<WPFTreeViewItem> wpfTVItems = GetAllItems(true);
                        for (int kk = 0; kk < wpfTVItems.Count; ++kk)
                        {
                            if (wpfTVItems[kk] != TVI)
                            {
                                wpfTVItems[kk].Padding = new Thickness(0, 0, 0, 0);
                                // sp is reused for each other item's header. The same two-child
                                // header layout is assumed for every item in the tree, folders
                                // included.
                                sp = (wpfTVItems[kk].Header as StackPanel);
                                ((sp.Children[1]) as TextBlock).Foreground = Brushes.Black;
                                wpfTVItems[kk].Background = null;
                            }
                        }
                    }
                }
            }
            catch (Exception xcp)
            {
                // Failures are reported through ExceptionHandler and do not cancel the drag
                // itself.
                ExceptionHandler.Handle(xcp);
            }
            // Marked handled even on failure, so the default TreeView drag handling does not
            // override the effect set above.
            e.Handled = true;
        }

        /// <summary>
        /// While the pointer is outside the tree, only the effect is set to Move. Highlights set
        /// during DragOver are not cleared here.
        /// </summary>
        private void WPFTreeView_PreviewDragLeave(object sender, DragEventArgs e)
        {
            try
            {
                // Leaving the tree keeps Move as the effect, so the drag stays alive and can
                // re-enter.
                e.Effects = DragDropEffects.Move; //set the effect to allow dragging
            }
            catch (Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }

            // Marking the event handled stops outer elements from replacing the effect set above.
            e.Handled = true;
        }

        /// <summary>
        /// The drag payload is always an ArrayList, because PreviewDragOver and Drop read it back
        /// with GetData(typeof(ArrayList)).
        /// </summary>
        private void WPFTreeView_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // A drag never starts while a header is being renamed, so text selection inside
                // the edit box does not start a drag.
                if (AllowDrop && !EditingTVI && e.LeftButton == MouseButtonState.Pressed)
                {
                    // With a multi-selection, the whole selection is dragged. A copy is passed so
                    // that Deselect calls during the drop do not change the list being dropped.
                    if (SelectedTVItems.Count > 0)
                    {
                        // DoDragDrop blocks until the drop completes or is cancelled. Drop
                        // therefore runs before this handler returns.
                        System.Windows.DragDrop.DoDragDrop(this, SelectedTVItems.Clone() as ArrayList, DragDropEffects.Move);
                    }
                    else
                    {
                        // With no selection, only the item under the mouse is dragged. That item
                        // can be null when the press is not over an item header, and Drop then
                        // rejects it in IsDropPossible.
                        ArrayList al = new ArrayList();
                        // The element under the press is mapped to its item and stored as a plain
                        // TreeViewItem. Drop later iterates the list as WPFTreeViewItem.
                        TreeViewItem tvi = GetTVIfromDependencyObject(e.Source as DependencyObject);
                        // A null result is added as it is, so the payload always holds exactly one
                        // entry. IsDropPossible refuses it later.
                        al.Add(tvi);
                        System.Windows.DragDrop.DoDragDrop(this, al, DragDropEffects.Move);
                    }
                }
            }
            catch (Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }

            // The event is marked handled whether or not a drag started.
            e.Handled = true;
        }

        /// <summary>
        /// Completes a drag. It resolves the target, filters and validates the payload again, and
        /// moves the WPF items by hand. It then records each move in the model with DropNodeOn and
        /// rebuilds the affected trees from the model.
        /// </summary>
        private void WPFTreeView_Drop(object sender, DragEventArgs e)
        {
            // The whole drop, including every DropNodeOn call, runs inside a single safe-code
            // bracket. EndSafeCode is still reached when an exception is handled below.
            LocalTransactionManager.BeginSafeCode();
            try
            {
                // The target is taken from the element under the pointer at release time. When
                // that is not an item, nothing is moved and only the safe-code bracket is closed.
                WPFTreeViewItem TVI = GetTVIfromDependencyObject(e.Source as DependencyObject);
                if (TVI != null)
                {
                    // A copy is filtered, so the payload, itself a copy of the selection made when
                    // the drag started, stays unchanged while Drop works.
                    ArrayList items = (e.Data.GetData(typeof(ArrayList)) as ArrayList).Clone() as ArrayList;
                    // Unlike drag-over, the real drop deselects the descendants it discards.
                    FilterItemsForDrop(items, true);

                    if (IsDropPossible(items, TVI))
                    {
                        // Before inserting, items are put into tree order with the deepest-listed
                        // first, as set by the comparer.
                        this.SortItemsForDrop(items);

                        // Becomes true once any level is moved, and decides whether the work-plane
                        // tree is refreshed at the end.
                        bool bRefreshWPTree = false;
                        if (TVI.HasStatus(TreeViewItemStatus.kFolder))//put all the items in the folder and don't change their reference parent node
                        {
                            // j counts the items already placed, so each item goes right after the
                            // one placed before it at the top of the folder.
                            int j = 0;
                            // The foreach casts every entry to WPFTreeViewItem. IsDropPossible has
                            // already refused null entries, and any cast failure ends in the catch
                            // below.
                            foreach (WPFTreeViewItem tviItem in items)
                            {
                                // A WPF element can have only one logical parent. The item must
                                // leave its old Items collection before it is inserted anywhere
                                // else, or the insert throws.
                                if (tviItem.Parent is TreeViewItem)
                                {
                                    (tviItem.Parent as TreeViewItem).Items.Remove(tviItem);
                                }
                                else
                                {
                                    this.Items.Remove(tviItem);
                                }
                                // Inserting at a growing j places the dragged items at the top of
                                // the folder, keeping the order they were sorted into.
                                TVI.Items.Insert(j, tviItem);
                                ++j;
                                //expand the new node				
                                TVI.IsExpanded = true;
                                // Deselect clears kSelected and removes the item from
                                // SelectedTVItems. The loop runs over the filtered copy, so
                                // removing from the selection does not disturb it.
                                Deselect(tviItem);
                                // Updates the model for each item. The view change above is redone
                                // by Refresh below from the model, so the model is what decides
                                // the final order.
                                ProjectExplorerCommands.DropNodeOn(ProjectExplorerInquirer.GetActiveStructureName(), this.TVType, tviItem.TVIName, TVI.TVIName, true);
                                // A level also has a matching node in the work-plane tree, so the
                                // same move is applied there. That tree is refreshed afterwards.
                                if (TreeViewType.kLevel == this.TVType)
                                {
                                    ProjectExplorerCommands.DropNodeOn(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kWorkPlane, tviItem.TVIName, TVI.TVIName, true);
                                    bRefreshWPTree = true;
                                }
                            }
                        }
                        else//add all the items after the dropped item under the same parent item
                        {
                            // j counts the items already placed after the target, so the sorted
                            // items end up one after another directly below it.
                            int j = 0;
                            foreach (WPFTreeViewItem tviItem in items)
                            {
                                if (tviItem.Parent is TreeViewItem)
                                {
                                    (tviItem.Parent as TreeViewItem).Items.Remove(tviItem);
                                }
                                else
                                {
                                    // An item whose parent is not a TreeViewItem sits at the top
                                    // level, so it is removed from this tree's own Items.
                                    this.Items.Remove(tviItem);
                                }
                                // A non-folder target means "place after TVI under the same
                                // parent". A top-level target inserts into this tree's own Items.
                                if (TVI.Parent is WPFTreeView)
                                {
                                    // The index of TVI is recomputed on every pass because
                                    // removing an earlier sibling can shift it. Example: with TVI
                                    // at index 3 and j = 1, the item goes to index 5.
                                    int indexDest = this.Items.IndexOf(TVI) + 1;
                                    this.Items.Insert(indexDest + j, tviItem);
                                    ++j;
                                }
                                else if (TVI.Parent is WPFTreeViewItem)
                                {
                                    // A nested target receives its new siblings in its parent's
                                    // Items, right after the target.
                                    WPFTreeViewItem wpfParentTVI = TVI.Parent as WPFTreeViewItem;
                                    if (wpfParentTVI != null)
                                    {
                                        // The target's index is read again on each pass, as at the
                                        // top level, because removing a sibling from the same
                                        // parent can shift it.
                                        int indexDest = wpfParentTVI.Items.IndexOf(TVI) + 1;
                                        wpfParentTVI.Items.Insert(indexDest + j, tviItem);
                                        ++j;
                                    }
                                }

                                // Each moved item is deselected after it is placed, so dragging
                                // the whole selection leaves none of the moved items in
                                // SelectedTVItems.
                                Deselect(tviItem);
                                // This call is identical to the one in the folder branch, so any
                                // difference in where the model places the item comes from the
                                // target node itself.
                                ProjectExplorerCommands.DropNodeOn(ProjectExplorerInquirer.GetActiveStructureName(), this.TVType, tviItem.TVIName, TVI.TVIName, true);
                                if (TreeViewType.kLevel == this.TVType)
                                {
                                    ProjectExplorerCommands.DropNodeOn(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kWorkPlane, tviItem.TVIName, TVI.TVIName, true);
                                    bRefreshWPTree = true;
                                }
                            }
                        }

                        // Rebuilds this tree from the model, so the final layout matches the model
                        // and not the manual inserts above.
                        this.Refresh();
                        // The work-plane tree is refreshed only when a level moved and that tree
                        // exists.
                        if (bRefreshWPTree && Utils.GetTree(TreeViewType.kWorkPlane) != null)
                        {
                            Utils.GetTree(TreeViewType.kWorkPlane).Refresh();
                        }
                    }
                }
            }
            catch (Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
            LocalTransactionManager.EndSafeCode();
            // Handled is set outside the try, so the default TreeView drop handling never runs,
            // not even after a failure.
            e.Handled = true;
        }

        /// <summary>
        /// Works in place on the list it is given, and both callers pass copies. Example: for [C,
        /// F, G] with C a child of F, the first pass removes C and steps the index back to 0, where
        /// F now sits. F and G are then kept, giving [F, G].
        /// </summary>
        private void FilterItemsForDrop(ArrayList items, bool bDeselectRemovedItems)
        {
            // Removes any item whose ancestor is also being dragged, because moving the ancestor
            // already carries the descendant with it. Example: dragging a folder F together with
            // its child C leaves only F.
            for (int i = 0; i < items.Count; ++i)
            {
                // Each pair is tested in both directions, so the result does not depend on whether
                // the ancestor or the descendant comes first in the list.
                for (int j = i + 1; j < items.Count; ++j)
                {
                    // IsParentNode(a, b) is true when b is an ancestor of a. Here items[j]
                    // contains items[i], so items[i] is dropped.
                    if (IsParentNode(items[i] as TreeViewItem, items[j] as TreeViewItem))
                    {
                        // Only the real drop deselects the removed items. During drag-over,
                        // selection must stay as it is, because DragOver fires many times while
                        // hovering.
                        if (bDeselectRemovedItems)
                            this.Deselect(items[i] as WPFTreeViewItem);
                        // After RemoveAt(i), --i followed by break and the outer ++i brings the
                        // loop back to the same index, which now holds the next item. That item is
                        // then rechecked against all later items.
                        items.RemoveAt(i);
                        --i;
                        break;
                    }

                    // This is the reverse case: items[i] contains items[j], so items[j] is
                    // dropped.
                    if (IsParentNode(items[j] as TreeViewItem, items[i] as TreeViewItem))
                    {
                        if (bDeselectRemovedItems)
                            this.Deselect(items[j] as WPFTreeViewItem);
                        items.RemoveAt(j);
                        // i is stepped back here too, so items[i] is compared again against the
                        // shortened list from the start of its inner loop.
                        --i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stamps each dragged item's Tag with its position in the full pre-order list, folders
        /// included. The comparer then sorts by that position. Any failure leaves the list in its
        /// original order.
        /// </summary>
        private void SortItemsForDrop(ArrayList items)
        {
            try
            {
                // The flat list is in pre-order, so positions follow the visual order from top to
                // bottom. Example: for A, folder F holding B and C, then D, the positions are A 0,
                // F 1, B 2, C 3, D 4. Dragging D and B stamps 4 and 2 and sorts them to [D, B].
                List<WPFTreeViewItem> wpfTVItems = GetAllItems(true);
                for (int j = 0; j < items.Count; ++j)
                {
                    // An item that is no longer in this tree gets -1 from IndexOf and therefore
                    // sorts last.
                    WPFTreeViewItem wpfTVItem = items[j] as WPFTreeViewItem;
                    // Tag is overwritten here, so any earlier Tag value on a tree item does not
                    // survive a drop.
                    if (wpfTVItem != null)
                        wpfTVItem.Tag = wpfTVItems.IndexOf(items[j] as WPFTreeViewItem);
                }

                IComparer wpfTreeViewItemComparer = new myWPFTreeViewItemComparer();
                // ArrayList.Sort reorders the caller's list itself, which is the list Drop then
                // iterates.
                items.Sort(wpfTreeViewItemComparer);
            }
            catch (Exception)
            {
            }
        }

        // check if the items dragged could be sent to the specified destination
        // conditions :
        //      - destination cannot be an item dragged, or a child of one item dragged 
        //      - items cannot be dragged into another tree view
        private bool IsDropPossible(ArrayList items, WPFTreeViewItem tviDest)
        {
            // Returns true only if every item passes. A null entry, the target itself, an ancestor
            // of the target, or an item from another tree rejects the whole drop.
            bool bRet = true;
            // allLevels is filled only for the work-plane tree. The level test in the loop checks
            // the same tree type first, so the null value is never read.
            List<String> allLevels = null;
            // The begin and end calls stay paired on every path, because the loop only uses break
            // and never returns early.
            LocalTransactionManager.BeginSafeCode();
            // The bracket covers the level-name query and the group-parent lookups made inside the
            // loop.
            if (TreeViewType.kWorkPlane == this.TVType)
            {
                // Work-plane trees also show level entries. Those names are fetched once, so
                // levels can be refused as drag sources.
                allLevels = ProjectExplorerInquirer.GetAllItems(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kLevel);
            }
            foreach (WPFTreeViewItem tviItem in items)
            {
                // A target of type kGroups is refused when it shares a parent node with a dragged
                // item. A null item is refused below.
                if (tviItem != null && tviDest.TVIType == TreeViewItemType.kGroups)
                {
                    // Both parents are looked up by name in the group tree of the active
                    // structure, whatever type this tree has.
                    BuildingStructureTreeObjectData tvParent = ProjectExplorerInquirer.GetTreeParentNode(ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kGroup), tviDest.TVIName);
                    BuildingStructureTreeObjectData tvParentTviItem = ProjectExplorerInquirer.GetTreeParentNode(ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kGroup), tviItem.TVIName);
                    // The parents are compared with ==. Two lookups that return the same value,
                    // including both finding nothing, count as a shared parent and refuse the
                    // drop.
                    if (tvParent == tvParentTviItem)
                    {
                        bRet = false;
                        break;
                    }
                }

                // Folder and leaf targets are judged by the same rules here. Only Drop treats them
                // differently when placing the items.
                if (tviItem != null)
                {
                    // IsParentNode(tviDest, tviItem) is true when the dragged item contains the
                    // target. Dropping a node into its own subtree is refused.
                    if ((tviDest == tviItem)
                        || this.IsParentNode(tviDest, tviItem)
                        || GetParentTreeView(tviItem) != this)
                    {
                        // One failing item rejects the whole drop, and Drop checks this before
                        // moving anything, so a mixed payload is never partly moved.
                        bRet = false;
                        break;
                    }
                    // Level entries shown in the work-plane tree cannot be moved from here.
                    if (TreeViewType.kWorkPlane == this.TVType && allLevels.Contains(tviItem.TVIName))
                    {
                        // Contains compares names exactly, so a work plane that shares its name
                        // with a level is refused as well.
                        bRet = false;
                        break;
                    }
                }
                else
                {
                    bRet = false;
                    break;
                }
            }
            LocalTransactionManager.EndSafeCode();
            return bRet;
        }

        //check if the tvi has a parent node tviParent
        private bool IsParentNode(TreeViewItem tvi, TreeViewItem tviParent)
        {
            // Walks up from tvi's parent through TreeViewItem parents only, and stops at the
            // TreeView, which is not a TreeViewItem. tvi itself is not counted, so IsParentNode(x,
            // x) is false. Example: for A > B > C, IsParentNode(C, A) visits B, then A, and
            // returns true. tvi must not be null.
            bool bFound = false;
            TreeViewItem tviTest = tvi.Parent as TreeViewItem;
            while (tviTest != null)
            {
                if (tviTest == tviParent)
                {
                    bFound = true;
                    break;
                }

                tviTest = tviTest.Parent as TreeViewItem;
            }

            return bFound;
        }

        /// <summary>
        /// Returns the TreeView that owns tvi, or null when tvi is detached.
        /// </summary>
        private TreeView GetParentTreeView(TreeViewItem tvi)
        {
            TreeView ret = null;

            // A top-level item has the TreeView itself as Parent, so the loop ends on its first
            // test.
            DependencyObject tviTest = tvi.Parent as DependencyObject;
            while (tviTest != null)
            {
                if (tviTest is TreeView)
                {
                    ret = tviTest as TreeView;
                    break;
                }
                // Each step assumes the current node is a TreeViewItem. Between an item and its
                // TreeView there must be only TreeViewItem levels for the walk to reach the tree.
                tviTest = (tviTest as TreeViewItem).Parent as DependencyObject;
            }

            return ret;
        }

        // check the type of the control "ctrl" it received as parameter and based on that obtain the TreeViewItem that it belongs
        private WPFTreeViewItem GetTVIfromDependencyObject(DependencyObject ctrl)
        {
            // Only three shapes are recognised: the name TextBlock inside an item's header
            // StackPanel, the icon Image inside that panel, or the item itself. Anything else,
            // such as the expander toggle or the tree background, gives null.
            WPFTreeViewItem TVI = null;
            try
            {
                StackPanel sp = null;
                if (ctrl is TextBlock) // the user clicks on the text
                {
                    TextBlock tb = ctrl as TextBlock;
                    if (tb != null)
                    {
                        // A TextBlock whose parent is not a StackPanel leaves sp null, so the
                        // result stays null.
                        sp = tb.Parent as StackPanel;
                    }
                }
                else if (ctrl is Image) // the user clicks on the icon
                {
                    Image it = ctrl as Image;
                    if (it != null)
                    {
                        sp = it.Parent as StackPanel;
                    }
                }
                else if (ctrl is WPFTreeViewItem) // the user clicks the item (it's an empty area)
                {
                    TVI = ctrl as WPFTreeViewItem;
                }

                if (sp != null)
                {
                    // A StackPanel used as Header has the item as its logical parent, which is how
                    // the item is reached from the header.
                    TVI = sp.Parent as WPFTreeViewItem;
                }
            }
            catch (Exception xcp)
            {
                // Errors are reported and the method still returns, with whatever was found so
                // far.
                ExceptionHandler.Handle(xcp);
            }

            return TVI;
        }
        #endregion

        #region Events

        // called when the user doubleclicks on an item -> activate
        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            try
            {
                // Uses the element under the mouse rather than e.Source, so the check below can
                // require the text specifically.
                DependencyObject ctrl = (e.MouseDevice as MouseDevice).Target as DependencyObject;
                // This override runs on the TreeView itself, so double clicks anywhere on the tree
                // reach it before the items see them.
                WPFTreeViewItem TVI = GetTVIfromDependencyObject(ctrl);

                // Only a double click on the name activates. A double click on the icon or the
                // expander does nothing. AcceptActiveItems is always true in this code.
                if (TVI != null && this.AcceptActiveItems && ctrl is TextBlock)
                {
                    // ActivateItem acts on TVType. It activates a structure or a level, turns on a
                    // model view, executes a query or toggles a group.
                    this.ActivateItem(TVI);
                }
            }
            catch (Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
            // Handled so the default double-click toggle of IsExpanded does not run as well.
            e.Handled = true;
        }

        private void WPFTreeView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Plain clicks clear the selection, toggle folders and time the slow double click for
        /// rename. Left-Ctrl clicks only change the selection.
        /// </summary>
        private void WPFTreeView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WPFTreeViewItem TVI = GetTVIfromDependencyObject(e.Source as DependencyObject);
                // A click that does not land on an item returns before e.Handled is set, so that
                // event keeps bubbling.
                if (TVI == null) return;

                // Without Ctrl, a click clears the multi-selection and acts on one item. With left
                // Ctrl, it only toggles that item in or out of the selection.
                if (!this.CtrlPressed)
                {
                    // The selection is copied first because Deselect removes entries from
                    // SelectedTVItems. Removing them while iterating that list directly would
                    // throw.
                    List<TreeViewItem> TVsToRemove = new List<TreeViewItem>();
                    foreach (TreeViewItem TVtoRemove in this.SelectedTVItems)
                    {
                        TVsToRemove.Add(TVtoRemove);
                    }

                    foreach (WPFTreeViewItem item in TVsToRemove)
                    {
                        // Each Deselect clears kSelected on the item and removes it from
                        // SelectedTVItems.
                        this.Deselect(item);
                    }

                    // Folders open and close on a single plain click, not only through the
                    // expander.
                    if (TVI.HasStatus(TreeViewItemStatus.kFolder))
                    {
                        // An empty folder is forced closed instead of toggled, so it never shows
                        // an open state with nothing under it.
                        if (TVI.Items.Count == 0)
                        {
                            TVI.IsExpanded = false;
                        }
                        else
                        {
                            // A folder with children flips between open and closed on each plain
                            // click.
                            TVI.IsExpanded = !TVI.IsExpanded;
                        }
                    }

                    // Only a click on the name text takes part in the rename timing. e.Source is
                    // the TextBlock when the click lands on the text.
                    if (e.Source is TextBlock)
                    {
                        // A second click on the same item's text, between 500 and 1000 ms after
                        // the stored click, starts an inline rename. Example: clicks at t = 0 and
                        // t = 700 ms rename. At t = 300 ms no rename starts and the timer restarts
                        // from the new click.
                        DateTime currentClick = DateTime.Now;
                        if (this.MomentOfLastClick != DateTime.MinValue)
                        {
                            TimeSpan ts = currentClick - this.MomentOfLastClick;
                            if (ts.TotalMilliseconds > 500 && ts.TotalMilliseconds < 1000) // rename after this delay after the first click
                            {
                                // MomentOfLastClick is not updated when a rename starts, and it is
                                // not reset either. The timing is measured from the first click.
                                if (this.LastClickedItem != null && this.LastClickedItem == TVI)
                                {
                                    // Rename needs the panel for this tree type to be checked out.
                                    // Structure trees never match, so they are never renamed this
                                    // way.
                                    if ((TreeViewType.kLevel == this.TVType && this.StructuresControlParent.IsLevelsPanelCheckedOut)
                                        || (TreeViewType.kModelView == this.TVType && this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                                        || (TreeViewType.kWorkPlane == this.TVType && this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                                        || (TreeViewType.kGroup == this.TVType && this.StructuresControlParent.IsGroupsPanelCheckedOut)
                                        || (TreeViewType.kQuery == this.TVType && this.StructuresControlParent.IsQueriesPanelCheckedOut))
                                    {
                                        // The flag starts true. Every item in the other trees, and
                                        // any work-plane item that is neither a folder nor of type
                                        // kWorkPlane, is renamed once the panel check passes.
                                        bool bAllowRename = true;
                                        if (TreeViewType.kWorkPlane == this.TVType)
                                        {
                                            // In the work-plane tree, folders mirrored from the
                                            // level tree cannot be renamed here.
                                            if (TVI.HasStatus(TreeViewItemStatus.kFolder))
                                            {
                                                // Folder names of the level tree are matched
                                                // exactly. A work-plane folder that shares its name
                                                // with a level folder is refused too.
                                                List<string> levelFolders = ProjectExplorerInquirer.GetFolders(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kLevel);
                                                bAllowRename = !levelFolders.Contains(TVI.TVIName);
                                            }
                                            else if (TVI.TVIType == TreeViewItemType.kWorkPlane)
                                            {
                                                // The test runs the opposite way to the folder test:
                                                // a work plane may be renamed only when it is in the
                                                // user list.
                                                List<string> userWorkPlanesNames = ProjectExplorerInquirer.GetUserWorkPlanesNames(ProjectExplorerInquirer.GetActiveStructureName());
                                                bAllowRename = userWorkPlanesNames.Contains(TVI.TVIName);
                                            }
                                        }

                                        // StartRenamingTreeViewItem swaps the name for an edit box
                                        // and sets EditingTVI, which also blocks drags until the
                                        // rename is sent.
                                        if (bAllowRename)
                                            this.StartRenamingTreeViewItem(TVI);
                                    }
                                }
                                else this.MomentOfLastClick = currentClick;
                            }
                            else this.MomentOfLastClick = currentClick;
                        }
                        else this.MomentOfLastClick = currentClick;

                        // LastClickedItem is updated after every click on a name, whether or not a
                        // rename started.
                        this.LastClickedItem = TVI;
                    }
                    else
                    {
                        // A click outside the text breaks the slow-double-click sequence.
                        this.LastClickedItem = null;
                    }
                }
                else
                {
                    // ChangeSelectedState adds the item, marked kSelected, or removes it, matching
                    // by reference. A Ctrl click never expands, collapses or renames.
                    ChangeSelectedState(TVI);
                }
            }
            catch (Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }

            // Clicks on items are marked handled, including Ctrl clicks and clicks that failed
            // inside the try.
            e.Handled = true;
        }

        /// <summary>
        /// The built-in TreeView selection is cancelled right away. Selection in this control is
        /// kept only in SelectedTVItems and the kSelected status.
        /// </summary>
        private void MyTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // base.SelectedItem is read rather than e.NewValue. It is null on the nested call
                // that clearing IsSelected below causes.
                if (base.SelectedItem == null) return;

                // Items are TreeViewItem objects, so SelectedItem is normally the item itself. Any
                // other object ends the handler.
                TreeViewItem tvi = base.SelectedItem as TreeViewItem;
                if (tvi == null) return;

                // LastSelectedItem becomes null when the item is a plain TreeViewItem rather than
                // a WPFTreeViewItem.
                this.LastSelectedItem = tvi as WPFTreeViewItem;
                // Clearing IsSelected raises SelectedItemChanged again with SelectedItem null. The
                // first check in this handler makes that nested call return at once.
                tvi.IsSelected = false;
                // Focus moves to the item so keyboard input still follows the item the user
                // clicked.
                tvi.Focus();
            }
            catch (Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        private void WPFTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // The structures control takes precedence. The work-planes control is looked at
                // only when no structures control is current.
                bool bIsWindowDisabled = false;
                // When the hosting panel is disabled, no menu is shown. The structures control is
                // checked first if it exists.
                if (null != Utils.CurrentStructuresControl)
                {
                    bIsWindowDisabled = !Utils.CurrentStructuresControl.IsEnabled;
                }
                else if (null != Utils.CurrentWorkPlanesControl)
                {
                    bIsWindowDisabled = !Utils.CurrentWorkPlanesControl.IsEnabled;
                }

                if (bIsWindowDisabled)
                {
                    // With ContextMenu null and the event left unhandled, no menu opens.
                    ContextMenu = null;
                }
                else
                {
                    // A right click on an item's text, icon or body builds that item's menu. Other
                    // parts of an item, such as the expander, fall through to the branches below.
                    WPFTreeViewItem tvItem = GetTVIfromDependencyObject(e.Source as DependencyObject);
                    if (tvItem != null)
                    {
                        this.ContextMenu = this.CreateItemContextMenu(tvItem);
                        // The menu is opened by hand and the event marked handled. Handling
                        // ContextMenuOpening stops WPF from opening the menu itself, so the new
                        // menu appears exactly once.
                        this.ContextMenu.IsOpen = true;
                        e.Handled = true;
                    }
                    else if (e.Source == this)
                    {
                        this.ContextMenu = this.CreateFolderContextMenu();
                        this.ContextMenu.IsOpen = true;
                        e.Handled = true;
                    }
                    else
                    {
                        // Right clicks on any other element clear the menu, so nothing is shown.
                        this.ContextMenu = null;
                    }
                }
            }
            catch (Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }
        #endregion

        #region ContextMenu

        // create the context menu for the empty area of the tree
        private ContextMenu CreateFolderContextMenu()
        {
            // Builds the menu for empty tree area. No entry gets a Tag, so the create handlers
            // take their null-Tag branch and create the new folder, query, group or work plane at
            // the root.
            ContextMenu cm = new();
            // Each entry's enabled state comes from the panel check-out flag that the parent
            // control for this tree type reports.
            LocalTransactionManager.BeginSafeCode();
            switch (this.TVType)
            {
                case TreeViewType.kModelView:
                    {
                        MenuItem mnuItem = new();
                        // Every header combines a prompt text with an image resource name through
                        // Utils.CreateStackPanelWithImageAndText.
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                        mnuItem.Click += ContextMenu_CreateFolder;
                        if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);

                        MenuItem mnuCreateModelView = new();
                        mnuCreateModelView.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateModelView, "Create model view"), "Add", this);
                        mnuCreateModelView.Click += ContextMenu_CreateModelView;
                        // Create model view is left enabled even when the panel is not checked
                        // out.
                        cm.Items.Add(mnuCreateModelView);
                    }
                    break;

                case TreeViewType.kQuery:
                    {
                        MenuItem mnuItem = new();
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateQuery, "Create query"), "CreateFolder", this);
                        // Create query and Create folder in the query tree share the queries panel
                        // flag.
                        mnuItem.Click += ContextMenu_CreateQuery;
                        if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);

                        mnuItem = new();
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                        mnuItem.Click += ContextMenu_CreateFolder;
                        if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);
                    }
                    break;

                case TreeViewType.kLevel:
                    {
                        // The level tree's empty-area menu offers only Create folder. New levels
                        // are created from a level's own menu, above or below it.
                        MenuItem mnuItem = new();
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                        mnuItem.Click += ContextMenu_CreateFolder;
                        if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);
                    }
                    break;

                case TreeViewType.kGroup:
                    {
                        MenuItem mnuItem = new();
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateNewGroup, "Create group"), "CreateNewGroupContextMenu", this);
                        // Create group, Create folder and Show all elements all depend on the
                        // groups panel being checked out.
                        mnuItem.Click += ContextMenu_CreateGroup;
                        if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);

                        mnuItem = new();
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                        mnuItem.Click += ContextMenu_CreateFolder;
                        if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);

                        mnuItem = new();
                        // Show all elements makes every group visible.
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringShowAllElements, "Show all elements"), "CreateFolder", this);
                        mnuItem.Click += ContextMenu_ShowAllElements;
                        if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);
                    }
                    break;

                case TreeViewType.kWorkPlane:
                    {
                        // The work-plane case reads WorkPlanesControlParent, which must be set for
                        // that tree. Every other case reads StructuresControlParent.
                        MenuItem mnuItem = new();
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                        mnuItem.Click += ContextMenu_CreateFolder;
                        if (!this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);

                        mnuItem = new();
                        mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateWorkPlane, "Create work plane"), "CreateWorkPlane", this);
                        // With no Tag, the click handler calls CreateUserWorkPlane with null.
                        mnuItem.Click += ContextMenu_CreateWorkPlane;
                        if (!this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                        {
                            mnuItem.IsEnabled = false;
                        }

                        cm.Items.Add(mnuItem);
                    }
                    break;
            }

            LocalTransactionManager.EndSafeCode();
            return cm;
        }

        // create the context menu for the treeview item
        private ContextMenu CreateItemContextMenu(WPFTreeViewItem item)
        {
            // Builds the menu for one item. Every entry carries the item's name in Tag, and the
            // click handlers read it back. An entry whose check-out rule fails is disabled rather
            // than left out, so the layout stays fixed for a given tree type and kind of item.
            ContextMenu cm = new();
            // The bracket covers all the inquirer queries made while the entries are built.
            LocalTransactionManager.BeginSafeCode();
            switch (this.TVType)
            {
                case TreeViewType.kStructure:
                    {
                        // Structure check-out is queried with an empty structure name.
                        bool isPanelCheckedOut = ProjectExplorerInquirer.IsPanelCheckedOut("", TreeViewItemType.kStructure);
                        // The structure's own check-out is queried by its name, with the same
                        // empty structure name.
                        bool isStructureCheckedOut = ProjectExplorerInquirer.IsItemCheckedOut("", item.TVIName, TreeViewItemType.kStructure);

                        MenuItem mnuAdd = new();
                        mnuAdd.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringAdd, "Add"), "Add", this);
                        // The Tag is set, but ContextMenu_Add calls AddStructure without any name.
                        mnuAdd.Click += ContextMenu_Add;
                        mnuAdd.Tag = item.TVIName;
                        // Add needs only the structures panel to be checked out.
                        mnuAdd.IsEnabled = isPanelCheckedOut;

                        cm.Items.Add(mnuAdd);

                        MenuItem mnuErase = new();
                        mnuErase.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "Remove", this);
                        mnuErase.Click += ContextMenu_Delete;
                        // Erase is disabled when fewer than two non-folder structures exist, so
                        // the last structure cannot be erased. It also needs the structure itself
                        // to be checked out.
                        if (this.GetAllItems(false).Count < 2 || !isStructureCheckedOut)
                        {
                            mnuErase.IsEnabled = false;
                        }

                        mnuErase.Tag = item.TVIName;

                        cm.Items.Add(mnuErase);
                    }
                    break;

                case TreeViewType.kModelView:
                    {
                        // With a multi-selection in place, only the bulk actions are offered,
                        // whichever item was right-clicked.
                        if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 0)
                        {
                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOn, "Turn on"), "ViewOn", this);
                            mnuItem.Click += ContextMenu_TurnItemsOn;
                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            // The bulk entries still carry the right-clicked name in Tag.
                            // TurnItemsOnOff ignores that name when more than one item is
                            // selected.
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOff, "Turn off"), "ViewOff", this);
                            mnuItem.Click += ContextMenu_TurnItemsOff;
                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "Remove", this);
                            mnuItem.Click += ContextMenu_Delete;
                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            else
                            {
                                // The folder status is queried only when the panel is checked out,
                                // because otherwise the entry is already disabled.
                                FolderCheckOutStatus status = ProjectExplorerInquirer.GetFolderCheckOutStatus(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TVType);
                                // Erase is allowed only when the folder status is kAllCheckedOut
                                // or kNotConnected. A mixed or unchecked-out folder blocks it.
                                if (FolderCheckOutStatus.kAllCheckedOut != status && FolderCheckOutStatus.kNotConnected != status)
                                {
                                    mnuItem.IsEnabled = false;
                                }
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                        else if (item.HasStatus(TreeViewItemStatus.kFolder))
                        {
                            // The folder status is read once and used by both the Erase entry and
                            // the Check out entry.
                            FolderCheckOutStatus status = ProjectExplorerInquirer.GetFolderCheckOutStatus(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TVType);

                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                            mnuItem.Click += ContextMenu_CreateFolder;

                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            // The folder's name in Tag makes ContextMenu_CreateFolder create the
                            // new folder inside this folder.
                            mnuItem.Tag = item.TVIName;

                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOn, "Turn on"), "ViewOn", this);
                            // Turn on and Turn off for a folder switch every non-folder item below
                            // it, at any depth.
                            mnuItem.Click += ContextMenu_TurnFolderOn;

                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOff, "Turn off"), "ViewOff", this);
                            mnuItem.Click += ContextMenu_TurnFolderOff;

                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "EraseFolder", this);
                            mnuItem.Click += ContextMenu_Delete;

                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            else//panel checked out
                            {
                                // For folder erase, only kNoneCheckedOut and kSomeCheckedOut
                                // disable the entry. Any other status leaves it enabled while the
                                // panel is checked out.
                                if (FolderCheckOutStatus.kNoneCheckedOut == status || FolderCheckOutStatus.kSomeCheckedOut == status)
                                {
                                    mnuItem.IsEnabled = false;
                                }
                            }


                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOutFolderContents, "Check out"), "CheckOutFolderContents", this);
                            mnuItem.Click += ContextMenu_CheckOutFolderContents;
                            // The folder check-out entry ignores the panel flag and depends only
                            // on the folder status.
                            mnuItem.Tag = item.TVIName;
                            // Folder check-out is offered only when there is something left to
                            // check out, which excludes kAllCheckedOut and kNotConnected.
                            if (FolderCheckOutStatus.kAllCheckedOut == status || FolderCheckOutStatus.kNotConnected == status)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            // Folder properties go through ContextMenu_FolderProperties, which
                            // passes this tree's type to the parent's ShowFolderProperties.
                            mnuItem.Click += ContextMenu_FolderProperties;
                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                        else
                        {
                            // The structure tree's active item name is passed as the structure
                            // name here, while other branches ask ProjectExplorerInquirer for the
                            // active structure name.
                            bool bIsItemCheckedOut = ProjectExplorerInquirer.IsItemCheckedOut(this.StructuresControlParent.treeViewStructure.ActiveItemName, item.TVIName, TreeViewItemType.kModelView);
                            bool bIsItemPartiallyCheckedOut = ProjectExplorerInquirer.IsItemPartiallyCheckedOut(this.StructuresControlParent.treeViewStructure.ActiveItemName, item.TVIName, TreeViewItemType.kModelView);

                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOn, "Turn on"), "ViewOn", this);
                            // Single-item Turn on uses the same handler as the bulk entry. With at
                            // most one item selected, TurnItemsOnOff acts on the name in Tag.
                            mnuItem.Click += ContextMenu_TurnItemsOn;

                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOff, "Turn off"), "ViewOff", this);
                            mnuItem.Click += ContextMenu_TurnItemsOff;

                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "Remove", this);
                            mnuItem.Click += ContextMenu_Delete;
                            // Erasing a single model view needs both the panel and the item itself
                            // to be checked out.
                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut || !bIsItemCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringRename, "Rename"), "Rename", this);
                            mnuItem.Click += ContextMenu_Rename;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOut, "Check-Out"), "CheckOutLevel", this);
                            mnuItem.Click += ContextMenu_CheckOut;
                            // Check-Out is disabled only once the item is fully checked out. A
                            // partial check-out can therefore still be raised to a full one.
                            if (bIsItemCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringPartialCheckOut, "Partial Check-Out"), "PartiallyCheckOutLevel", this);
                            mnuItem.Click += ContextMenu_PartiallyCheckOut;
                            // Partial check-out is disabled once either a full or a partial
                            // check-out exists.
                            if (bIsItemCheckedOut || bIsItemPartiallyCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            // Properties of a single model view depend only on the panel flag, not
                            // on the item's own check-out.
                            mnuItem.Click += ContextMenu_Properties;
                            if (!this.StructuresControlParent.IsModelViewsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                    }
                    break;

                case TreeViewType.kLevel:
                    {
                        // The same three-way split as the model-view tree: any selection gives the
                        // bulk entries, otherwise the folder menu or the single-level menu.
                        if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 0)
                        {
                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOn, "Turn on"), "ViewOn", this);
                            mnuItem.Click += ContextMenu_TurnItemsOn;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOff, "Turn off"), "ViewOff", this);
                            mnuItem.Click += ContextMenu_TurnItemsOff;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "Remove", this);
                            mnuItem.Click += ContextMenu_Delete;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            else
                            {
                                // As in the model-view tree, the bulk Erase is gated by the folder
                                // status of the right-clicked item.
                                FolderCheckOutStatus status = ProjectExplorerInquirer.GetFolderCheckOutStatus(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TVType);
                                if (FolderCheckOutStatus.kAllCheckedOut != status && FolderCheckOutStatus.kNotConnected != status)
                                {
                                    mnuItem.IsEnabled = false;
                                }
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                        else if (item.HasStatus(TreeViewItemStatus.kFolder))
                        {
                            // Level folders get the same six entries as model-view folders, gated
                            // by the levels panel flag instead.
                            FolderCheckOutStatus status = ProjectExplorerInquirer.GetFolderCheckOutStatus(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TVType);

                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                            mnuItem.Click += ContextMenu_CreateFolder;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOn, "Turn on"), "ViewOn", this);
                            mnuItem.Click += ContextMenu_TurnFolderOn;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOff, "Turn off"), "ViewOff", this);
                            mnuItem.Click += ContextMenu_TurnFolderOff;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "EraseFolder", this);
                            mnuItem.Click += ContextMenu_Delete;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            else//panel checked out
                            {
                                if (FolderCheckOutStatus.kNoneCheckedOut == status || FolderCheckOutStatus.kSomeCheckedOut == status)
                                {
                                    mnuItem.IsEnabled = false;
                                }
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOutFolderContents, "Check out"), "CheckOutFolderContents", this);
                            mnuItem.Click += ContextMenu_CheckOutFolderContents;
                            mnuItem.Tag = item.TVIName;
                            if (FolderCheckOutStatus.kAllCheckedOut == status || FolderCheckOutStatus.kNotConnected == status)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            mnuItem.Click += ContextMenu_FolderProperties;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                        else
                        {
                            // Full and partial check-out are queried once and reused by most of
                            // the entries below.
                            bool bIsItemCheckedOut = ProjectExplorerInquirer.IsItemCheckedOut(this.StructuresControlParent.treeViewStructure.ActiveItemName, item.TVIName, TreeViewItemType.kLevel);
                            bool bIsItemPartiallyCheckedOut = ProjectExplorerInquirer.IsItemPartiallyCheckedOut(this.StructuresControlParent.treeViewStructure.ActiveItemName, item.TVIName, TreeViewItemType.kLevel);

                            MenuItem mnuItem = new();
                            // Activate is shown in bold. A double click on the name runs the same
                            // activation through ActivateItem.
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringActivateLevel, "Activate"), "ActivateLevel", this);
                            mnuItem.Click += ContextMenu_ActivateItem;
                            mnuItem.Tag = item.TVIName;
                            mnuItem.FontWeight = FontWeights.Bold;
                            // Activate needs at least a partial check-out, and an item that is not
                            // already active. Deactivate, below, is the mirror: it needs the item
                            // to be active.
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut) || item.HasStatus(TreeViewItemStatus.kActive))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringDeactivateLevel, "Deactivate"), "DeactivateLevel", this);
                            mnuItem.Click += ContextMenu_DeactivateLevel;
                            mnuItem.Tag = item.TVIName;
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut) || !item.HasStatus(TreeViewItemStatus.kActive))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            // Separators split the level menu into activation, level creation and
                            // copying, model-view box, editing and check-out groups.
                            cm.Items.Add(new Separator());

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateLevel, "Create level above"), "CreateLevelAboveContextMenu", this);
                            mnuItem.Click += ContextMenu_CreateLevelAbove;
                            // A base level cannot get a new level above it, and a level that has a
                            // base level cannot get one below. The copy entries also need a full
                            // check-out.
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut || (ProjectExplorerInquirer.LevelIsABaseLevel(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName)))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateLevelBelow, "Create level below"), "CreateLevelBelowContextMenu", this);
                            mnuItem.Click += ContextMenu_CreateLevelBelow;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut || (ProjectExplorerInquirer.LevelHasABaseLevel(this.StructuresControlParent.treeViewStructure.ActiveItemName, item.TVIName)))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCopyLevelAbove, "Copy level above"), "CopyLevelAboveContextMenu", this);
                            mnuItem.Click += ContextMenu_CopyLevelAbove;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut || (ProjectExplorerInquirer.LevelIsABaseLevel(this.StructuresControlParent.treeViewStructure.ActiveItemName, item.TVIName)) || (!bIsItemCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCopyLevelBelow, "Copy level below"), "CopyLevelBelowContextMenu", this);
                            mnuItem.Click += ContextMenu_CopyLevelBelow;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut || (ProjectExplorerInquirer.LevelHasABaseLevel(this.StructuresControlParent.treeViewStructure.ActiveItemName, item.TVIName)) || (!bIsItemCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            cm.Items.Add(new Separator());

                            // Visibility is 1 when the box is shown and 0 when it is hidden. If
                            // the level has no model view, it counts as 0. Any other value leaves
                            // both Show and Hide enabled.
                            int currentVisibility = 0;
                            // GetLevelObject has to return an object, because its ModelView is
                            // read directly. Only ModelView itself may be null.
                            LevelObject lo = ProjectExplorerInquirer.GetLevelObject(this.StructuresControlParent.treeViewStructure.ActiveItemName, item.TVIName);
                            if (null != lo.ModelView)
                            {
                                // Example: a level whose box visibility is 1 gets Show disabled
                                // and Hide enabled, and with 0 it is the other way round.
                                currentVisibility = lo.ModelView.ModelViewBoxVisibility;
                            }

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringShowModelViewBox, "Show model view box"), "ActivateLevel", this);
                            mnuItem.Click += ContextMenu_ShowModelViewBox;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut || currentVisibility == 1)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringHideModelViewBox, "Hide model view box"), "DeactivateLevel", this);
                            mnuItem.Click += ContextMenu_HideModelViewBox;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut || currentVisibility == 0)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            cm.Items.Add(new Separator());

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "Remove", this);
                            mnuItem.Click += ContextMenu_Delete;
                            // Erasing a single level needs the levels panel and a full check-out
                            // of the level. A partial check-out is not enough.
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut || (!bIsItemCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringRename, "Rename"), "Rename", this);
                            // Rename needs only the levels panel, not a check-out of the level
                            // itself.
                            mnuItem.Click += ContextMenu_Rename;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringMarkElements, "Mark elements"), "MarkLevelElements", this);
                            // Mark and Select elements on a level are always enabled, whatever the
                            // check-out state.
                            mnuItem.Click += ContextMenu_MarkElements;
                            mnuItem.Tag = item.TVIName;

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringSelectElements, "Select elements"), "SelectLevelElements", this);
                            mnuItem.Click += ContextMenu_SelectElements;
                            mnuItem.Tag = item.TVIName;

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOut, "Check-Out"), "CheckOutLevel", this);
                            // Check-Out and Partial Check-Out follow the same rules here as in the
                            // model-view tree.
                            mnuItem.Click += ContextMenu_CheckOut;
                            if (bIsItemCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringPartialCheckOut, "Partial Check-Out"), "PartiallyCheckOutLevel", this);
                            mnuItem.Click += ContextMenu_PartiallyCheckOut;
                            if (bIsItemCheckedOut || bIsItemPartiallyCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            mnuItem.Click += ContextMenu_Properties;
                            if (!this.StructuresControlParent.IsLevelsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                    }
                    break;

                case TreeViewType.kGroup:
                    {
                        // Group folders get no Check out entry, unlike model-view, level and
                        // work-plane folders.
                        if (item.HasStatus(TreeViewItemStatus.kFolder))
                        {
                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateNewGroup, "Create group"), "CreateNewGroupContextMenu", this);
                            mnuItem.Click += ContextMenu_CreateGroup;
                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                            mnuItem.Click += ContextMenu_CreateFolder;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOn, "Turn on"), "ViewOn", this);
                            mnuItem.Click += ContextMenu_TurnFolderOn;
                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOff, "Turn off"), "ViewOff", this);
                            mnuItem.Click += ContextMenu_TurnFolderOff;
                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            // Deleting a group folder needs kAllCheckedOut or kNotConnected.
                            // Model-view and level folders block only on kNoneCheckedOut and
                            // kSomeCheckedOut.
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringDeleteFolder, "Delete folder"), "EraseFolder", this);
                            mnuItem.Click += ContextMenu_Delete;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            else
                            {
                                FolderCheckOutStatus status = ProjectExplorerInquirer.GetFolderCheckOutStatus(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TVType);
                                if (FolderCheckOutStatus.kAllCheckedOut != status && FolderCheckOutStatus.kNotConnected != status)
                                {
                                    mnuItem.IsEnabled = false;
                                }
                            }

                            cm.Items.Add(mnuItem);


                            mnuItem = new(); // show properties for groups
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            mnuItem.Click += ContextMenu_FolderProperties;

                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                        else
                        {
                            // The check-out queries use the item's own TVIType rather than a fixed
                            // item type.
                            bool bIsItemCheckedOut = ProjectExplorerInquirer.IsItemCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, item.TVIType);
                            bool bIsItemPartiallyCheckedOut = ProjectExplorerInquirer.IsItemPartiallyCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, item.TVIType);

                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringDeleteGroup, "Delete group"), "Remove", this);
                            mnuItem.Click += ContextMenu_Delete;
                            mnuItem.Tag = item.TVIName;
                            // Deleting a group needs the group, the groups panel and the group's
                            // content all to be checked out.
                            if ((!bIsItemCheckedOut) || !this.StructuresControlParent.IsGroupsPanelCheckedOut || !ProjectExplorerInquirer.IsGroupContentCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringAddElements, "Add elements"), "AddElements", this);
                            mnuItem.Click += ContextMenu_AddElements;
                            mnuItem.Tag = item.TVIName;
                            // Adding and removing elements need at least a partial check-out of
                            // the group. The groups panel flag is not consulted for these.
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringRemoveElements, "Remove elements"), "RemoveElements", this);
                            mnuItem.Click += ContextMenu_RemoveElements;
                            mnuItem.Tag = item.TVIName;
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringRename, "Rename"), "Rename", this);
                            mnuItem.Click += ContextMenu_Rename;
                            mnuItem.Tag = item.TVIName;
                            // Rename depends only on the groups panel flag.
                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringMarkElements, "Mark elements"), "MarkLevelElements", this);
                            mnuItem.Click += ContextMenu_MarkElements;
                            mnuItem.Tag = item.TVIName;
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringSelectElements, "Select elements"), "SelectLevelElements", this);
                            mnuItem.Click += ContextMenu_SelectElements;
                            mnuItem.Tag = item.TVIName;
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOthersOn, "Turn others on"), "ViewOn", this);
                            // Turn others on depends only on the groups panel flag, not on the
                            // group's own check-out.
                            mnuItem.Click += ContextMenu_TurnOthersOn;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOut, "Check-Out"), "CheckOutLevel", this);
                            mnuItem.Click += ContextMenu_CheckOut;
                            mnuItem.Tag = item.TVIName;
                            if (bIsItemCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringPartialCheckOut, "Partial Check-Out"), "PartiallyCheckOutLevel", this);
                            mnuItem.Click += ContextMenu_PartiallyCheckOut;
                            mnuItem.Tag = item.TVIName;
                            if (bIsItemCheckedOut || bIsItemPartiallyCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            mnuItem.Click += ContextMenu_Properties;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsGroupsPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);
                        }
                    }
                    break;

                case TreeViewType.kQuery:
                    {
                        // The query tree has no multi-selection menu. With items selected, a right
                        // click still shows the folder or single-query menu, but its Delete then
                        // acts on the whole selection.
                        if (item.HasStatus(TreeViewItemStatus.kFolder))
                        {
                            MenuItem mnuItem = new();
                            // The folder name in Tag makes ContextMenu_CreateQuery create the
                            // query inside this folder.
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateNewQuery, "Create query"), "CreateNewGroupContextMenu", this);
                            mnuItem.Click += ContextMenu_CreateQuery;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                            mnuItem.Click += ContextMenu_CreateFolder;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOn, "Turn on"), "ViewOn", this);
                            mnuItem.Click += ContextMenu_TurnFolderOn;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOff, "Turn off"), "ViewOff", this);
                            mnuItem.Click += ContextMenu_TurnFolderOff;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringDeleteFolder, "Delete folder"), "EraseFolder", this);
                            mnuItem.Click += ContextMenu_Delete;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            else
                            {
                                FolderCheckOutStatus status = ProjectExplorerInquirer.GetFolderCheckOutStatus(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TVType);
                                if (FolderCheckOutStatus.kAllCheckedOut != status && FolderCheckOutStatus.kNotConnected != status)
                                {
                                    mnuItem.IsEnabled = false;
                                }
                            }

                            cm.Items.Add(mnuItem);


                            mnuItem = new(); // show properties for queries
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            mnuItem.Click += ContextMenu_FolderProperties;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                        else
                        {
                            bool bIsItemCheckedOut = ProjectExplorerInquirer.IsItemCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, item.TVIType);
                            bool bIsItemPartiallyCheckedOut = ProjectExplorerInquirer.IsItemPartiallyCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, item.TVIType);

                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringExecuteQuery, "Execute"), "Execute", this);
                            // Execute calls ShowQueriesProperties with 1 as the third argument,
                            // the same call a double click on the query makes.
                            mnuItem.Click += ContextMenu_Execute;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringDeleteQuery, "Delete query"), "Remove", this);
                            mnuItem.Click += ContextMenu_Delete;
                            mnuItem.Tag = item.TVIName;
                            // Deleting a query depends only on the item check-out, not on the
                            // queries panel.
                            if (!bIsItemCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringRename, "Rename"), "Rename", this);
                            mnuItem.Click += ContextMenu_Rename;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOut, "Check-Out"), "CheckOutLevel", this);
                            mnuItem.Click += ContextMenu_CheckOut;
                            mnuItem.Tag = item.TVIName;
                            if (bIsItemCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringPartialCheckOut, "Partial Check-Out"), "PartiallyCheckOutLevel", this);
                            mnuItem.Click += ContextMenu_PartiallyCheckOut;
                            mnuItem.Tag = item.TVIName;
                            if (bIsItemCheckedOut || bIsItemPartiallyCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            mnuItem.Click += ContextMenu_Properties;
                            mnuItem.Tag = item.TVIName;
                            if (!this.StructuresControlParent.IsQueriesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);
                        }
                    }
                    break;

                case TreeViewType.kWorkPlane:
                    {
                        // Work-plane folders get the same entries as other folders plus Create
                        // work plane. For folders mirrored from the level tree, the flag below
                        // disables the structural entries.
                        if (item.HasStatus(TreeViewItemStatus.kFolder))
                        {
                            // Folders mirrored from the level tree appear in the work-plane tree.
                            // Create folder, Erase and Check out are disabled for them.
                            bool bIsLevelsFolder = ProjectExplorerInquirer.GetFolders(ProjectExplorerInquirer.GetActiveStructureName(), TreeViewType.kLevel).Contains(item.TVIName);

                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateFolder, "Create folder"), "CreateFolder", this);
                            mnuItem.Click += ContextMenu_CreateFolder;
                            mnuItem.Tag = item.TVIName;
                            if (bIsLevelsFolder || !this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOn, "Turn on"), "ViewOn", this);
                            mnuItem.Click += ContextMenu_TurnFolderOn;
                            if (!this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringTurnOff, "Turn off"), "ViewOff", this);
                            mnuItem.Click += ContextMenu_TurnFolderOff;
                            if (!this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "Remove", this);
                            mnuItem.Click += ContextMenu_Delete;
                            if (bIsLevelsFolder || !this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            else//panel checked out
                            {
                                FolderCheckOutStatus status = ProjectExplorerInquirer.GetFolderCheckOutStatus(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TVType);
                                if (bIsLevelsFolder || FolderCheckOutStatus.kAllCheckedOut != status && FolderCheckOutStatus.kNotConnected != status)
                                {
                                    mnuItem.IsEnabled = false;
                                }
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCreateWorkPlane, "Create work plane"), "CreateWorkPlane", this);
                            // The folder name in Tag is resolved to a node by
                            // ContextMenu_CreateWorkPlane, which passes that node's Name on.
                            mnuItem.Click += ContextMenu_CreateWorkPlane;
                            if (!this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOutFolderContents, "Check out"), "CheckOutFolderContents", this);
                            mnuItem.Click += ContextMenu_CheckOutFolderContents;
                            mnuItem.Tag = item.TVIName;
                            // This status is read on its own because the one in the Erase branch
                            // exists only while the panel is checked out, and Check out ignores
                            // the panel flag.
                            FolderCheckOutStatus folderStatus = ProjectExplorerInquirer.GetFolderCheckOutStatus(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TVType);
                            if (bIsLevelsFolder || FolderCheckOutStatus.kAllCheckedOut == folderStatus || FolderCheckOutStatus.kNotConnected == folderStatus)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            cm.Items.Add(mnuItem);

                            mnuItem = new MenuItem();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            mnuItem.Click += ContextMenu_FolderProperties;
                            if (!this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                        else
                        {
                            // Only user-created work planes can be renamed or erased here.
                            bool bIsUserWorkPlane = ProjectExplorerInquirer.GetUserWorkPlanesNames(ProjectExplorerInquirer.GetActiveStructureName()).Contains(item.TVIName);
                            bool bIsItemCheckedOut = ProjectExplorerInquirer.IsItemCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TreeViewItemType.kWorkPlane);
                            bool bIsItemPartiallyCheckedOut = ProjectExplorerInquirer.IsItemPartiallyCheckedOut(ProjectExplorerInquirer.GetActiveStructureName(), item.TVIName, TreeViewItemType.kWorkPlane);

                            MenuItem mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringRename, "Rename"), "Rename", this);
                            mnuItem.Click += ContextMenu_Rename;
                            mnuItem.Tag = item.TVIName;
                            // Rename needs a user work plane and the work-planes panel. Erase
                            // below instead needs a user work plane and a full check-out of the
                            // item.
                            if (!bIsUserWorkPlane || !this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringErase, "Erase"), "Remove", this);
                            mnuItem.Click += ContextMenu_Delete;
                            if (!bIsUserWorkPlane || !bIsItemCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            cm.Items.Add(new Separator());

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringWorkPlaneAttachElements, "Attach elements"), "WorkPlanesAttach", this);
                            // Attach elements shares ContextMenu_AddElements with groups, and the
                            // handler routes by TVType to the work-planes control.
                            mnuItem.Click += ContextMenu_AddElements;
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringWorkPlaneDetachElements, "Detach elements"), "WorkPlanesDetach", this);
                            mnuItem.Click += ContextMenu_RemoveElements;
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringMarkElements, "Mark elements"), "MarkLevelElements", this);
                            mnuItem.Click += ContextMenu_MarkElements;
                            mnuItem.Tag = item.TVIName;
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringMarkPoints, "Mark points"), "MarkWorkplanePoints", this);
                            // Mark points appears only in this work-plane menu and is gated like
                            // the other element entries.
                            mnuItem.Click += ContextMenu_MarkPoints;
                            mnuItem.Tag = item.TVIName;
                            if (!(bIsItemCheckedOut || bIsItemPartiallyCheckedOut))
                            {
                                mnuItem.IsEnabled = false;
                            }

                            cm.Items.Add(mnuItem);

                            cm.Items.Add(new Separator());

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringCheckOut, "Check out"), "CheckOutFolderContents", this);
                            mnuItem.Click += ContextMenu_CheckOut;
                            if (bIsItemCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringPartialCheckOut, "Partial Check-Out"), "PartiallyCheckOutLevel", this);
                            mnuItem.Click += ContextMenu_PartiallyCheckOut;
                            if (bIsItemCheckedOut || bIsItemPartiallyCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);

                            mnuItem = new();
                            mnuItem.Header = Utils.CreateStackPanelWithImageAndText(Utils.ReadPrompt(Strings.StringProperties, "Properties"), "Properties", this);
                            mnuItem.Click += ContextMenu_Properties;
                            if (!this.WorkPlanesControlParent.IsWorkPlanesPanelCheckedOut)
                            {
                                mnuItem.IsEnabled = false;
                            }
                            mnuItem.Tag = item.TVIName;
                            cm.Items.Add(mnuItem);
                        }
                    }
                    break;
            }

            LocalTransactionManager.EndSafeCode();
            return cm;
        }

        // activate the selected level
        private void ContextMenu_ActivateItem(object sender, RoutedEventArgs e)
        {
            // The level name comes from the entry's Tag. With no Tag or no parent control, the
            // click does nothing except being marked handled.
            MenuItem mnu = sender as MenuItem;
            // Activation also refreshes clipping through updateClips(1) inside its own safe-code
            // bracket.
            switch (this.TVType)
            {
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // ActivateLevel is called with true, as in ActivateItem.
                            // updateClips(1) then gets its own bracket, and ActivateLevel itself
                            // is called outside any bracket here.
                            this.StructuresControlParent.ActivateLevel(mnu.Tag.ToString(), true);
                            LocalTransactionManager.BeginSafeCode();
                            BuildingStructureFunctionalities.updateClips(1);
                            LocalTransactionManager.EndSafeCode();
                        }
                    }
                    break;
            }
            // Handled stops the Click from bubbling further up the menu.
            e.Handled = true;
        }

        // deactivate the active level
        private void ContextMenu_DeactivateLevel(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // Deactivation makes no updateClips call, unlike activation.
                            this.StructuresControlParent.DeactivateLevel(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        private void ContextMenu_ShowModelViewBox(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // true shows the model-view box. The handler below passes false to
                            // hide it.
                            this.StructuresControlParent.TurnModelViewBoxVisibilityOnOff(mnu.Tag.ToString(), true, this.TVType);
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        private void ContextMenu_HideModelViewBox(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.TurnModelViewBoxVisibilityOnOff(mnu.Tag.ToString(), false, this.TVType);
                        }
                    }
                    break;
            }
            e.Handled = true;
        }
        // add new structure
        private void ContextMenu_Add(object sender, RoutedEventArgs e)
        {
            // Only the structure tree handles Add. Any other tree type just marks the click
            // handled.
            switch (this.TVType)
            {
                case TreeViewType.kStructure:
                    {
                        if (this.StructuresControlParent != null)
                        {
                            this.StructuresControlParent.AddStructure();
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //delete structure, model view, level, query, group, work plane or folder
        private void ContextMenu_Delete(object sender, RoutedEventArgs e)
        {
            // Every delete path except structures asks for confirmation, removes through the
            // parent control and then refreshes. With a selection, all selected items are removed
            // and the right-clicked name is not used.
            MenuItem mnu = sender as MenuItem;
            switch (TVType)
            {
                case TreeViewType.kStructure:
                    {
                        // Structures are removed here without a confirmation dialog.
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.RemoveStructure(mnu.Tag.ToString());
                        }
                    }
                    break;

                case TreeViewType.kModelView:
                    {
                        if (this.StructuresControlParent != null && mnu != null)
                        {
                            if (mnu.Tag != null)
                            {
                                // With a multi-selection, every selected model view is removed
                                // after a single confirmation. The right-clicked name is ignored
                                // in that case.
                                if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 0)
                                {
                                    string strTitle = Utils.ReadPrompt(Strings.StringDeleteModelView, "Erase model view");
                                    string strText = Utils.ReadPrompt(Strings.StringDeleteModelViewConfirmation, "Delete the selected model views?");
                                    if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                    {
                                        // Each selected model view is removed by name through the
                                        // parent control.
                                        foreach (WPFTreeViewItem item in this.SelectedTVItems)
                                        {
                                            this.StructuresControlParent.RemoveModelViewItem(item.TVIName);
                                        }
                                        // One Refresh after the loop rebuilds the tree once for
                                        // the whole batch.
                                        this.Refresh();
                                    }
                                }
                                else
                                {
                                    // FindItem returns the first item with that name in display
                                    // order, or null. With null, nothing is removed and no refresh
                                    // runs.
                                    WPFTreeViewItem tmp = this.FindItem(mnu.Tag.ToString());
                                    if (tmp != null)
                                    {
                                        if (tmp.HasStatus(TreeViewItemStatus.kFolder))
                                        {
                                            string strTitle = Utils.ReadPrompt(Strings.StringDeleteFolderTitle, "Delete folder");
                                            string strText = Utils.ReadPrompt(Strings.StringDeleteFolderText, "Are you sure you want to delete this folder? Erasing the folder will remove all the contained subfolders and objects");
                                            if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                            {
                                                this.StructuresControlParent.RemoveModelViewItem(mnu.Tag.ToString());
                                            }
                                        }
                                        else
                                        {
                                            string strTitle = Utils.ReadPrompt(Strings.StringDeleteModelView, "Erase model view");
                                            string strText = Utils.ReadPrompt(Strings.StringDeleteModelViewConfirmation, "Delete the selected model view?");
                                            if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                            {
                                                this.StructuresControlParent.RemoveModelViewItem(mnu.Tag.ToString());
                                            }
                                        }
                                        // Refresh runs whether or not the user confirmed.
                                        this.Refresh();
                                    }
                                }
                            }

                            // Once the last model view is gone, the parent control updates which
                            // controls are enabled.
                            if (this.StructuresControlParent.treeViewModel.Items.Count == 0)
                            {
                                this.StructuresControlParent.EnableDisableControls();
                            }
                        }
                    }
                    break;

                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null)
                        {
                            if (mnu.Tag != null)
                            {
                                if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 0)
                                {
                                    string strTitle = Utils.ReadPrompt(Strings.StringDeleteLevel, "Erase level");
                                    // The answer is three-way. Cancel aborts. Yes or No is passed
                                    // to the parent through its Tag and must be set before
                                    // RemoveTreeLevelItem, which is where it is read.
                                    MessageBoxResult bDeleteLevelObjects = MessageBox.Show(Utils.ReadPrompt(Strings.StringDeleteLevelsConfirmation, "Do you also want to delete all the objects on this level?"), strTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                    if (bDeleteLevelObjects != MessageBoxResult.Cancel)
                                    {
                                        this.StructuresControlParent.Tag = bDeleteLevelObjects;
                                        foreach (WPFTreeViewItem item in this.SelectedTVItems)
                                        {
                                            this.StructuresControlParent.RemoveTreeLevelItem(item.TVIName);
                                        }
                                        this.Refresh();
                                    }
                                }
                                else
                                {
                                    WPFTreeViewItem tmp = this.FindItem(mnu.Tag.ToString());
                                    if (tmp != null)
                                    {
                                        if (tmp.HasStatus(TreeViewItemStatus.kFolder))
                                        {
                                            string strTitle = Utils.ReadPrompt(Strings.StringDeleteFolderTitle, "Delete folder");
                                            string strText = Utils.ReadPrompt(Strings.StringDeleteFolderText, "Are you sure you want to delete this folder? Erasing the folder will remove all the contained subfolders and objects");
                                            if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                            {
                                                this.StructuresControlParent.RemoveTreeLevelItem(mnu.Tag.ToString());
                                            }
                                        }
                                        else
                                        {
                                            string strTitle = Utils.ReadPrompt(Strings.StringDeleteLevel, "Erase level");
                                            MessageBoxResult bDeleteLevelObjects = MessageBox.Show(Utils.ReadPrompt(Strings.StringDeleteLevelsConfirmation, "Do you also want to delete all the objects on this level?"), strTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                                            if (bDeleteLevelObjects != MessageBoxResult.Cancel)
                                            {
                                                this.StructuresControlParent.Tag = bDeleteLevelObjects;
                                                this.StructuresControlParent.RemoveTreeLevelItem(mnu.Tag.ToString());
                                            }
                                        }
                                        this.Refresh();
                                    }
                                }
                            }

                            // After a level is deleted, the model view tree is refreshed too,
                            // since it is affected by level removal.
                            this.StructuresControlParent.treeViewModel.Refresh();
                            // Control enabling is updated after every level delete, not only when
                            // the tree becomes empty as in the model-view case.
                            this.StructuresControlParent.EnableDisableControls();
                        }
                    }
                    break;

                //delete query or query folder
                case TreeViewType.kQuery:
                    {
                        // Here the Tag check is part of the outer condition, so the expander check
                        // below is skipped when Tag is null.
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 0)
                            {
                                string strTitleQuery = Utils.ReadPrompt(Strings.StringDeleteQuery, "Erase query");
                                string strTextQuery = Utils.ReadPrompt(Strings.StringDeleteQueryConfirmation, "Delete the selected query?");
                                if (MessageBoxResult.Yes == MessageBox.Show(strTextQuery, strTitleQuery, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                {
                                    foreach (WPFTreeViewItem item in this.SelectedTVItems)
                                    {
                                        this.StructuresControlParent.RemoveQueriesItem(item.TVIName);
                                    }
                                    this.Refresh();
                                }
                            }
                            else
                            {
                                WPFTreeViewItem tmp = this.FindItem(mnu.Tag.ToString());
                                if (tmp != null)
                                {
                                    if (tmp.HasStatus(TreeViewItemStatus.kFolder))
                                    {
                                        string strTitle = Utils.ReadPrompt(Strings.StringDeleteFolderTitle, "Delete folder");
                                        string strText = Utils.ReadPrompt(Strings.StringDeleteFolderText, "Are you sure you want to delete this folder? Erasing the folder will remove all the contained subfolders and objects");
                                        if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                        {
                                            this.StructuresControlParent.RemoveQueriesItem(mnu.Tag.ToString());
                                        }
                                    }
                                    else
                                    {
                                        string strTitle = Utils.ReadPrompt(Strings.StringDeleteQuery, "Erase query");
                                        string strText = Utils.ReadPrompt(Strings.StringDeleteQueryConfirmation, "Delete the selected query?");
                                        if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                        {
                                            this.StructuresControlParent.RemoveQueriesItem(mnu.Tag.ToString());
                                        }
                                    }
                                    this.Refresh();
                                }
                            }

                            // An empty query or group list collapses its expander.
                            if (this.StructuresControlParent.treeViewQueries.Items.Count == 0)
                            {
                                this.StructuresControlParent.expanderQueries.IsExpanded = false;
                            }
                        }
                    }
                    break;

                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null)
                        {
                            if (mnu.Tag != null)
                            {
                                if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 0)
                                {
                                    string strTitleGroup = Utils.ReadPrompt(Strings.StringDeleteGroup, "Erase group");
                                    string strTextGroup = Utils.ReadPrompt(Strings.StringDeleteGroupConfirmation, "Delete the selected group?");
                                    if (MessageBoxResult.Yes == MessageBox.Show(strTextGroup, strTitleGroup, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                    {
                                        foreach (WPFTreeViewItem item in this.SelectedTVItems)
                                        {
                                            this.StructuresControlParent.RemoveGroupsItem(item.TVIName);
                                        }
                                        this.Refresh();
                                    }
                                }
                                else
                                {
                                    WPFTreeViewItem tmp = this.FindItem(mnu.Tag.ToString());
                                    if (tmp != null)
                                    {
                                        if (tmp.HasStatus(TreeViewItemStatus.kFolder))
                                        {
                                            string strTitle = Utils.ReadPrompt(Strings.StringDeleteFolderTitle, "Delete folder");
                                            string strText = Utils.ReadPrompt(Strings.StringDeleteFolderText, "Are you sure you want to delete this folder? Erasing the folder will remove all the contained subfolders and objects");
                                            if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                            {
                                                this.StructuresControlParent.RemoveGroupsItem(mnu.Tag.ToString());
                                            }
                                        }
                                        else
                                        {
                                            string strTitleGroup = Utils.ReadPrompt(Strings.StringDeleteGroup, "Erase group");
                                            string strTextGroup = Utils.ReadPrompt(Strings.StringDeleteGroupConfirmation, "Delete the selected group?");
                                            if (MessageBoxResult.Yes == MessageBox.Show(strTextGroup, strTitleGroup, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                            {
                                                this.StructuresControlParent.RemoveGroupsItem(mnu.Tag.ToString());
                                            }
                                        }
                                        this.Refresh();
                                    }
                                }
                            }

                            // An empty group tree collapses its expander, as the query case does.
                            if (this.StructuresControlParent.treeViewGroups.Items.Count == 0)
                            {
                                this.StructuresControlParent.expanderGroups.IsExpanded = false;
                            }
                        }
                    }
                    break;

                case TreeViewType.kWorkPlane:
                    {
                        // Work-plane removal goes through WorkPlanesControlParent, and there is no
                        // expander to collapse afterwards.
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 0)
                            {
                                string strTitle = Utils.ReadPrompt(Strings.StringDeleteWorkingPlane, "Erase working plane");
                                string strText = Utils.ReadPrompt(Strings.StringDeleteWorkingPlaneConfirmation, "Delete the selected working planes?");
                                if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                {
                                    foreach (WPFTreeViewItem item in this.SelectedTVItems)
                                    {
                                        this.WorkPlanesControlParent.RemoveTreeWorkPlaneItem(item.TVIName);
                                    }
                                    this.Refresh();
                                }
                            }
                            else
                            {
                                WPFTreeViewItem tmp = this.FindItem(mnu.Tag.ToString());
                                if (tmp != null)
                                {
                                    if (tmp.HasStatus(TreeViewItemStatus.kFolder))
                                    {
                                        string strTitle = Utils.ReadPrompt(Strings.StringDeleteFolderTitle, "Delete folder");
                                        string strText = Utils.ReadPrompt(Strings.StringDeleteFolderText, "Are you sure you want to delete this folder? Erasing the folder will remove all the contained subfolders and objects");
                                        if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                        {
                                            this.WorkPlanesControlParent.RemoveTreeWorkPlaneItem(mnu.Tag.ToString());
                                        }
                                    }
                                    else
                                    {
                                        string strTitle = Utils.ReadPrompt(Strings.StringDeleteWorkingPlane, "Erase working plane");
                                        string strText = Utils.ReadPrompt(Strings.StringDeleteWorkingPlaneConfirmation, "Delete the selected working planes?");
                                        if (MessageBoxResult.Yes == MessageBox.Show(strText, strTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                        {
                                            this.WorkPlanesControlParent.RemoveTreeWorkPlaneItem(mnu.Tag.ToString());
                                        }
                                    }
                                    this.Refresh();
                                }
                            }
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //turn ON one or more model views or levels
        private void ContextMenu_TurnItemsOn(object sender, RoutedEventArgs e)
        {
            // Model views and levels share TurnItemsOnOff. Every other tree type ignores the
            // entry.
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kModelView:
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.TurnItemsOnOff(mnu.Tag.ToString(), true);
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //turn OFF
        private void ContextMenu_TurnItemsOff(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kModelView:
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.TurnItemsOnOff(mnu.Tag.ToString(), false);
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //mark level, group or work plane elements
        private void ContextMenu_MarkElements(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            LocalTransactionManager.BeginSafeCode();
                            // Level and group marking take the structure name from the structure
                            // tree's active item. The work-plane case below asks the inquirer
                            // instead.
                            ProjectExplorerCommands.MarkLevelElements(this.StructuresControlParent.treeViewStructure.ActiveItemName, mnu.Tag.ToString());
                            LocalTransactionManager.EndSafeCode();
                        }
                    }
                    break;
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            LocalTransactionManager.BeginSafeCode();
                            ProjectExplorerCommands.MarkGroupElements(this.StructuresControlParent.treeViewStructure.ActiveItemName, mnu.Tag.ToString());
                            LocalTransactionManager.EndSafeCode();
                        }
                    }
                    break;
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // mark all the model view elements that were snapped on this workplane
                            LocalTransactionManager.BeginSafeCode();
                            ProjectExplorerCommands.MarkWorkplaneLinkedObjects(ProjectExplorerInquirer.GetActiveStructureName(), mnu.Tag.ToString());
                            LocalTransactionManager.EndSafeCode();
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //mark workplane points
        private void ContextMenu_MarkPoints(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // mark all the active model view points that were snapped on this workplane
                            LocalTransactionManager.BeginSafeCode();
                            ProjectExplorerCommands.MarkWorkplaneLinkedPoints(ProjectExplorerInquirer.GetActiveStructureName(), mnu.Tag.ToString());
                            LocalTransactionManager.EndSafeCode();
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //turn others ON
        private void ContextMenu_TurnOthersOn(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mnu = sender as MenuItem;
                // The whole visibility change is one safe-code block with undo, followed by
                // updateClips(0) to apply it.
                LocalTransactionManager.BeginSafeCodeUndo();
                // The manager is fetched on every call. With no manager or no matching structure,
                // nothing is changed, but the bracket is still closed and the tree refreshed.
                BuildingStructureManager mngr = BuildingStructureManager.getBuildingStructureManager();
                if (null != mngr)
                {
                    // The structure is looked up by the active structure's name, while
                    // ActivateItem uses CurrentBSO.
                    BuildingStructureObject structure = mngr.ListObject.GetStructure(ProjectExplorerInquirer.GetActiveStructureName());
                    if (null != structure)
                    {
                        List<string> handlesOn = new List<string>();
                        // With more than one selection, the selected groups are hidden and every
                        // other group is made visible. If any selected item is read-only, no group
                        // is excluded, so every group ends up visible.
                        if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 1)
                        {
                            bool bIsOneReadOnly = false;
                            for (int i = 0; i < this.SelectedTVItems.Count; ++i)
                            {
                                WPFTreeViewItem item = this.SelectedTVItems[i] as WPFTreeViewItem;
                                if (item != null && item.HasStatus(TreeViewItemStatus.kReadOnly))
                                {
                                    bIsOneReadOnly = true;
                                    break;
                                }
                            }

                            if (!bIsOneReadOnly)
                            {
                                foreach (WPFTreeViewItem item in this.SelectedTVItems)
                                {
                                    // Groups are looked up by item name in the structure's group
                                    // tree. A name that is not a group, such as a folder, adds
                                    // nothing.
                                    ObjectsGroup group = structure.GroupsTreeObject.GetStructureItem(item.TVIName) as ObjectsGroup;
                                    if (null != group)
                                    {
                                        handlesOn.Add(group.Handle);
                                    }
                                }
                            }
                        }
                        else if (mnu != null && mnu.Tag != null)
                        {
                            // With at most one selection, the right-clicked group is the one left
                            // hidden.
                            WPFTreeViewItem item = this.FindItem(mnu.Tag.ToString());
                            if (!item.HasStatus(TreeViewItemStatus.kReadOnly))
                            {
                                ObjectsGroup group = structure.GroupsTreeObject.GetStructureItem(item.TVIName) as ObjectsGroup;
                                if (null != group)
                                {
                                    handlesOn.Add(group.Handle);
                                }
                            }
                        }

                        // Every item in the structure's group tree is visited, and items that are
                        // not groups are skipped.
                        foreach (BuildingStructureItem item in structure.GroupsTreeObject.StructureItems)
                        {
                            ObjectsGroup group = item as ObjectsGroup;
                            if (null != group)
                            {
                                // A group listed in handlesOn gets Visible 0, and every other
                                // group gets 1. Example: with groups A, B and C and B selected, A
                                // and C become 1 and B becomes 0.
                                bool bNewState = !handlesOn.Contains(group.Handle);
                                group.Visible = bNewState ? 1 : 0;
                            }
                        }

                        // updateClips(0) follows the visibility change, inside the same undo
                        // bracket.
                        BuildingStructureFunctionalities.updateClips(0);
                    }
                }
                LocalTransactionManager.EndSafeCode();
                Utils.FocusToAcad();
                e.Handled = true;
                // Refresh runs after EndSafeCode and opens its own bracket, so the tree is rebuilt
                // from the model after the change.
                this.Refresh();
            }
            catch (System.Exception xcp)
            {
                // HandleSafeCode is used here because the exception can arise while the safe-code
                // block is still open.
                ExceptionHandler.HandleSafeCode(xcp);
            }

            e.Handled = true;
        }

        //select elements
        private void ContextMenu_SelectElements(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;

            switch (this.TVType)
            {
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            LocalTransactionManager.BeginSafeCode();
                            // Select elements is offered only for levels and groups. The
                            // work-plane tree has no Select entry.
                            ProjectExplorerCommands.SelectLevelElements(this.StructuresControlParent.treeViewStructure.ActiveItemName, mnu.Tag.ToString());
                            LocalTransactionManager.EndSafeCode();
                        }
                    }
                    break;
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            LocalTransactionManager.BeginSafeCode();
                            ProjectExplorerCommands.SelectGroupElements(this.StructuresControlParent.treeViewStructure.ActiveItemName, mnu.Tag.ToString());
                            LocalTransactionManager.EndSafeCode();
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        // check-out structure, model view, level, query, group or work plane
        private void ContextMenu_CheckOut(object sender, RoutedEventArgs e)
        {
            // Each tree type routes to its own check-out method on the owning parent control, with
            // the item name from Tag.
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kStructure:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.CheckOutStructure(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kModelView:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.CheckOutModelView(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.CheckOutLevel(mnu.Tag.ToString());
                        }
                    }
                    break;

                case TreeViewType.kQuery:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.CheckOutQuery(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.CheckOutGroup(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.WorkPlanesControlParent.CheckOutWorkPlane(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        // partial check-out of the selected model view, level, query, group or work plane
        private void ContextMenu_PartiallyCheckOut(object sender, RoutedEventArgs e)
        {
            // There is no structure case, so partial check-out does nothing in the structure tree.
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kModelView:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.PartiallyCheckOutModelView(mnu.Tag.ToString());
                        }
                    }
                    break;

                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.PartiallyCheckOutLevel(mnu.Tag.ToString());
                        }
                    }
                    break;

                case TreeViewType.kQuery:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.PartiallyCheckOutQuery(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.PartiallyCheckOutGroup(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.WorkPlanesControlParent.PartiallyCheckOutWorkPlane(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        // rename model view, model view folder or level, level folder
        private void ContextMenu_Rename(object sender, RoutedEventArgs e)
        {
            // Every inline rename starts in StartRenamingTreeViewItem. RenameTreeViewItem later
            // picks the parent method from the tree type and the folder flag.
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kModelView:
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // The rename starts on the item found by name. FindItem returns null
                            // for an unknown name, and StartRenamingTreeViewItem ignores null.
                            this.StartRenamingTreeViewItem(this.FindItem(mnu.Tag.ToString()));
                        }
                    }
                    break;

                case TreeViewType.kQuery:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StartRenamingTreeViewItem(this.FindItem(mnu.Tag.ToString()));
                        }
                    }
                    break;

                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StartRenamingTreeViewItem(this.FindItem(mnu.Tag.ToString()));
                        }
                    }
                    break;

                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StartRenamingTreeViewItem(this.FindItem(mnu.Tag.ToString()));
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //add element(s)
        private void ContextMenu_AddElements(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.AddElementsToGroup(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.WorkPlanesControlParent.AddElementsToWorkPlane(mnu.Tag.ToString());
                            // Utils.FocusToAcad is called only in the work-plane case, after
                            // attaching elements.
                            Utils.FocusToAcad();
                        }

                    }
                    break;
            }
            e.Handled = true;
        }

        //remove element(s)
        private void ContextMenu_RemoveElements(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.RemoveElementsFromGroup(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.WorkPlanesControlParent.RemoveElementsFromWorkPlane(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //show properties of model view, level, query, group or work plane
        private void ContextMenu_Properties(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kModelView:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.ShowModelViewProperties(mnu.Tag.ToString());
                        }
                    }
                    break;

                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.ShowLevelProperties(mnu.Tag.ToString());
                        }
                    }
                    break;

                case TreeViewType.kQuery:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // Properties passes 0 as the third argument, where Execute and
                            // double-click activation pass 1. Both use the same call otherwise.
                            this.StructuresControlParent.ShowQueriesProperties(mnu.Tag.ToString(), "", 0, 0);
                        }
                    }
                    break;
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.ShowGroupProperties(mnu.Tag.ToString());
                        }
                    }
                    break;
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.WorkPlanesControlParent.ShowWorkPlaneProperties(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //execute query
        private void ContextMenu_Execute(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kQuery:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.ShowQueriesProperties(mnu.Tag.ToString(), "", 1, 0);
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //create new level above
        private void ContextMenu_CreateLevelAbove(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kStructure:
                    {
                        if (this.StructuresControlParent != null)
                        {
                        }
                    }
                    break;

                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // CreateLevel receives the right-clicked level's name. The below case
                            // calls CreateLevelBelow instead.
                            this.StructuresControlParent.CreateLevel(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //create new level below
        private void ContextMenu_CreateLevelBelow(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.CreateLevelBelow(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //copy the selected level above
        private void ContextMenu_CopyLevelAbove(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kStructure:
                    {
                        if (this.StructuresControlParent != null)
                        {
                        }
                    }
                    break;

                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.CopyLevelAbove(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }


        //copy the selected level below
        private void ContextMenu_CopyLevelBelow(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.StructuresControlParent.CopyLevelBelow(mnu.Tag.ToString());
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        // create model view
        private void ContextMenu_CreateModelView(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kModelView:
                    {
                        if (this.StructuresControlParent != null && mnu != null)
                        {
                            // CreateModelView takes no argument, so the entry's Tag is not used.
                            this.StructuresControlParent.CreateModelView();
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        // create folder for model views, queries, levels, groups, work planes and sub folders
        private void ContextMenu_CreateFolder(object sender, RoutedEventArgs e)
        {
            // The Undo variant brackets folder creation. The bracket is closed on every path,
            // because the switch cases contain no return statements.
            LocalTransactionManager.BeginSafeCodeUndo();
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kModelView:
                case TreeViewType.kLevel:
                case TreeViewType.kQuery:
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null)
                        {
                            if (mnu.Tag != null)
                            {
                                // A folder item's Tag names the parent node, and the new folder is
                                // created under it. A null Tag, from the empty-area menu, creates
                                // it at the root.
                                BuildingStructureTreeObjectData item = ProjectExplorerInquirer.GetTreeNode(ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TVType), mnu.Tag.ToString());
                                // The resolved tree node, not its name, is passed to CreateFolder
                                // together with this tree's type.
                                StructuresControlParent.CreateFolder(item, TVType);
                            }
                            else
                            {
                                StructuresControlParent.CreateFolder(null, TVType);
                            }
                        }
                    }
                    break;

                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null)
                        {
                            if (mnu.Tag != null)
                            {
                                // The work-plane tree resolves the folder node the same way, but
                                // hands it to WorkPlanesControlParent.
                                BuildingStructureTreeObjectData item = ProjectExplorerInquirer.GetTreeNode(ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TVType), mnu.Tag.ToString());
                                WorkPlanesControlParent.CreateFolder(item, TVType);
                            }
                            else
                            {
                                WorkPlanesControlParent.CreateFolder(null, TVType);
                            }
                        }
                    }
                    break;
            }
            LocalTransactionManager.EndSafeCode();
            e.Handled = true;
        }

        private void ContextMenu_CreateWorkPlane(object sender, RoutedEventArgs e)
        {
            // This uses the plain safe-code bracket, not the Undo variant used for folders,
            // queries and groups.
            LocalTransactionManager.BeginSafeCode();
            MenuItem mnu = sender as MenuItem;
            if (this.WorkPlanesControlParent != null && mnu != null)
            {
                if (mnu.Tag != null)
                {
                    // GetTreeNode has to find the Tag name, because its Name is read directly.
                    // That Name is passed as the folder for the new plane.
                    BuildingStructureTreeObjectData item = ProjectExplorerInquirer.GetTreeNode(ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TVType), mnu.Tag.ToString());
                    ProjectExplorerCommands.CreateUserWorkPlane(item.Name);
                }
                else
                {
                    ProjectExplorerCommands.CreateUserWorkPlane(null);
                }

                // The work-planes control is updated through the static current instance, not
                // through WorkPlanesControlParent.
                if (null != Utils.CurrentWorkPlanesControl)
                {
                    Utils.CurrentWorkPlanesControl.Update();
                }
            }
            LocalTransactionManager.EndSafeCode();
            e.Handled = true;
        }

        private void ContextMenu_EraseWorkPlane(object sender, RoutedEventArgs e)
        {
            LocalTransactionManager.BeginSafeCodeUndo();
            MenuItem mnu = sender as MenuItem;
            if (this.WorkPlanesControlParent != null && mnu != null)
            {
                if (mnu.Tag != null)
                {
                    ProjectExplorerCommands.CreateUserWorkPlane(mnu.Tag.ToString());
                }
                else
                {
                    ProjectExplorerCommands.CreateUserWorkPlane(null);
                }

                if (null != Utils.CurrentWorkPlanesControl)
                {
                    Utils.CurrentWorkPlanesControl.Update();
                }
            }
            LocalTransactionManager.EndSafeCode();
            e.Handled = true;
        }

        //add new query
        private void ContextMenu_CreateQuery(object sender, RoutedEventArgs e)
        {
            // Creates a query inside the right-clicked folder, or at the root when the entry has
            // no Tag.
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                MenuItem mnu = sender as MenuItem;
                if (this.StructuresControlParent != null && mnu != null)
                {
                    if (mnu.Tag != null)
                    {
                        BuildingStructureTreeObjectData item = ProjectExplorerInquirer.GetTreeNode(ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TVType), mnu.Tag.ToString());
                        StructuresControlParent.CreateQuery(item.Name);
                    }
                    else
                    {
                        StructuresControlParent.CreateQuery(null);
                    }
                }
                // EndSafeCode comes before Refresh. If an exception is thrown first, the bracket
                // can still be open, which is why the catch uses HandleSafeCode.
                LocalTransactionManager.EndSafeCode();
                Refresh();
                e.Handled = true;
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.HandleSafeCode(xcp);
            }
        }

        //add new group
        private void ContextMenu_CreateGroup(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same sequence as ContextMenu_CreateQuery, calling CreateGroup instead.
                LocalTransactionManager.BeginSafeCodeUndo();
                MenuItem mnu = sender as MenuItem;
                if (this.StructuresControlParent != null && mnu != null)
                {
                    if (mnu.Tag != null)
                    {
                        BuildingStructureTreeObjectData item = ProjectExplorerInquirer.GetTreeNode(ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TVType), mnu.Tag.ToString());
                        this.StructuresControlParent.CreateGroup(item.Name);
                    }
                    else
                    {
                        this.StructuresControlParent.CreateGroup(null);
                    }
                }

                LocalTransactionManager.EndSafeCode();
                this.Refresh();
                e.Handled = true;
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.HandleSafeCode(xcp);
            }
        }

        //show all the elements
        private void ContextMenu_ShowAllElements(object sender, RoutedEventArgs e)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                // All groups of the active structure are switched by one model call rather than
                // one by one.
                ProjectExplorerCommands.TurnAllGroupsOnOff(ProjectExplorerInquirer.GetActiveStructureName(), false);
                // updateClips(0) follows the visibility change, as in ContextMenu_TurnOthersOn.
                BuildingStructureFunctionalities.updateClips(0);
                LocalTransactionManager.EndSafeCode();
                Utils.FocusToAcad();
                e.Handled = true;
                this.Refresh();
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.HandleSafeCode(xcp);
            }
        }

        //show model view, level, query, group, work plane folder properties
        private void ContextMenu_FolderProperties(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kStructure:
                    {
                        if (this.StructuresControlParent != null)
                        {
                        }
                    }
                    break;
                case TreeViewType.kModelView:
                case TreeViewType.kLevel:
                case TreeViewType.kQuery:
                case TreeViewType.kGroup:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // The tree type is passed, so one parent method serves the folders of
                            // all four structure-side trees.
                            this.StructuresControlParent.ShowFolderProperties(mnu.Tag.ToString(), this.TVType);
                        }
                    }
                    break;
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.WorkPlanesControlParent.ShowFolderProperties(mnu.Tag.ToString(), this.TVType);
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //check out the contents of the selected folder 
        private void ContextMenu_CheckOutFolderContents(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            switch (this.TVType)
            {
                case TreeViewType.kStructure:
                    {
                        if (this.StructuresControlParent != null)
                        {
                        }
                    }
                    break;
                case TreeViewType.kModelView:
                case TreeViewType.kLevel:
                    {
                        if (this.StructuresControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            // Only model-view and level folders route here, and the query and
                            // group folder menus do not offer this entry.
                            this.StructuresControlParent.CheckOutFolderContents(mnu.Tag.ToString(), this.TVType);
                        }
                    }
                    break;
                case TreeViewType.kWorkPlane:
                    {
                        if (this.WorkPlanesControlParent != null && mnu != null && mnu.Tag != null)
                        {
                            this.WorkPlanesControlParent.CheckOutFolderContents(mnu.Tag.ToString(), this.TVType);
                        }
                    }
                    break;
            }
            e.Handled = true;
        }

        //rename
        private void Edit_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Tab commits a non-empty name. An empty name keeps the edit box focused, and
            // nothing is renamed.
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                // The sender is the edit box, because StartRenamingTreeViewItem attached this
                // handler to it.
                WPFTextBox edit = sender as WPFTextBox;
                if (!String.IsNullOrEmpty(edit.Text))
                {
                    // LostFocus is detached before committing. Without this, replacing the edit
                    // box would raise LostFocus and run the rename a second time.
                    edit.LostFocus -= new RoutedEventHandler(this.Edit_LostFocus);
                    // Inside RenameTreeViewItem, the old name comes from Tag and the new name from
                    // Text.
                    this.RenameTreeViewItem(edit);
                }
                else
                {
                    // Focus stays in the box so typing can go on. LostFocus is still attached and
                    // commits whatever text the box holds when focus leaves.
                    edit.Focus();
                }
                // Handled keeps Enter and Tab from being processed further by the tree.
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                WPFTextBox edit = sender as WPFTextBox;
                // Escape restores the original name, kept in Tag, and commits it. The rename then
                // runs with the old and new names equal.
                edit.Text = edit.Tag.ToString();
                edit.LostFocus -= new RoutedEventHandler(this.Edit_LostFocus);
                this.RenameTreeViewItem(edit);
                e.Handled = true;
            }

        }

        /// <summary>
        /// Swaps the header TextBlock at index 1 for an edit box. The header must be a StackPanel
        /// with at least two children. EditingTVI suppresses drag starts until the rename is
        /// committed.
        /// </summary>
        private void StartRenamingTreeViewItem(WPFTreeViewItem tvi)
        {
            try
            {
                // A null item is ignored, which covers FindItem returning null for an unknown
                // name.
                if (tvi != null)
                {
                    WPFTextBox tbEdit = new();
                    // The header must be a StackPanel with the name TextBlock at index 1. That
                    // child is replaced by the edit box for the duration of the edit.
                    StackPanel child = tvi.Header as StackPanel;

                    tbEdit.Text = tvi.TVIName;
                    // Tag keeps the original name. The commit passes it as the old name, and
                    // Escape copies it back into Text.
                    tbEdit.Tag = tvi.TVIName;
                    // Losing focus commits the rename, so clicking anywhere else finishes the
                    // edit.
                    tbEdit.LostFocus += new RoutedEventHandler(this.Edit_LostFocus);
                    tbEdit.KeyDown += new KeyEventHandler(this.Edit_KeyDown);

                    // Removing and then inserting at index 1 keeps the icon at index 0 and puts
                    // the edit box where the name was.
                    child.Children.RemoveAt(1);
                    child.Children.Insert(1, tbEdit);

                    tbEdit.Focus();
                    // SelectAll after Focus means the first keystroke replaces the whole old name.
                    tbEdit.SelectAll();
                    this.EditingTVI = true;
                    // Whether the item is a folder is captured here. RenameTreeViewItem routes on
                    // this flag, not on the item, because the edit box has no link back to the
                    // item.
                    this.EditingFolder = tvi.HasStatus(TreeViewItemStatus.kFolder);
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        // rename folder, level, model view, work plane, group or query
        private void RenameTreeViewItem(WPFTextBox edit)
        {
            // The new name is applied through the owning parent control. The edit box is not
            // swapped back here.
            try
            {
                // The level test stands alone, and the chain after it begins with the model-view
                // test, so a level tree passes that chain without a match. The structure tree
                // matches no branch, and nothing is renamed there.
                if (TVType == TreeViewType.kLevel)
                {
                    if (!this.EditingFolder)
                    {
                        if (this.StructuresControlParent != null)
                        {
                            // The old name comes first and the new name second. After Escape, both
                            // are equal.
                            this.StructuresControlParent.RenameLevel(edit.Tag.ToString(), edit.Text);
                        }
                    }
                    else//edit folder
                    {
                        if (this.StructuresControlParent != null)
                        {
                            this.StructuresControlParent.RenameFolder(edit.Tag.ToString(), edit.Text, TVType);
                        }
                    }
                }

                if (TVType == TreeViewType.kModelView)
                {
                    if (!this.EditingFolder)
                    {
                        if (this.StructuresControlParent != null)
                        {
                            this.StructuresControlParent.RenameModelView(edit.Tag.ToString(), edit.Text);
                        }
                    }
                    else//edit folder
                    {
                        if (this.StructuresControlParent != null)
                        {
                            this.StructuresControlParent.RenameFolder(edit.Tag.ToString(), edit.Text, TVType);
                        }
                    }
                }
                else if (TVType == TreeViewType.kWorkPlane)
                {
                    if (!this.EditingFolder)
                    {
                        if (this.WorkPlanesControlParent != null)
                        {
                            this.WorkPlanesControlParent.RenameWorkPlane(edit.Tag.ToString(), edit.Text);
                        }
                    }
                    else//edit folder
                    {
                        if (this.WorkPlanesControlParent != null)
                        {
                            this.WorkPlanesControlParent.RenameFolder(edit.Tag.ToString(), edit.Text, TVType);
                        }
                    }
                }
                else if (TVType == TreeViewType.kGroup)
                {
                    if (!this.EditingFolder)
                    {
                        if (this.StructuresControlParent != null)
                        {
                            this.StructuresControlParent.RenameGroup(edit.Tag.ToString(), edit.Text);
                        }
                    }
                    else//edit folder
                    {
                        if (this.StructuresControlParent != null)
                        {
                            this.StructuresControlParent.RenameFolder(edit.Tag.ToString(), edit.Text, TVType);
                        }
                    }
                }
                else if (TVType == TreeViewType.kQuery)
                {
                    if (!this.EditingFolder)
                    {
                        if (this.StructuresControlParent != null)
                        {
                            this.StructuresControlParent.RenameQuery(edit.Tag.ToString(), edit.Text);
                        }
                    }
                    else//edit folder
                    {
                        if (this.StructuresControlParent != null)
                        {
                            this.StructuresControlParent.RenameFolder(edit.Tag.ToString(), edit.Text, TVType);
                        }
                    }
                }
                // Drag starts are allowed again once a rename has been sent.
                this.EditingTVI = false;
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        private void Edit_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any focus loss commits, including focus moving to another window.
            WPFTextBox edit = sender as WPFTextBox;
            this.RenameTreeViewItem(edit);
            e.Handled = true;
        }

        //prepare the newly activated item
        private bool PrepareItemForActivation(WPFTreeViewItem tvi)
        {
            // Returns true only when the name TextBlock was found and made bold. Example: a header
            // whose first child is not an Image still gets bold text and returns true, but gets no
            // kOn, no kActive and no new icon.
            bool bSuccess = false;
            try
            {
                // Folders are never activated. An active item gets both kOn and kActive, the
                // "ViewOn" icon and bold text.
                if (tvi != null && !tvi.HasStatus(TreeViewItemStatus.kFolder))
                {
                    StackPanel sp = tvi.Header as StackPanel;

                    // put the "view on" icon
                    Image image = (sp.Children[0] as Image);
                    if (image != null)
                    {
                        tvi.AddStatus(TreeViewItemStatus.kOn);
                        tvi.AddStatus(TreeViewItemStatus.kActive);
                        image.Source = Utils.GetImageFromResource("ViewOn", this);
                    }

                    // set the active item to Bold
                    TextBlock tb = sp.Children[1] as TextBlock;
                    if (tb != null)
                    {
                        tb.FontWeight = FontWeights.Bold;
                        bSuccess = true;
                    }
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }

            return bSuccess;
        }

        //activate the item - model view or level
        //activate the structure - strucutres
        public void ActivateItem(WPFTreeViewItem tvi)
        {
            try
            {
                // A null item does nothing.
                if (tvi != null)
                {
                    switch (this.TVType)
                    {
                        case TreeViewType.kStructure:
                            {
                                if (this.StructuresControlParent != null)
                                {
                                    this.StructuresControlParent.ActivateStructure(tvi.TVIName);
                                }
                            }
                            break;

                        case TreeViewType.kModelView:
                            {
                                // Activating a model view turns it on, refreshes that tree and
                                // updates clipping with updateClips(1).
                                if (this.StructuresControlParent != null && !tvi.HasStatus(TreeViewItemStatus.kFolder))
                                {
                                    this.StructuresControlParent.TurnItemOnOff(tvi.TVIName, true, this.TVType);
                                    this.StructuresControlParent.treeViewModel.Refresh();
                                    LocalTransactionManager.BeginSafeCode();
                                    BuildingStructureFunctionalities.updateClips(1);
                                    LocalTransactionManager.EndSafeCode();
                                }
                            }
                            break;

                        // Level activation makes the same calls as the level menu's Activate
                        // entry.
                        case TreeViewType.kLevel:
                            {
                                if (this.StructuresControlParent != null && !tvi.HasStatus(TreeViewItemStatus.kFolder))
                                {
                                    this.StructuresControlParent.ActivateLevel(tvi.TVIName, true);
                                    LocalTransactionManager.BeginSafeCode();
                                    BuildingStructureFunctionalities.updateClips(1);
                                    LocalTransactionManager.EndSafeCode();
                                }
                            }
                            break;

                        case TreeViewType.kQuery:
                            {
                                // Activating a query executes it, passing 1 as the Execute menu
                                // entry does.
                                if (this.StructuresControlParent != null && !tvi.HasStatus(TreeViewItemStatus.kFolder))
                                {
                                    this.StructuresControlParent.ShowQueriesProperties(tvi.TVIName, "", 1, 0);
                                }
                            }
                            break;

                        case TreeViewType.kGroup:
                            {
                                // Unlike the model-view and level cases, there is no folder test
                                // here. A folder name finds no group and is then turned on.
                                if (this.StructuresControlParent != null)
                                {
                                    // One bracket spans the lookup, the toggle, the group tree
                                    // refresh and updateClips(0).
                                    LocalTransactionManager.BeginSafeCode();
                                    // Stays true when the manager, the structure or the group
                                    // cannot be found, so the item is then turned on.
                                    bool bOn = true;
                                    BuildingStructureManager mngr = BuildingStructureManager.getBuildingStructureManager();
                                    if (mngr != null)
                                    {
                                        // The structure comes from CurrentBSO here, while
                                        // ContextMenu_TurnOthersOn looks it up by the active
                                        // structure's name.
                                        BuildingStructureObject structure = mngr.CurrentBSO;
                                        if (structure != null)
                                        {
                                            ObjectsGroup group = structure.GroupsTreeObject.GetStructureItem(tvi.TVIName) as ObjectsGroup;
                                            if (null != group)
                                            {
                                                // For a group, activation toggles visibility: a
                                                // hidden group (Visible 0) is turned on, and a
                                                // visible one is turned off.
                                                bOn = group.Visible == 0;
                                            }
                                        }
                                    }
                                    this.StructuresControlParent.TurnItemOnOff(tvi.TVIName, bOn, this.TVType);
                                    this.StructuresControlParent.treeViewGroups.Refresh();
                                    BuildingStructureFunctionalities.updateClips(0);
                                    LocalTransactionManager.EndSafeCode();
                                }
                            }
                            break;
                    }
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        //activate item from name
        public void ActivateItem(string itemName)
        {
            try
            {
                // An unknown name gives null, which ActivateItem ignores.
                WPFTreeViewItem item = this.FindItem(itemName);
                this.ActivateItem(item);
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        // reset the default behavior of the current active item
        public void DeactivateItem(WPFTreeViewItem tvi)
        {
            try
            {
                if (tvi != null)
                {
                    StackPanel sp = tvi.Header as StackPanel;

                    // put the standard icon
                    Image image = (sp.Children[0] as Image);
                    if (image != null)
                    {
                        // Deactivation leaves the item marked kOn and showing the ViewOn icon.
                        // Only the bold text and ActiveItem are reset.
                        tvi.AddStatus(TreeViewItemStatus.kOn);
                        image.Source = Utils.GetImageFromResource("ViewOn", this);
                    }

                    // set the item font back to normal
                    TextBlock tb = sp.Children[1] as TextBlock;
                    if (tb != null)
                    {
                        tb.FontWeight = FontWeights.Normal;
                    }

                    // ActiveItem is cleared whatever item is passed in, even one that is not the
                    // active item.
                    this.ActiveItem = null;
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        // remove item from list of selected items
        private void Deselect(WPFTreeViewItem treeViewItem)
        {
            // A null item throws inside the try and is reported through ExceptionHandler.Handle.
            try
            {
                // Removing an item that is not in the list does nothing. Deselecting is therefore
                // safe to repeat.
                treeViewItem.RemoveStatus(TreeViewItemStatus.kSelected);
                // ArrayList.Remove takes out only the first matching entry, matched by reference.
                this.SelectedTVItems.Remove(treeViewItem);
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        // add/remove item from list of selected items
        private void ChangeSelectedState(WPFTreeViewItem treeViewItem)
        {
            try
            {
                // Contains compares by reference, because DependencyObject seals Equals to
                // reference equality. The same item clicked twice is added and then removed.
                if (!this.SelectedTVItems.Contains(treeViewItem))
                {
                    treeViewItem.AddStatus(TreeViewItemStatus.kSelected);
                    this.SelectedTVItems.Add(treeViewItem);
                }
                else
                {
                    this.Deselect(treeViewItem);
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        // find the item Name, starting with the currentItem item
        public WPFTreeViewItem FindItem(WPFTreeViewItem currentItem, string itemName)
        {
            WPFTreeViewItem treeViewItem = null;

            // Searches the children of currentItem depth first, in display order, and returns the
            // first name match. currentItem itself is not compared. Example: for F holding A and
            // folder G with B, FindItem(F, "B") checks A and its subtree, then G, then finds B
            // inside G.
            if (currentItem == null) return treeViewItem;

            try
            {
                for (int kk = 0; kk < currentItem.Items.Count; ++kk)
                {
                    WPFTreeViewItem testWPFTVItem = currentItem.Items[kk] as WPFTreeViewItem;
                    if (testWPFTVItem != null)
                    {
                        // String == compares ordinally, so names must match exactly, case
                        // included.
                        if (testWPFTVItem.TVIName == itemName)
                        {
                            treeViewItem = testWPFTVItem;
                            break;
                        }

                        treeViewItem = this.FindItem(testWPFTVItem, itemName);
                        if (treeViewItem != null)
                            break;
                    }
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }

            return treeViewItem;
        }

        // find the item Name between all the items of the treeView item
        public WPFTreeViewItem FindItem(string itemName)
        {
            WPFTreeViewItem treeViewItem = null;
            try
            {
                // Same search starting from the tree's top-level items. Folders are matched by
                // name like any other item.
                for (int kk = 0; kk < this.Items.Count; ++kk)
                {
                    WPFTreeViewItem testWPFTVItem = this.Items[kk] as WPFTreeViewItem;
                    if (testWPFTVItem != null)
                    {
                        if (testWPFTVItem.TVIName == itemName)
                        {
                            treeViewItem = testWPFTVItem;
                            break;
                        }

                        treeViewItem = this.FindItem(testWPFTVItem, itemName);
                        if (treeViewItem != null)
                            break;
                    }
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }

            return treeViewItem;
        }

        /// <summary>
        /// Returns the items in display order, parent before children, which is the order the drop
        /// sort relies on.
        /// </summary>
        public List<WPFTreeViewItem> GetAllItems(bool includeFolders)
        {
            // Example: for top-level folder F holding A and folder G with B, followed by D, true
            // gives [F, A, G, B, D] and false gives [A, B, D].
            List<WPFTreeViewItem> allItems = [];
            try
            {
                for (int kk = 0; kk < this.Items.Count; ++kk)
                {
                    if (this.Items[kk] is WPFTreeViewItem testWPFTVItem)
                    {
                        if (includeFolders)
                        {
                            allItems.Add(testWPFTVItem);
                        }
                        else if (!testWPFTVItem.HasStatus(TreeViewItemStatus.kFolder))
                        {
                            allItems.Add(testWPFTVItem);
                        }
                        // Children are added even when their folder is left out, so excluding
                        // folders never hides what they contain.
                        allItems.AddRange(this.GetAllSubItems(testWPFTVItem, includeFolders));
                    }
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
            return allItems;
        }

        public List<WPFTreeViewItem> GetAllSubItems(WPFTreeViewItem item, bool includeFolders)
        {
            // The item passed in is not part of its own result.
            List<WPFTreeViewItem> allItems = [];
            try
            {
                // A null item throws on Items inside the try. The error is reported and an empty
                // list is returned.
                for (int kk = 0; kk < item.Items.Count; ++kk)
                {
                    if (item.Items[kk] is WPFTreeViewItem testWPFTVItem)
                    {
                        if (!includeFolders)
                        {
                            if (!testWPFTVItem.HasStatus(TreeViewItemStatus.kFolder))
                            {
                                allItems.Add(testWPFTVItem);
                            }
                        }
                        else
                        {
                            allItems.Add(testWPFTVItem);
                        }
                        allItems.AddRange(this.GetAllSubItems(testWPFTVItem, includeFolders));
                    }
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
            return allItems;
        }

        //turn items on/off through callings
        public void TurnItemsOnOff(string itemName, bool turnOn)
        {
            try
            {
                // With more than one selection, the change is all-or-nothing. A single read-only
                // item blocks every change, and clipping is then not updated either.
                if (this.SelectedTVItems != null && this.SelectedTVItems.Count > 1)
                {
                    bool bIsOneReadOnly = false;
                    for (int i = 0; i < this.SelectedTVItems.Count; ++i)
                    {
                        if (this.SelectedTVItems[i] is WPFTreeViewItem item && item != null && item.HasStatus(TreeViewItemStatus.kReadOnly))
                        {
                            bIsOneReadOnly = true;
                            break;
                        }
                    }

                    if (!bIsOneReadOnly)
                    {
                        // Each TurnItemOnOff call on a level or model view also refreshes the
                        // other tree, so the number of refreshes grows with the size of the
                        // selection.
                        foreach (WPFTreeViewItem item in this.SelectedTVItems)
                        {
                            this.TurnItemOnOff(item, turnOn);
                        }

                        LocalTransactionManager.BeginSafeCode();
                        BuildingStructureFunctionalities.updateClips(0);
                        LocalTransactionManager.EndSafeCode();
                    }
                }
                else
                {
                    // With zero or one selection, only the named item is changed. Clipping is
                    // updated even if that item is read-only.
                    WPFTreeViewItem item = this.FindItem(itemName);
                    // itemName has to name an item in this tree. Otherwise FindItem gives null and
                    // the exception is reported by the catch.
                    if (!item.HasStatus(TreeViewItemStatus.kReadOnly))
                    {
                        this.TurnItemOnOff(item, turnOn);
                    }

                    LocalTransactionManager.BeginSafeCode();
                    BuildingStructureFunctionalities.updateClips(0);
                    LocalTransactionManager.EndSafeCode();
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }

        public void ContextMenu_TurnFolderOn(object sender, RoutedEventArgs e)
        {
            // An entry without a Tag does nothing. Unlike the other menu handlers, this one does
            // not mark the event handled.
            if (sender is MenuItem mnu && mnu != null && mnu.Tag != null)
            {
                // An unknown name leaves folderItem null. GetAllSubItems then reports the error
                // and returns an empty list, so only updateClips runs.
                WPFTreeViewItem folderItem = this.FindItem(mnu.Tag.ToString());
                // All descendants of the folder are switched. Clipping is updated once at the end
                // rather than once per item.
                List<WPFTreeViewItem> allItems = this.GetAllSubItems(folderItem, false);
                for (int kk = 0; kk < allItems.Count; ++kk)
                {
                    this.TurnItemOnOff(allItems[kk], true);
                }
                LocalTransactionManager.BeginSafeCode();
                BuildingStructureFunctionalities.updateClips(0);
                LocalTransactionManager.EndSafeCode();
            }
        }

        public void ContextMenu_TurnFolderOff(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem mnu && mnu != null && mnu.Tag != null)
            {
                WPFTreeViewItem folderItem = this.FindItem(mnu.Tag.ToString());
                // Passing false leaves subfolders out of the list, but their non-folder contents
                // are still switched off.
                List<WPFTreeViewItem> allItems = this.GetAllSubItems(folderItem, false);
                for (int kk = 0; kk < allItems.Count; ++kk)
                {
                    this.TurnItemOnOff(allItems[kk], false);
                }
                LocalTransactionManager.BeginSafeCode();
                BuildingStructureFunctionalities.updateClips(0);
                LocalTransactionManager.EndSafeCode();
            }
        }

        // turn ON or OFF an item shown in the treeview
        public void TurnItemOnOff(WPFTreeViewItem item, bool turnOn)
        {
            // A null item is ignored.
            if (item != null)
            {
                // The status icon is updated first, then the model. When one parent control
                // exists, the other is not called.
                if (turnOn)
                    item.AddStatus(TreeViewItemStatus.kOn);
                else
                    item.RemoveStatus(TreeViewItemStatus.kOn);

                if (this.StructuresControlParent != null)
                {
                    // The parent applies the new state to the model by item name and tree type.
                    this.StructuresControlParent.TurnItemOnOff(item.TVIName, turnOn, this.TVType);
                    // Level and model-view visibility affect each other, so changing one refreshes
                    // the other tree.
                    if (this.TVType == TreeViewType.kLevel)
                    {
                        // The other tree is looked up through Utils.GetTree and refreshed right
                        // away, once per item switched.
                        Utils.GetTree(TreeViewType.kModelView).Refresh();
                    }
                    else if (this.TVType == TreeViewType.kModelView)
                    {
                        Utils.GetTree(TreeViewType.kLevel).Refresh();
                    }
                }
                else if (this.WorkPlanesControlParent != null)
                {
                    // The work-planes control has its own on-off call, which takes no tree type.
                    this.WorkPlanesControlParent.TurnWorkPlaneOnOff(item.TVIName, turnOn);
                }
            }
        }

        // refresh the treeview 
        public void Refresh()
        {
            try
            {
                // Called after drops, deletes, creations and visibility changes, sometimes inside
                // a caller's bracket, as in Drop, and sometimes after it has closed. It opens its
                // own bracket either way.
                LocalTransactionManager.BeginSafeCode();
                // The structure tree is rebuilt through the structures control. Every other tree
                // is resynchronised from its model root in the active structure.
                if (this.TVType == TreeViewType.kStructure)
                {
                    if (null != Utils.CurrentStructuresControl)
                    {
                        // The structure tree is rebuilt completely by the current structures
                        // control, and UpdateLock is then called with this tree's type.
                        Utils.CurrentStructuresControl.CreateStructuresTree();
                        Utils.CurrentStructuresControl.UpdateLock(this.TVType);
                    }
                }
                else
                {
                    // The root is chosen by the active structure's name and this tree's type.
                    // SynchronizeWPFTreeWithAS then brings this tree in line with that root.
                    BuildingStructureTreeObjectData tvRoot = ProjectExplorerInquirer.GetTreeRoot(ProjectExplorerInquirer.GetActiveStructureName(), TVType);
                    Utils.SynchronizeWPFTreeWithAS(this, tvRoot);
                }

                // An empty query or group tree collapses its expander, so no empty section stays
                // open.
                if (null != this.StructuresControlParent && this.TVType == TreeViewType.kQuery && this.Items.Count == 0)
                {
                    this.StructuresControlParent.expanderQueries.IsExpanded = false;
                }

                if (null != this.StructuresControlParent && this.TVType == TreeViewType.kGroup && this.Items.Count == 0)
                {
                    this.StructuresControlParent.expanderGroups.IsExpanded = false;
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception xcp)
            {
                ExceptionHandler.Handle(xcp);
            }
        }
        #endregion

        #endregion

    }
}
