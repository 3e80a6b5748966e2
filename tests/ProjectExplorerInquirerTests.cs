/*
 * Exercises the static queries of ProjectExplorerInquirer against the inherited _drawing and
 * _structure, with levels made by the inherited Level helper and folders built by the local Folder
 * helper. Each test first shapes the level, group or query trees and sets working-database flags
 * such as ReadOnlyInWorkingDb and PartialCOInWorkingDb. It then asserts what the inquirer reports:
 * tree lookups, folder, item and panel check-out states, highest and lowest levels, altitudes,
 * base levels and level indexes. Some tests also require that a query leaves LockCount at zero and
 * every recorded transaction committed.
 */
using System;
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.ProjectExplorer;
using Xunit;

namespace ProjectExplorer.Tests
{
	public class ProjectExplorerInquirerTests : DrawingTests
	{
		/// <summary>A folder node under the parent, holding the nodes of the named items, taken from the level tree's root.</summary>
		BuildingStructureTreeObjectData Folder(BuildingStructureTreeObjectData parent, string name, params string[] itemNames)
		{
			// Nodes are always taken from the level tree's root, so every named item must still
			// sit directly under the root; a name already moved into another folder is no longer
			// there to find.
			var root = _structure.LevelTreeObject.TreeRoot;
			var folder = BuildingStructureTreeObjectData.CreateNewNode();
			folder.Name = name;
			// Inserting at Childs.Count appends, so folders follow the parent's existing children
			// in creation order.
			parent.InsertChild(folder, parent.Childs.Count);
			foreach (var itemName in itemNames)
			{
				var node = root.Childs.Find(child => child.Name == itemName);
				// The node is detached from the root before it is inserted, so it has a single
				// parent and the inquirer's parent lookups see the folder rather than the root.
				root.RemoveChild(node);
				folder.InsertChild(node, folder.Childs.Count);
			}
			return folder;
		}

		[Fact]
		public void EachDrawingHasItsOwnPalettesAndAnEmptyOneIsGivenAStructure()
		{
			// The test drawing's manager is captured before switching documents, so it can be
			// compared with the new document's manager and with the one returned after switching
			// back.
			var first = ProjectExplorerInquirer.GetCurrentBuildingStructureManager();
			var empty = new Document();
			DocumentManager.SetCurrentDocument(empty);
			var second = ProjectExplorerInquirer.GetCurrentBuildingStructureManager();

			// As the structures tree's fill does on a drawing with no structure and none current.
			Assert.Empty(ProjectExplorerInquirer.GetStructures());
			Assert.Equal("", ProjectExplorerInquirer.GetActiveStructureName());
			// The structure is activated by the name its parent list reports for the first entry
			// rather than by the literal given to CreateStructure; the next assertion shows the
			// two agree.
			ProjectExplorerCommands.CreateStructure("Structure 1");
			var structures = ProjectExplorerInquirer.GetStructures();
			ProjectExplorerCommands.ActivateStructure(structures[0].Parent.GetStructureName(structures[0]));
			Assert.Equal("Structure 1", ProjectExplorerInquirer.GetActiveStructureName());
			// Creating and activating a structure through the new document must leave no lock on
			// it.
			Assert.Equal(0, empty.LockCount);

			// The containers keep each drawing's palettes under its manager's id.
			DocumentManager.SetCurrentDocument(_drawing);
			// second was read while the empty document was current: it must be a real pointer,
			// differ from first, and the first drawing's manager must be unchanged once that
			// drawing is current again.
			Assert.NotEqual(IntPtr.Zero, second);
			Assert.NotEqual(first, second);
			Assert.Equal(first, ProjectExplorerInquirer.GetCurrentBuildingStructureManager());
		}

