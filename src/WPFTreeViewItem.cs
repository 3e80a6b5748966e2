/*
 * Provides a WPF tree item whose header is a panel with an icon at index 0 and a text block at
 * index 1, drawn from an integer of status bits. AddStatus and RemoveStatus change those bits and
 * call UpdateAccordingToStatus. It picks the icon from the folder bit, the parent tree's type and
 * the on and read-only bits, and the text colour and weight from the remaining bits. Header mouse
 * handlers show a hover colour and then restore the status colours. A click on the icon asks the
 * parent tree to turn items on or off by name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    public class WPFTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// The name is passed to the parent tree when the icon is clicked. For levels, the header
        /// shows text from Utils.GetLevelDisplayString rather than this name.
        /// </summary>
        string tviName;
        /// <summary>
        /// The owning tree is used for image lookup and for its TVType when picking icons.
        /// </summary>
        WPFTreeView ParentTree;
        TreeViewItemType tviType;
        /// <summary>
        /// A bitmask of TreeViewItemStatus values, 0 when the item is built. Change it only through
        /// AddStatus and RemoveStatus, which redraw the header.
        /// </summary>
        int TVIStatus;

        /// <summary>
        /// The header must exist before any status is added, because AddStatus redraws through
        /// UpdateAccordingToStatus, which reads the header's icon and text children.
        /// </summary>
        public WPFTreeViewItem(string sName, WPFTreeView tvParent, TreeViewItemType type)
        {
            this.tviName = sName;
            this.ParentTree = tvParent;
            this.tviType = type;
            
            // The "ViewOn" icon set here is only a starting image; the status update below
            // replaces it.
            if(type == TreeViewItemType.kLevel)
                this.Header = Utils.CreateStackPanelWithImageAndText(Utils.GetLevelDisplayString(ParentTree, this.tviName), "ViewOn", this.ParentTree);
            else
                this.Header = Utils.CreateStackPanelWithImageAndText(this.TVIName, "ViewOn", this.ParentTree);
            if (TreeViewItemType.kFolder == this.tviType)
            {
                this.AddStatus(TreeViewItemStatus.kFolder);
            }

            Thickness aMargin = new Thickness(0, 1, 0, 1);
            this.Margin = aMargin;
            // Replaces the starting icon. With no status bits, an item in a structure tree gets
            // StructureOff and any other non-folder item gets ViewOff.
            this.UpdateAccordingToStatus();
            this.Expanded += new RoutedEventHandler(this.WPFTreeViewItem_Expanded);
            this.Collapsed += new RoutedEventHandler(this.WPFTreeViewItem_Collapsed);

            // The hover handlers go on the header panel rather than the item, so pointing at a
            // child item's row does not highlight its ancestors.
            StackPanel aPanel = this.Header as StackPanel;
            aPanel.MouseEnter +=new MouseEventHandler(WPFTreeViewItem_MouseEnter);
            aPanel.MouseLeave += new MouseEventHandler(WPFTreeViewItem_MouseLeave);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(WPFTreeViewItem_MouseLeftButtonUp);
        }

        #region EventHandler
        private void WPFTreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                StackPanel aPanel = this.Header as StackPanel;
                TextBlock aText = aPanel.Children[1] as TextBlock;
                if (aText != null)
                {
                    // FindResource throws if the key cannot be found from this item, and the catch
                    // passes that exception to ExceptionHandler.
                    Brush aBrush = this.FindResource("TreeViewForegroundStyleHover") as Brush;
                    aText.Foreground = aBrush;
                }
            }
            catch (System.Exception ex) { ExceptionHandler.Handle(ex); }

        }
        private void WPFTreeViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                StackPanel aPanel = this.Header as StackPanel;
                TextBlock aText = aPanel.Children[1] as TextBlock;
                if (aText != null)
                {
                    // Setting black first and then calling UpdateAccordingToStatus restores the
                    // colour the status asks for, such as white when selected or red when marked,
                    // so the hover colour never stays.
                    aText.Foreground = Brushes.Black;
                    this.UpdateAccordingToStatus();
                }
            }
            catch (System.Exception ex) { ExceptionHandler.Handle(ex); }
        }

        private void WPFTreeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WPFTreeViewItem aItem = sender as WPFTreeViewItem;
                // Only a click on the item's own icon toggles, and never while Ctrl is held, so
                // plain text clicks and Ctrl clicks stay free for selection. The click bubbles on
                // through the enclosing items, which leave it to the tree.
                if (aItem != null && e.Source == ((StackPanel)aItem.Header).Children[0] && !WPFParentTree.CtrlPressed)
                {
                    // The new state is the opposite of the current kOn bit: an item shown on is
                    // turned off and any other is turned on.
                    bool bOn = true;
                    if (aItem.HasStatus(TreeViewItemStatus.kOn))
                    {
                        bOn = false;
                    }
                    ParentTree.TurnItemsOnOff(aItem.tviName, bOn);
                }
            }
            catch (System.Exception ex) { ExceptionHandler.Handle(ex); }
        }
        private void WPFTreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            this.UpdateAccordingToStatus();
            // Marking the event handled stops the bubbling Expanded event from reaching enclosing
            // items, so only this item redraws its icon.
            e.Handled = true;
        }
        private void WPFTreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            this.UpdateAccordingToStatus();
            e.Handled = true;
        }
        #endregion

        #region properties
        public string TVIName
        {
            // Setting this does not redraw the header, so the shown text keeps the old name.
            get { return tviName; }
            set { tviName = value; }
        }
        public TreeViewItemType TVIType
        {
            get { return tviType; }
            set { tviType = value; }
        }
        public WPFTreeView WPFParentTree
        {
            get { return ParentTree; }
            set { ParentTree = value; }
        }
        #endregion

        /// <summary>
        /// Change the folder image
        /// </summary>
        /// <param name="sender">Tree Item</param>
        /// <param name="e"></param>
        public void UpdateImage(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike UpdateAccordingToStatus, this works on the sender. It shows the open
                // image only when the folder is expanded and has children, so an expanded empty
                // folder keeps the closed image. Senders that are not folders are left alone.
                WPFTreeViewItem aWPFItem = sender as WPFTreeViewItem;
                if (aWPFItem != null && aWPFItem.HasStatus(TreeViewItemStatus.kFolder))
                {
                    StackPanel aPanel = (aWPFItem.Header as StackPanel);
                    Image aImage = (Image)aPanel.Children[0];
                    if (aImage != null)
                    {
                        if (aWPFItem.IsExpanded && aWPFItem.Items.Count > 0)
                        {
                            aImage.Source = Utils.GetImageFromResource("FolderOpen", this.ParentTree);
                        }
                        else
                        {
                            aImage.Source = Utils.GetImageFromResource("FolderClosed", this.ParentTree);
                        }
                    }
                }
            }
            catch (System.Exception ex) { ExceptionHandler.Handle(ex); }
        }

        void UpdateAccordingToStatus()
        {
            try
            {
                StackPanel aPanel = this.Header as StackPanel;
                Image aImage = (Image)aPanel.Children[0];
                TextBlock aText = (TextBlock)aPanel.Children[1];

                // A folder switches icon on IsExpanded alone, shows white on dark gray when
                // selected and black otherwise, and is never bold, even with kActive set.
                if (this.HasStatus(TreeViewItemStatus.kFolder))
                {
                    if (aImage != null)
                    {
                        if (this.IsExpanded)
                        {
                            aImage.Source = Utils.GetImageFromResource("FolderOpen", this.ParentTree);
                        }
                        else
                        {
                            aImage.Source = Utils.GetImageFromResource("FolderClosed", this.ParentTree);
                        }
                    }
                    if (aText != null)
                    {
                        if (this.HasStatus(TreeViewItemStatus.kSelected))
                        {
                            aText.Background = Brushes.DarkGray;
                            aText.Foreground = Brushes.White;
                        }
                        else
                        {
                            aText.Foreground = Brushes.Black;
                            aText.Background = Brushes.Transparent;
                        }
                        aText.FontWeight = FontWeights.Normal;
                    }
                }
                else
                {
                    if (aImage != null)
                    {
                        if (this.ParentTree.TVType == TreeViewType.kStructure)
                        {
                            // Read-only wins over on: an item with both kReadOnly and kOn gets the
                            // read-only image.
                            if (this.HasStatus(TreeViewItemStatus.kReadOnly))
                            {
                                aImage.Source = Utils.GetImageFromResource("StructureReadOnly", ParentTree);
                            }
                            else if (this.HasStatus(TreeViewItemStatus.kOn))
                            {
                                aImage.Source = Utils.GetImageFromResource("StructureOn", ParentTree);
                            }
                            else
                            {
                                aImage.Source = Utils.GetImageFromResource("StructureOff", ParentTree);
                            }
                        }
                        else
                        {
                            if (this.HasStatus(TreeViewItemStatus.kReadOnly))
                            {
                                aImage.Source = Utils.GetImageFromResource("ViewReadOnly", ParentTree);

                            }
                            else if (this.HasStatus(TreeViewItemStatus.kOn))
                            {
                                aImage.Source = Utils.GetImageFromResource("ViewOn", ParentTree);
                            }
                            else
                            {
                                aImage.Source = Utils.GetImageFromResource("ViewOff", ParentTree);
                            }
                            if (this.HasStatus(TreeViewItemStatus.kMarked) && ParentTree.TVType == TreeViewType.kGroup)
                            {
                                aText.Foreground = Brushes.Red;
                            }
                            else if (this.HasStatus(TreeViewItemStatus.kReadOnly))
                            {
                                aText.Foreground = Brushes.DarkGray;
                            }
                            else
                            {
                                aText.Foreground = Brushes.Black;
                            }
                        }
                    }
                    // This block sets the final text colour, overriding any colour set above. The
                    // order is: selected gives white on dark gray, then marked gives red, then
                    // read-only gives gray, then black. For example, kOn | kReadOnly | kActive
                    // (0x000E) in a group tree gives the ViewReadOnly icon and gray bold text.
                    if (aText != null)
                    {
                        // The background is cleared first so that a deselected item loses its dark
                        // gray.
                        aText.Background = Brushes.Transparent;
                        if (this.HasStatus(TreeViewItemStatus.kSelected))
                        {
                            aText.Background = Brushes.DarkGray;
                            aText.Foreground = Brushes.White;
                        }
                        else if (this.HasStatus(TreeViewItemStatus.kMarked))
                        {
                            aText.Foreground = Brushes.Red;
                        }
                        else if (this.HasStatus(TreeViewItemStatus.kReadOnly))
                        {
                            aText.Foreground = Brushes.Gray;
                        }
                        else
                        {
                            aText.Foreground = Brushes.Black;
                        }
                        if(this.HasStatus(TreeViewItemStatus.kActive))
                        {
                            aText.FontWeight = FontWeights.Bold;
                        }
                        else
                        {
                            aText.FontWeight = FontWeights.Normal;
                        }
                    }
                }

            }
            catch (System.Exception ex) { ExceptionHandler.Handle(ex); }
        }

        public void AddStatus(TreeViewItemStatus status)
        {
            // HasStatus is true when any bit of its argument is set, so pass single values. With a
            // combined value, one bit already present makes the whole call do nothing.
            if (!HasStatus(status))
            {
                this.TVIStatus |= (int)status;
                UpdateAccordingToStatus();
            }
        }

        public void RemoveStatus(TreeViewItemStatus status)
        {
            // Removing a status the item lacks leaves the header untouched.
            if (HasStatus(status))
            {
                this.TVIStatus &= ~(int)status;
                UpdateAccordingToStatus();
            }
        }

        public bool HasStatus(TreeViewItemStatus status)
        {
            // For TVIStatus 0x0006 and kOn (0x0004), the AND gives 0x0004, so the result is true.
            return ((this.TVIStatus & (int)status) != 0);
        }

    }
}
