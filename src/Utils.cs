using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.ProjectExplorer.Properties;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
	/// <summary>
	/// Helpers and state shared by the palettes, the dialogs and the commands.
	/// </summary>
	static class Utils
	{
		/// <summary>
		/// The palettes of the current drawing, set by the containers when a drawing becomes current.
		/// </summary>
		public static StructuresControl CurrentStructuresControl;
		public static WorkPlanesControl CurrentWorkPlanesControl;

		/// <summary>
		/// Joined or separate palettes, and whether the first palette has set it yet.
		/// </summary>
		public static bool isSingle;
		public static bool singleChanged;

		/// <summary>
		/// The work planes panel's collapsed state, and whether the first panel has set it yet.
		/// </summary>
		public static bool wpCollapsed;
		public static bool wpCreated;

		/// <summary>
		/// The level creation dialog's system menu toggles and the values they keep.
		/// </summary>
		public static bool HoldCreateAbove;
		public static bool HoldHeight;
		public static bool lastLevelAbove = true;
		public static double FormLevelCreationDefaultHeight = AstorSettings.Instance.GetDefaultDouble("C0_LevelHeight");

		/// <summary>
		/// The text for the last check-out request, for when the check-out fails.
		/// </summary>
		public static string CheckOutErrorMessage { get; private set; }

		public static bool IsNotNull(this object value)
		{
			return value != null;
		}

		/// <summary>
		/// The text kept under the id's number in the resources; the fallback when there is none.
		/// </summary>
		public static string ReadPrompt(Strings id, string fallback)
		{
			string text = Resources.ResourceManager.GetString(((int)id).ToString(), Resources.Culture);
			return string.IsNullOrEmpty(text) ? fallback : text;
		}

		public static string GetFormTitle(string title)
		{
			return ReadPrompt(Strings.StringProjectExplorer, "Project explorer") + " - " + title;
		}

		public static void SetCheckOutErrorMessageInfo(Strings id, string fallback)
		{
			CheckOutErrorMessage = ReadPrompt(id, fallback);
		}

		/// <summary>
		/// In the order of LinkMethod.
		/// </summary>
		public static void GetWorkingPlaneLinkMethods(out List<string> methods)
		{
			methods = new List<string> { "By WCS Z axis", "By WCS XOY plane" };
		}

		/// <summary>
		/// Whether the level's main plane is parallel to XoY, so that the level has one altitude.
		/// </summary>
		public static bool IsLevelPlaneParallelWithXoY(LevelObject level)
		{
			return level.MainWorkingPlane.horizontal();
		}

		/// <summary>
		/// The level's name, followed by its altitude in the drawing's units when it has one.
		/// </summary>
		public static string GetLevelDisplayString(WPFTreeView tree, string levelName)
		{
			double altitude;
			if (!ProjectExplorerInquirer.GetLevelAltitude(ProjectExplorerInquirer.GetActiveStructureName(), levelName, out altitude))
				return levelName;

			using (OpenDatabase database = DocumentManager.GetCurrentDocument().CurrentDatabase)
			{
				return levelName + " (" + database.Units.GetUnit(Unit.eUnitType.kLength).GetDisplayString(altitude, false, false, false, false, ' ', false, false) + ")";
			}
		}

		/// <summary>
		/// Folders come first among a node's children, in alphabetical order.
		/// </summary>
		public static int GetFolderInsertPosition(string folderName, BuildingStructureTreeObjectData node)
		{
			int position = 0;
			while (position < node.Childs.Count && node.Childs[position].RelatedObject == null &&
				string.Compare(node.Childs[position].Name, folderName, StringComparison.CurrentCultureIgnoreCase) < 0)
			{
				position++;
			}
			return position;
		}

		/// <summary>
		/// A fixed folder, the work plane copy of a level folder, follows the same order, so that
		/// both trees list the folders alike.
		/// </summary>
		public static int GetFolderInsertPosition(string folderName, BuildingStructureTreeObjectData node, bool isAFixedFolder)
		{
			return GetFolderInsertPosition(folderName, node);
		}

		/// <summary>
		/// Items go at the end of a node's children.
		/// </summary>
		public static int GetItemInsertPosition(string itemName, BuildingStructureTreeObjectData node)
		{
			return node.Childs.Count;
		}

		public static int GetItemInsertPosition(string itemName, BuildingStructureTreeObjectData node, TreeViewType tvType)
		{
			return GetItemInsertPosition(itemName, node);
		}

		public static void FocusToAcad()
		{
			if (CurrentStructuresControl != null)
				CurrentStructuresControl.FocusToAcad();
			else if (CurrentWorkPlanesControl != null)
				CurrentWorkPlanesControl.FocusToAcad();
		}

		public static void SetStyle(FrameworkElement element, string key, FrameworkElement owner)
		{
			element.Style = (Style)owner.FindResource(key);
		}

		public static ImageSource GetImageFromResource(string key, FrameworkElement element)
		{
			return (ImageSource)element.FindResource(key);
		}

		/// <summary>
		/// An image, then the text: callers read Children[0] as the image and Children[1] as the text.
		/// </summary>
		public static StackPanel CreateStackPanelWithImageAndText(string text, string imageKey, FrameworkElement element)
		{
			StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
			panel.Children.Add(new Image { Source = GetImageFromResource(imageKey, element), Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });
			panel.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
			return panel;
		}

		/// <summary>
		/// The dialog opens over the palette: over its WPF window, or else over the host window
		/// that holds it.
		/// </summary>
		public static void SetWindowOwner(FrameworkElement control, Window window)
		{
			Window owner = Window.GetWindow(control);
			if (owner != null)
				window.Owner = owner;
			else if (PresentationSource.FromVisual(control) is HwndSource source)
				new WindowInteropHelper(window).Owner = source.Handle;
		}

		/// <summary>
		/// The tree of that kind in the current palettes; null when its palette is not there.
		/// </summary>
		public static WPFTreeView GetTree(TreeViewType type)
		{
			if (type == TreeViewType.kWorkPlane)
				return CurrentWorkPlanesControl?.treeViewWorkPlanes;
			if (CurrentStructuresControl == null)
				return null;

			switch (type)
			{
				case TreeViewType.kStructure: return CurrentStructuresControl.treeViewStructure;
				case TreeViewType.kModelView: return CurrentStructuresControl.treeViewModel;
				case TreeViewType.kLevel: return CurrentStructuresControl.treeViewLevel;
				case TreeViewType.kQuery: return CurrentStructuresControl.treeViewQueries;
				default: return CurrentStructuresControl.treeViewGroups;
			}
		}

		/// <summary>
		/// Fills the structures tree from the structure list.
		/// </summary>
		public static void SynchronizeWPFTreeWithAS(WPFTreeView tree, List<BuildingStructureObject> structures)
		{
			BuildingStructureTreeObjectData root = BuildingStructureTreeObjectData.CreateNewNode();
			foreach (BuildingStructureObject structure in structures)
			{
				BuildingStructureTreeObjectData node = BuildingStructureTreeObjectData.CreateNewNode();
				node.Name = structure.Parent.GetStructureName(structure);
				node.RelatedObject = structure;
				root.InsertChild(node, root.Childs.Count);
			}
			SynchronizeWPFTreeWithAS(tree, root);
		}

		/// <summary>
		/// Rebuilds the tree's items from the drawing's tree: a node without a related object is a
		/// folder. Folders that were open stay open and selected items stay selected, by name.
		/// </summary>
		public static void SynchronizeWPFTreeWithAS(WPFTreeView tree, BuildingStructureTreeObjectData root)
		{
			List<string> expanded = new List<string>();
			GetExpandedFolders(tree.Items, expanded);
			List<string> selected = tree.SelectedTVItems.OfType<WPFTreeViewItem>().Select(item => item.TVIName).ToList();

			tree.Items.Clear();
			// A new list, so that a caller walking the old selection can go on.
			tree.SelectedTVItems = [];
			tree.ActiveItem = null;
			if (root != null)
				AddItems(tree, tree.Items, root, BuildingStructureManager.getBuildingStructureManager()?.CurrentBSO, expanded, selected);
		}

		static void GetExpandedFolders(ItemCollection items, List<string> expanded)
		{
			foreach (WPFTreeViewItem item in items.OfType<WPFTreeViewItem>())
			{
				if (item.IsExpanded)
					expanded.Add(item.TVIName);
				GetExpandedFolders(item.Items, expanded);
			}
		}

		/// <summary>
		/// current: the current structure; it and its current level are the active items.
		/// </summary>
		static void AddItems(WPFTreeView tree, ItemCollection items, BuildingStructureTreeObjectData node, BuildingStructureObject current, List<string> expanded, List<string> selected)
		{
			foreach (BuildingStructureTreeObjectData child in node.Childs)
			{
				object related = child.RelatedObject;
				WPFTreeViewItem item = new WPFTreeViewItem(child.Name, tree, related == null ? TreeViewItemType.kFolder : GetItemType(tree.TVType));
				items.Add(item);
				if (related == null)
				{
					AddItems(tree, item.Items, child, current, expanded, selected);
					item.IsExpanded = expanded.Contains(child.Name);
				}
				else
				{
					int visible = related switch
					{
						LevelObject level => level.ModelView?.Visible ?? 0,
						ModelViewObject modelView => modelView.Visible,
						ObjectsQuery query => query.Visible,
						ObjectsGroup group => group.Visible,
						WorkingPlane workPlane => workPlane.Visible,
						_ => 0
					};
					bool active = related == current || (current != null && related == current.CurrentLevel);
					// The current structure has no visibility of its own and shows on.
					if (visible != 0 || related == current)
						item.AddStatus(TreeViewItemStatus.kOn);
					if (active)
					{
						item.AddStatus(TreeViewItemStatus.kActive);
						tree.ActiveItem = item;
					}
					if ((related as ConstructionElement)?.IsReadOnlyInWorkingDb() == true)
						item.AddStatus(TreeViewItemStatus.kReadOnly);
				}
				if (selected.Contains(child.Name))
				{
					item.AddStatus(TreeViewItemStatus.kSelected);
					tree.SelectedTVItems.Add(item);
				}
			}
		}

		static TreeViewItemType GetItemType(TreeViewType type)
		{
			switch (type)
			{
				case TreeViewType.kStructure: return TreeViewItemType.kStructure;
				case TreeViewType.kModelView: return TreeViewItemType.kModelView;
				case TreeViewType.kLevel: return TreeViewItemType.kLevel;
				case TreeViewType.kQuery: return TreeViewItemType.kQuery;
				case TreeViewType.kGroup: return TreeViewItemType.kGroups;
				default: return TreeViewItemType.kWorkPlane;
			}
		}
	}
}