		[Fact]
		public void FindsANodeAndItsParentAtAnyDepth()
		{
			Level("Level 1", 0);
			Level("Level 2", 3000);
			var root = _structure.LevelTreeObject.TreeRoot;
			var outer = Folder(root, "Outer");
			// Resulting tree: the root holds Level 1 and Outer, Outer holds Inner, and Inner holds
			// Level 2, so the lookups below must search below the first level.
			var inner = Folder(outer, "Inner", "Level 2");

			Assert.Same(inner.Childs[0], ProjectExplorerInquirer.GetTreeNode(root, "Level 2"));
			Assert.Same(inner, ProjectExplorerInquirer.GetTreeParentNode(root, "Level 2"));
			Assert.Same(inner, ProjectExplorerInquirer.GetTreeNode(root, "Inner"));
			Assert.Same(outer, ProjectExplorerInquirer.GetTreeParentNode(root, "Inner"));
			// Level 1 was never moved into a folder, so its parent is the root itself.
			Assert.Same(root, ProjectExplorerInquirer.GetTreeParentNode(root, "Level 1"));
			Assert.Same(root, ProjectExplorerInquirer.GetTreeNode(root, root.Name));
			// The root can be found by its own name, but it has no parent, so the parent lookup
			// gives null.
			Assert.Null(ProjectExplorerInquirer.GetTreeParentNode(root, root.Name));
			Assert.Null(ProjectExplorerInquirer.GetTreeNode(root, "Level 3"));
			Assert.Null(ProjectExplorerInquirer.GetTreeParentNode(root, "Level 3"));
			// A null tree gives null instead of throwing.
			Assert.Null(ProjectExplorerInquirer.GetTreeNode(null, "Level 1"));
		}

		[Fact]
		public void AFolderIsCheckedOutWhenAllOrSomeOfItsItemsAre()
		{
			// Folder states are only reported while the drawing is connected to multiuser; the
			// last assertion shows a disconnected drawing reading kNotConnected.
			_drawing.ConnectedToMultiuser = true;
			var levels = new[] { Level("Level 1", 0), Level("Level 2", 3000), Level("Level 3", 6000), Level("Level 4", 9000) };
			var root = _structure.LevelTreeObject.TreeRoot;
			Folder(root, "Ground", "Level 1", "Level 2");
			Folder(root, "Top", "Level 3", "Level 4");
			Folder(root, "Empty");
			levels[1].PartialCOInWorkingDb = true;
			levels[2].ReadOnlyInWorkingDb = true;
			levels[3].ReadOnlyInWorkingDb = true;

			// Ground has Level 1 fully checked out and Level 2 partial, giving some; Top has both
			// levels read-only, giving none; a folder with no items also reads none.
			Assert.Equal(FolderCheckOutStatus.kSomeCheckedOut, ProjectExplorerInquirer.GetFolderCheckOutStatus(StructureName, "Ground", TreeViewType.kLevel));
			Assert.Equal(FolderCheckOutStatus.kNoneCheckedOut, ProjectExplorerInquirer.GetFolderCheckOutStatus(StructureName, "Top", TreeViewType.kLevel));
			Assert.Equal(FolderCheckOutStatus.kNoneCheckedOut, ProjectExplorerInquirer.GetFolderCheckOutStatus(StructureName, "Empty", TreeViewType.kLevel));

			levels[1].PartialCOInWorkingDb = false;
			// With Level 2 no longer partial, both items in Ground count as checked out.
			Assert.Equal(FolderCheckOutStatus.kAllCheckedOut, ProjectExplorerInquirer.GetFolderCheckOutStatus(StructureName, "Ground", TreeViewType.kLevel));
			// A folder name that is not in the tree reads kNotConnected, the same as a
			// disconnected drawing.
			Assert.Equal(FolderCheckOutStatus.kNotConnected, ProjectExplorerInquirer.GetFolderCheckOutStatus(StructureName, "Basement", TreeViewType.kLevel));

			_drawing.ConnectedToMultiuser = false;
			Assert.Equal(FolderCheckOutStatus.kNotConnected, ProjectExplorerInquirer.GetFolderCheckOutStatus(StructureName, "Ground", TreeViewType.kLevel));
		}

		[Fact]
		public void AFolderTakesTheStateOfItsSubfoldersAndLeavesTheDrawingUnlocked()
		{
			_drawing.ConnectedToMultiuser = true;
			var levels = new[] { Level("Level 1", 0), Level("Level 2", 3000), Level("Level 3", 6000) };
			var root = _structure.LevelTreeObject.TreeRoot;
			var building = Folder(root, "Building", "Level 1");
			// Building holds Level 1 directly and Upper as a subfolder with Levels 2 and 3, so its
			// state must include items reached through the subfolder.
			Folder(building, "Upper", "Level 2", "Level 3");

			Assert.Equal(FolderCheckOutStatus.kAllCheckedOut, ProjectExplorerInquirer.GetFolderCheckOutStatus(StructureName, "Building", TreeViewType.kLevel));

			levels[2].ReadOnlyInWorkingDb = true;
			// Making Level 3 read-only, two folders down, turns Building from all to some checked
			// out.
			Assert.Equal(FolderCheckOutStatus.kSomeCheckedOut, ProjectExplorerInquirer.GetFolderCheckOutStatus(StructureName, "Building", TreeViewType.kLevel));
			// The query must leave no lock behind, and every transaction recorded on the drawing
			// must be committed.
			Assert.Equal(0, _drawing.LockCount);
			Assert.All(_drawing.Transactions, transaction => Assert.True(transaction.IsCommitted));
		}

