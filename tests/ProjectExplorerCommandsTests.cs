using System.Linq;
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.ProjectExplorer;
using Xunit;

namespace ProjectExplorer.Tests
{
	public class ProjectExplorerCommandsTests : DrawingTests
	{
		void Levels(params string[] names)
		{
			foreach (var name in names)
				LevelObject.Create(_structure.LevelTreeObject, name, 0, null, null);
		}

		BuildingStructureTreeObjectData LevelRoot => _structure.LevelTreeObject.TreeRoot;

		static string[] Names(BuildingStructureTreeObjectData node)
		{
			return node.Childs.Select(child => child.Name).ToArray();
		}

		BuildingStructureTreeObjectData Folder(string name, BuildingStructureTreeObjectData parent = null)
		{
			return ProjectExplorerCommands.CreateFolder(StructureName, name, parent, TreeViewType.kLevel);
		}

		[Fact]
		public void CreatedFoldersComeBeforeTheItemsInAlphabeticalOrder()
		{
			Levels("Level 1", "Level 2");

			var beta = Folder("Beta");
			Folder("gamma");
			Folder("Alpha");
			var inner = Folder("Inner", beta);
			var planeFolder = ProjectExplorerCommands.CreateFolder(StructureName, "Beta", null, TreeViewType.kWorkPlane, true);

			Assert.Equal(new[] { "Alpha", "Beta", "gamma", "Level 1", "Level 2" }, Names(LevelRoot));
			Assert.Equal(new[] { inner }, beta.Childs);
			Assert.Null(inner.RelatedObject);
			Assert.Same(planeFolder, _structure.WorkingPlaneTreeObject.TreeRoot.Childs[0]);
			Assert.Equal(0, _drawing.LockCount);
		}

		[Fact]
		public void ItemsDroppedOnAFolderGoToItsEndAndFoldersAmongItsFolders()
		{
			Levels("Level 1", "Level 2", "Level 3");
			var target = Folder("Target");
			Folder("C", target);
			Folder("A", target);
			Folder("B");
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 3", "Target", true);
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 1", "Target", false);

			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "B", "Target", true);

			Assert.Equal(new[] { "A", "B", "C", "Level 3", "Level 1" }, Names(target));
			Assert.Equal(new[] { "Target", "Level 2" }, Names(LevelRoot));

			var groups = _structure.GroupsTreeObject;
			ObjectsGroup.create(groups, "Group 1");
			ObjectsGroup.create(groups, "Group 2");
			var groupFolder = ProjectExplorerCommands.CreateFolder(StructureName, "Beams", null, TreeViewType.kGroup);
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kGroup, "Group 2", "Beams", true);
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kGroup, "Group 1", "Beams", true);
			Assert.Equal(new[] { "Group 2", "Group 1" }, Names(groupFolder));
		}

		[Fact]
		public void ItemsDroppedBesideAnItemGoAboveOrBelowItAndFoldersAmongTheFolders()
		{
			Levels("Level 1", "Level 2", "Level 3", "Level 4");
			var inside = Folder("Inside");
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 1", "Inside", true);
			Folder("Z");

			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 2", "Level 1", true);
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 3", "Level 1", false);
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Z", "Level 1", true);

			Assert.Equal(new[] { "Z", "Level 3", "Level 1", "Level 2" }, Names(inside));
			Assert.Equal(new[] { "Inside", "Level 4" }, Names(LevelRoot));
		}

		[Fact]
		public void ADropWithNoDestinationGoesToTheRootAndOneWithAnUnknownNameChangesNothing()
		{
			Levels("Level 1", "Level 2");
			var folder = Folder("Folder");
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 1", "Folder", true);

			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 9", "Folder", true);
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 2", "Folder 9", true);
			Assert.Equal(new[] { "Folder", "Level 2" }, Names(LevelRoot));

			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 1", null, true);
			Assert.Equal(new[] { "Folder", "Level 2", "Level 1" }, Names(LevelRoot));
			Assert.Empty(folder.Childs);
			Assert.Equal(0, _drawing.LockCount);
		}

		[Fact]
		public void RemovingANodeTakesItFromItsParentInThatTreeOnly()
		{
			Levels("Level 1", "Level 2");
			var folder = Folder("Folder");
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 1", "Folder", true);

			ProjectExplorerCommands.RemoveTreeNode(StructureName, TreeViewType.kLevel, "Level 1");
			ProjectExplorerCommands.RemoveTreeNode(StructureName, TreeViewType.kLevel, "Level 9");

			Assert.Empty(folder.Childs);
			Assert.Equal(new[] { "Folder", "Level 2" }, Names(LevelRoot));
			Assert.Equal(new[] { "Level 1", "Level 2" }, Names(_structure.WorkingPlaneTreeObject.TreeRoot));

			ProjectExplorerCommands.RemoveTreeNode(StructureName, TreeViewType.kLevel, "Folder");
			Assert.Equal(new[] { "Level 2" }, Names(LevelRoot));
		}
	}
}