		[Fact]
		public void TheHighestAndLowestLevelsLeaveOutTiltedOnes()
		{
			Level("Level 1", 0);
			var second = Level("Level 2", 3000);
			var third = Level("Level 3", 3000);
			Level("Tilted high", 9000).MainWorkingPlane.IsHorizontal = false;
			var basement = Level("Basement", -3000);
			Level("Tilted low", -6000).MainWorkingPlane.IsHorizontal = false;

			// Level 2 and Level 3 tie at 3000 and the earlier one is expected; the tilted levels
			// at 9000 and -6000 would otherwise win, so only horizontal main planes may count.
			Assert.Same(second, ProjectExplorerInquirer.GetHighestLevel(StructureName));
			Assert.Same(basement, ProjectExplorerInquirer.GetLowestLevel(StructureName));

			// Raising Level 3 to 6000 makes it the single highest horizontal level.
			third.MoveMainPlaneToAbsoluteHeight(6000);
			Assert.Same(third, ProjectExplorerInquirer.GetHighestLevel(StructureName));
			// A structure name that does not exist gives null.
			Assert.Null(ProjectExplorerInquirer.GetHighestLevel("Structure 2"));
		}

		[Fact]
		public void ALevelHasAnAltitudeOnlyWhenItIsParallelToXoY()
		{
			// The level dialogs' length boxes (TextBoxWithUnits) start from this altitude and show
			// it in the drawing's units; it comes in the drawing's lengths whatever those are.
			_drawing.Units = new UnitsSet(new Unit("m", 1000));
			Level("Level 1", 3500);
			Level("Tilted", 6000).MainWorkingPlane.IsHorizontal = false;

			Assert.True(ProjectExplorerInquirer.GetLevelAltitude(StructureName, "Level 1", out var altitude));
			Assert.Equal(3500, altitude);
			// A level whose plane is not horizontal gives false, as does an unknown level, and the
			// out value is then zero.
			Assert.False(ProjectExplorerInquirer.GetLevelAltitude(StructureName, "Tilted", out altitude));
			Assert.False(ProjectExplorerInquirer.GetLevelAltitude(StructureName, "Level 2", out altitude));
			Assert.Equal(0, altitude);
		}

		[Fact]
		public void ABaseLevelHasLevelsAboveIt()
		{
			var ground = Level("Ground", 0);
			// Passing ground as the third argument is what makes First have a base level and
			// Ground be one, as the assertions below require.
			Level("First", 3000, ground);

			Assert.True(ProjectExplorerInquirer.LevelIsABaseLevel(StructureName, "Ground"));
			Assert.False(ProjectExplorerInquirer.LevelIsABaseLevel(StructureName, "First"));
			Assert.True(ProjectExplorerInquirer.LevelHasABaseLevel(StructureName, "First"));
			Assert.False(ProjectExplorerInquirer.LevelHasABaseLevel(StructureName, "Ground"));
			// Unknown level or structure names answer false rather than throwing.
			Assert.False(ProjectExplorerInquirer.LevelIsABaseLevel(StructureName, "Second"));
			Assert.False(ProjectExplorerInquirer.LevelHasABaseLevel("Structure 2", "First"));
		}

		[Fact]
		public void TheNextLevelIndexFollowsTheLastOneUsed()
		{
			// A structure whose last index was never set starts at 0.
			Assert.Equal(0, ProjectExplorerInquirer.GetNextLevelIndex(StructureName));

			ProjectExplorerInquirer.SetLastLevelIndex(StructureName, 5);
			ProjectExplorerInquirer.SetLastLevelIndex("Structure 2", 8);

			// The next index is the last one plus one, so 5 gives 6; Structure 2 is not a
			// structure of the drawing, so the 8 set on it is not kept and it still reads 0.
			Assert.Equal(6, ProjectExplorerInquirer.GetNextLevelIndex(StructureName));
			Assert.Equal(0, ProjectExplorerInquirer.GetNextLevelIndex("Structure 2"));
		}

		[Fact]
		public void AnItemIsCheckedOutWhenItIsNeitherReadOnlyNorPartial()
		{
			var level = Level("Level 1", 0);
			var group = ObjectsGroup.create(_structure.GroupsTreeObject, "Beams");

			// New items are checked out, but a level name asked for as kGroups finds no group and
			// answers false.
			Assert.True(ProjectExplorerInquirer.IsItemCheckedOut(StructureName, "Level 1", TreeViewItemType.kLevel));
			// For kStructure the answer follows the structure manager's list object: true here,
			// false once its PartialCOInWorkingDb is set below.
			Assert.True(ProjectExplorerInquirer.IsItemCheckedOut("", "", TreeViewItemType.kStructure));
			Assert.False(ProjectExplorerInquirer.IsItemCheckedOut(StructureName, "Level 1", TreeViewItemType.kGroups));

			level.PartialCOInWorkingDb = true;
			group.ReadOnlyInWorkingDb = true;
			_drawing.StructureManager.ListObject.PartialCOInWorkingDb = true;
			Assert.False(ProjectExplorerInquirer.IsItemCheckedOut(StructureName, "Level 1", TreeViewItemType.kLevel));
			// A partial level counts as partially checked out but not checked out; the read-only
			// group counts as neither.
			Assert.True(ProjectExplorerInquirer.IsItemPartiallyCheckedOut(StructureName, "Level 1", TreeViewItemType.kLevel));
			Assert.False(ProjectExplorerInquirer.IsItemCheckedOut(StructureName, "Beams", TreeViewItemType.kGroups));
			Assert.False(ProjectExplorerInquirer.IsItemPartiallyCheckedOut(StructureName, "Beams", TreeViewItemType.kGroups));
			Assert.False(ProjectExplorerInquirer.IsItemCheckedOut("", "", TreeViewItemType.kStructure));
			Assert.False(ProjectExplorerInquirer.IsItemPartiallyCheckedOut(StructureName, "", TreeViewItemType.kStructure));

			// A group's content: complete when every object is, partial when any object is.
			group.LinkedObjects.Add(new ConstructionElement());
			// One plain element makes the content complete and not partial.
			Assert.True(ProjectExplorerInquirer.IsGroupContentCheckedOut(StructureName, "Beams"));
			Assert.False(ProjectExplorerInquirer.IsGroupContentPartiallyCheckedOut(StructureName, "Beams"));
			// Adding a partial element breaks the complete state and makes the content partial.
			group.LinkedObjects.Add(new ConstructionElement { PartialCOInWorkingDb = true });
			Assert.False(ProjectExplorerInquirer.IsGroupContentCheckedOut(StructureName, "Beams"));
			Assert.True(ProjectExplorerInquirer.IsGroupContentPartiallyCheckedOut(StructureName, "Beams"));
		}

		[Fact]
		public void APanelIsCheckedOutByItsWholeTree()
		{
			// Each panel type follows one tree of the structure: read-only groups make that panel
			// neither checked out nor partial, partial queries make that panel partial only, and
			// the untouched level panel stays checked out.
			_structure.GroupsTreeObject.ReadOnlyInWorkingDb = true;
			_structure.QueriesTreeObject.PartialCOInWorkingDb = true;

			Assert.True(ProjectExplorerInquirer.IsPanelCheckedOut(StructureName, TreeViewItemType.kLevel));
			Assert.True(ProjectExplorerInquirer.IsPanelCheckedOut("", TreeViewItemType.kStructure));
			Assert.False(ProjectExplorerInquirer.IsPanelCheckedOut(StructureName, TreeViewItemType.kGroups));
			Assert.False(ProjectExplorerInquirer.IsPanelCheckedOut(StructureName, TreeViewItemType.kQuery));
			Assert.True(ProjectExplorerInquirer.IsPanelPartiallyCheckedOut(StructureName, TreeViewItemType.kQuery));
			Assert.False(ProjectExplorerInquirer.IsPanelPartiallyCheckedOut(StructureName, TreeViewItemType.kGroups));
			// A structure name that does not exist answers false.
			Assert.False(ProjectExplorerInquirer.IsPanelCheckedOut("Structure 2", TreeViewItemType.kLevel));
		}
	}
}
