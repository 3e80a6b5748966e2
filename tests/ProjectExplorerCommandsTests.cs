/*
 * Drives the palette commands against a drawing held in memory, which DrawingTests sets up.
 * Results are read back from the structure trees, the drawing's recorded command lines, its
 * Selection and Marked lists, and its lock count. Structures, levels, model views, groups, queries
 * and work planes are created, switched, checked out, deleted and moved in the tree. The tests
 * assert both the effect in memory and the exact command text. Unknown names are passed throughout
 * to show that such calls record nothing, change nothing, or return false or null. Many tests end
 * on a zero lock count, showing that no command leaves the drawing locked.
 */
using System.Linq;
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.ProjectExplorer;
using Xunit;

namespace ProjectExplorer.Tests
{
	public class ProjectExplorerCommandsTests : DrawingTests
	{
		/// <summary>
		/// Every level is at altitude 0 with no level below it, because the folder and drop tests
		/// depend only on names and tree order.
		/// </summary>
		void Levels(params string[] names)
		{
			foreach (var name in names)
				Level(name, 0);
		}

		/// <summary>
		/// Folders and levels appear as children of this node, in display order.
		/// </summary>
		BuildingStructureTreeObjectData LevelRoot => _structure.LevelTreeObject.TreeRoot;

		/// <summary>
		/// Returns the children's names in order, so order checks compare plain strings.
		/// </summary>
		static string[] Names(BuildingStructureTreeObjectData node)
		{
			return node.Childs.Select(child => child.Name).ToArray();
		}

		/// <summary>
		/// Creates the folder in the base structure's level tree. With a null parent it goes under
		/// the root.
		/// </summary>
		BuildingStructureTreeObjectData Folder(string name, BuildingStructureTreeObjectData parent = null)
		{
			return ProjectExplorerCommands.CreateFolder(StructureName, name, parent, TreeViewType.kLevel);
		}

		/// <summary>An item with two objects linked to it.</summary>
		static T Linked<T>(T item) where T : ConstructionElement
		{
			// Two links let the copy test check that the count carries over, and let the select
			// and mark tests compare whole lists.
			item.LinkedObjects.Add(new ConstructionElement());
			item.LinkedObjects.Add(new ConstructionElement());
			return item;
		}

		/// <summary>The command line that checks the object out of the shared database by its id.</summary>
		static string CheckOut(string mode, ConstructionElement element)
		{
			// The tests pass "complete" or "partial" as the mode. The id is the object's old
			// numeric id, so the expected text follows whatever id the drawing assigned.
			return "AstM4XRefGetStructure \"" + mode + "\" nofilter singleID " + element.GetObjectId().AsOldId();
		}

		[Fact]
		public void StructuresAreAddedActivatedCheckedOutAndRemovedByName()
		{
			ProjectExplorerCommands.CreateStructure("Structure 2");
			ProjectExplorerCommands.CreateStructure("Structure 3");
			var list = _drawing.StructureManager.ListObject;
			var second = list.GetStructure("Structure 2");

			ProjectExplorerCommands.ActivateStructure("Structure 2");
			Assert.Equal("Structure 2", ProjectExplorerInquirer.GetActiveStructureName());

			// Checking out a structure uses that structure's own id with complete, and an unknown
			// name records nothing. The structure panel uses the structure list's id and takes an
			// empty structure name.
			ProjectExplorerCommands.CheckOutObject("Structure 2", "Structure 2", TreeViewItemType.kStructure, false);
			ProjectExplorerCommands.CheckOutObject("Structure 9", "Structure 9", TreeViewItemType.kStructure, false);
			ProjectExplorerCommands.CheckOutPanel("", TreeViewType.kStructure);
			Assert.Equal(new[] { CheckOut("complete", second), CheckOut("complete", list) }, _drawing.CommandLines);

			// Deleting the active structure leaves none active, so the name reads as empty. The
			// unknown name is ignored, and the remaining structures keep their creation order.
			ProjectExplorerCommands.DeleteStructure("Structure 2");
			ProjectExplorerCommands.DeleteStructure("Structure 9");
			Assert.Equal(new[] { "Structure 1", "Structure 3" }, ProjectExplorerInquirer.GetStructures().Select(list.GetStructureName));
			Assert.Equal("", ProjectExplorerInquirer.GetActiveStructureName());

			// Activating an unknown name after a valid one clears the active structure rather than
			// keeping Structure 3.
			ProjectExplorerCommands.ActivateStructure("Structure 3");
			ProjectExplorerCommands.ActivateStructure("Structure 9");
			Assert.Equal("", ProjectExplorerInquirer.GetActiveStructureName());
			Assert.Equal(0, _drawing.LockCount);
		}

		[Fact]
		public void LevelsAreCreatedAboveAndBelowAReferenceAndCopied()
		{
			// The ground level is at altitude 0 with no level below it.
			var ground = Level("Level 1", 0);

			// As the level dialog's OK does: the level at its altitude, then its node beside the reference.
			var upper = ProjectExplorerCommands.CreateLevelAbove(StructureName, "Level 2", 3000, "Level 1", 3000);
			// When the destination is an item, false puts the dropped node above it and true puts
			// it below, which gives the order Level 2, Level 1, Basement.
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 2", "Level 1", false);
			// Basement ends up at altitude -2500, that is, 2500 under Level 1 at 0, and it becomes
			// Level 1's level below.
			var basement = ProjectExplorerCommands.CreateLevelBelow(StructureName, "Basement", 2500, -2500, "Level 1");
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Basement", "Level 1", true);

			Assert.Equal(new[] { "Level 2", "Level 1", "Basement" }, Names(LevelRoot));
			Assert.Same(ground, upper.LevelBelow);
			Assert.Same(basement, ground.LevelBelow);
			Assert.True(ProjectExplorerInquirer.GetLevelAltitude(StructureName, "Basement", out var altitude));
			Assert.Equal(-2500, altitude);

			// Copying Level 2 (at 3000) above gives Level 3 at 6000. Its level below is Level 2,
			// and it carries Level 2's two linked objects.
			var copy = ProjectExplorerCommands.CopyLevelAbove(Linked(upper), "Level 3", 6000);
			ProjectExplorerCommands.CopyLevelBelow(basement, "Level 4", -5000);
			Assert.Same(upper, copy.LevelBelow);
			Assert.Equal(2, copy.LinkedObjects.Count);
			Assert.True(ProjectExplorerInquirer.GetLevelAltitude(StructureName, "Level 4", out altitude));
			Assert.Equal(-5000, altitude);

			// An unknown structure gives null and adds no level. GetLevels then lists levels in
			// creation order, not in tree order.
			Assert.Null(ProjectExplorerCommands.CreateLevelAbove("Structure 2", "Level 5", 3000, "Level 1", 9000));
			Assert.Equal(new[] { "Level 1", "Level 2", "Basement", "Level 3", "Level 4" }, ProjectExplorerInquirer.GetLevels(StructureName));
			Assert.Equal(0, _drawing.LockCount);
		}

		[Fact]
		public void ALevelIsMadeCurrentUnlessReadOnlyAndTurnedOnAndOffAlone()
		{
			var first = Level("Level 1", 0);
			var second = Level("Level 2", 3000);

			Assert.True(ProjectExplorerCommands.ActivateLevel(StructureName, "Level 2"));
			first.ReadOnlyInWorkingDb = true;
			// Level 1 is read-only in the working database, so it cannot be made current. Each
			// failed activation leaves Level 2 current.
			Assert.False(ProjectExplorerCommands.ActivateLevel(StructureName, "Level 1"));
			Assert.False(ProjectExplorerCommands.ActivateLevel("Structure 2", "Level 1"));
			Assert.Same(second, _structure.CurrentLevel);
			// Deactivating passes an empty name.
			Assert.True(ProjectExplorerCommands.ActivateLevel(StructureName, ""));
			Assert.Null(_structure.CurrentLevel);

			// Switching a level changes only its model view's Visible flag.
			ProjectExplorerCommands.TurnItemOnOff("Level 2", false, TreeViewType.kLevel);
			Assert.Equal(new[] { 1, 0 }, new[] { first.ModelView.Visible, second.ModelView.Visible });
			// Turning all levels off and then Level 1 on leaves only Level 1 visible, which shows
			// the single switch leaves the other levels alone.
			ProjectExplorerCommands.TurnAllLevelsOnOff(StructureName, false);
			ProjectExplorerCommands.TurnItemOnOff("Level 1", true, TreeViewType.kLevel);
			Assert.Equal(new[] { 1, 0 }, new[] { first.ModelView.Visible, second.ModelView.Visible });
			ProjectExplorerCommands.TurnAllLevelsOnOff(StructureName, true);
			Assert.Equal(new[] { 1, 1 }, new[] { first.ModelView.Visible, second.ModelView.Visible });

			// Items are switched in the current structure only.
			_drawing.StructureManager.CurrentBSO = null;
			// Level 1 stays at 1 because no structure is current.
			ProjectExplorerCommands.TurnItemOnOff("Level 1", false, TreeViewType.kLevel);
			Assert.Equal(1, first.ModelView.Visible);
			Assert.Equal(0, _drawing.LockCount);
		}

		[Fact]
		public void ALevelIsDeletedWithOrWithoutItsObjectsAndCheckedOutByCommandLine()
		{
			var first = Level("Level 1", 0);
			Level("Roof \"A\"\r\n", 3000);

			// The quotes and line break are stripped from the level name, and the name is wrapped
			// in quotes. True gives Y and false gives N. The unknown Level 9 records nothing.
			ProjectExplorerCommands.DeleteLevel(StructureName, "Roof \"A\"\r\n", true);
			ProjectExplorerCommands.DeleteLevel(StructureName, "Level 1", false);
			ProjectExplorerCommands.DeleteLevel(StructureName, "Level 9", true);
			// Check-out with false records complete and with true records partial, both by Level
			// 1's id. The unknown level records nothing, and the level panel uses the level tree's
			// id.
			ProjectExplorerCommands.CheckOutObject(StructureName, "Level 1", TreeViewItemType.kLevel, false);
			ProjectExplorerCommands.CheckOutObject(StructureName, "Level 1", TreeViewItemType.kLevel, true);
			ProjectExplorerCommands.CheckOutObject(StructureName, "Level 9", TreeViewItemType.kLevel, true);
			ProjectExplorerCommands.CheckOutPanel(StructureName, TreeViewType.kLevel);

			Assert.Equal(new[]
			{
				"AstM11CommDeleteLevel \"Roof A\" Y",
				"AstM11CommDeleteLevel \"Level 1\" N",
				CheckOut("complete", first),
				CheckOut("partial", first),
				CheckOut("complete", _structure.LevelTreeObject),
			}, _drawing.CommandLines);
		}

		[Fact]
		public void TheLevelsElementsAreSelectedAndMarked()
		{
			var first = Linked(Level("Level 1", 0));
			Linked(Level("Level 2", 3000));

			// The unknown level returns false. Selecting and marking Level 1 fill Selection and
			// Marked with exactly its two linked objects, so Level 2's objects stay out.
			Assert.False(ProjectExplorerCommands.SelectLevelElements(StructureName, "Level 9"));
			Assert.True(ProjectExplorerCommands.SelectLevelElements(StructureName, "Level 1"));
			Assert.True(ProjectExplorerCommands.MarkLevelElements(StructureName, "Level 1"));

			Assert.Equal(first.LinkedObjects, _drawing.Selection);
			Assert.Equal(first.LinkedObjects, _drawing.Marked);
		}

		[Fact]
		public void ModelViewsAreShownEditedSwitchedAndCheckedOut()
		{
			var front = new ModelViewObject();
			var back = new ModelViewObject();
			_structure.ModelViewsTreeObject.Add(front, "Front");
			_structure.ModelViewsTreeObject.Add(back, "Back");

			// Only the command line is recorded for the new view.
			ProjectExplorerCommands.CreateModelView();
			// The properties: the view is selected, then the host's dialog asked for.
			Assert.False(ProjectExplorerCommands.SelectObject(StructureName, "Side", TreeViewItemType.kModelView));
			Assert.True(ProjectExplorerCommands.SelectObject(StructureName, "Front", TreeViewItemType.kModelView));
			// Records the multi-edit command. The earlier failed selection of the unknown Side
			// leaves only Front selected.
			ProjectExplorerCommands.ShowModelViewProperties();
			// True gives a partial check-out, made by Back's id.
			ProjectExplorerCommands.CheckOutObject(StructureName, "Back", TreeViewItemType.kModelView, true);
			Assert.Equal(new[] { front }, _drawing.Selection);
			Assert.Equal(new[] { "AstM11CommCreateModelView", "AstM4CommMultiEdit 1405", CheckOut("partial", back) }, _drawing.CommandLines);

			// The single switch changes Back only, and switching all views off then clears Front
			// as well.
			ProjectExplorerCommands.TurnItemOnOff("Back", false, TreeViewType.kModelView);
			Assert.Equal(new[] { 1, 0 }, new[] { front.Visible, back.Visible });
			ProjectExplorerCommands.TurnAllModelViewOnOff(StructureName, false);
			Assert.Equal(new[] { 0, 0 }, new[] { front.Visible, back.Visible });

			// The box goes on to give the drawing window the focus.
			ProjectExplorerCommands.TurnModelViewBoxVisibilityOnOff("Front", true, TreeViewType.kModelView);
			// Only Front's box flag changes, to 1, because true was passed.
			Assert.Equal(new[] { 1, 0 }, new[] { front.ModelViewBoxVisibility, back.ModelViewBoxVisibility });
		}

		[Fact]
		public void GroupsGetAndLoseElementsByCommandLineAndAreSwitchedSelectedAndMarked()
		{
			var groups = _structure.GroupsTreeObject;
			var beams = Linked(ObjectsGroup.create(groups, "Beams \"main\"\n"));
			var posts = ObjectsGroup.create(groups, "Posts");
			posts.Visible = 0;

			// Adding to a known group records its quoted name, and the unknown Columns records
			// nothing. Removing from Beams strips the quotes and the line break from its name.
			ProjectExplorerCommands.AddElementsToGroup(StructureName, "Posts");
			ProjectExplorerCommands.AddElementsToGroup(StructureName, "Columns");
			ProjectExplorerCommands.RemoveElementsFromGroup(StructureName, "Beams \"main\"\n");
			// CheckOutGroup returns true and records a complete check-out for a known group, and
			// returns false for an unknown one. The tree check-out with true records partial.
			Assert.True(ProjectExplorerCommands.CheckOutGroup(StructureName, "Posts"));
			Assert.False(ProjectExplorerCommands.CheckOutGroup(StructureName, "Columns"));
			ProjectExplorerCommands.CheckOutObject(StructureName, "Posts", TreeViewItemType.kGroups, true);
			Assert.Equal(new[]
			{
				"AstM11CommAddToGroup \"Posts\"",
				"AstM11CommRemoveFromGroup \"Beams main\"",
				CheckOut("complete", posts),
				CheckOut("partial", posts),
			}, _drawing.CommandLines);
			// None of these command lines changes Posts' visibility.
			Assert.Equal(0, posts.Visible);

			// Turning all groups on raises Posts from 0 to 1, and then only Beams is turned off.
			ProjectExplorerCommands.TurnAllGroupsOnOff(StructureName, true);
			ProjectExplorerCommands.TurnItemOnOff("Beams \"main\"\n", false, TreeViewType.kGroup);
			Assert.Equal(new[] { 0, 1 }, new[] { beams.Visible, posts.Visible });
			Assert.Equal(0, _drawing.LockCount);

			// The unknown group returns false. Selecting and marking Beams fill both lists with
			// its two linked objects.
			Assert.False(ProjectExplorerCommands.SelectGroupElements(StructureName, "Columns"));
			Assert.True(ProjectExplorerCommands.SelectGroupElements(StructureName, "Beams \"main\"\n"));
			Assert.True(ProjectExplorerCommands.MarkGroupElements(StructureName, "Beams \"main\"\n"));
			Assert.Equal(beams.LinkedObjects, _drawing.Selection);
			Assert.Equal(beams.LinkedObjects, _drawing.Marked);
		}

		[Fact]
		public void AQueryGoesIntoTheFolderItWasCreatedInAndIsRunByCommandLine()
		{
			// Creates a folder at the root of the query tree. Query 1 named with Checks goes
			// inside the folder, and Query 2 with null goes to the root after it.
			var checks = ProjectExplorerCommands.CreateFolder(StructureName, "Checks", null, TreeViewType.kQuery);
			var first = ProjectExplorerCommands.CreateQuery("Query 1", "Checks");
			var second = ProjectExplorerCommands.CreateQuery("Query 2", null);

			Assert.Equal(new[] { "Query 1" }, Names(checks));
			Assert.Equal(new[] { "Checks", "Query 2" }, Names(_structure.QueriesTreeObject.TreeRoot));

			// Switching Query 1 changes only its own flag, and turning all queries off then clears
			// Query 2 as well.
			ProjectExplorerCommands.TurnItemOnOff("Query 1", false, TreeViewType.kQuery);
			Assert.Equal(new[] { 0, 1 }, new[] { first.Visible, second.Visible });
			ProjectExplorerCommands.TurnAllQueriesOnOff(StructureName, false);
			Assert.Equal(0, second.Visible);

			// With no structure current, CreateQuery returns null and the base structure still
			// holds two queries.
			_drawing.StructureManager.CurrentBSO = null;
			Assert.Null(ProjectExplorerCommands.CreateQuery("Query 3", null));
			Assert.Equal(2, _structure.QueriesTreeObject.StructureItems.Count);

			ProjectExplorerCommands.CheckOutObject(StructureName, "Query 2", TreeViewItemType.kQuery, false);
			// A new query from the palette, then a query run; each goes on to give the drawing window the focus.
			Assert.Equal(1, ProjectExplorerCommands.ShowQueryProperties("", "Checks", 0, 1));
			// Both calls return 1. The query name is stripped of quotes and line breaks, and the
			// command line takes the arguments in this order: name, third argument, folder, fourth
			// argument.
			Assert.Equal(1, ProjectExplorerCommands.ShowQueryProperties("Query \"1\"\r\n", "", 1, 0));
			Assert.Equal(new[]
			{
				CheckOut("complete", second),
				"AstM4CommModelSelection \"\" 0 \"Checks\" 1",
				"AstM4CommModelSelection \"Query 1\" 1 \"\" 0",
			}, _drawing.CommandLines);
		}

		[Fact]
		public void WorkPlanesAreCreatedAttachedMadeCurrentSwitchedAndMarked()
		{
			// LevelObject.Create puts Level 1's main plane in the work plane tree. It can then be
			// activated as a plane, but it is not listed among the user work planes.
			Level("Level 1", 0);
			var planes = _structure.WorkingPlaneTreeObject;
			var upper = Linked(new WorkingPlane());
			var locked = new WorkingPlane { ReadOnlyInWorkingDb = true };
			planes.Add(upper, "Upper");
			planes.Add(locked, "Locked");
			// The plane gets one linked point in addition to its two linked objects, so the marked
			// list can show both kinds.
			upper.LinkedPoints.Add(new ConstructionElement());

			// The quotes and line break are stripped from the plane name, and null gives an empty
			// quoted name. Neither call adds a plane to the user plane list read below.
			ProjectExplorerCommands.CreateUserWorkPlane("Plane \"A\"\r\n");
			ProjectExplorerCommands.CreateUserWorkPlane(null);
			ProjectExplorerCommands.AddElementsToWorkPlane(StructureName, "Upper");
			ProjectExplorerCommands.RemoveElementsFromWorkPlane(StructureName, "Upper");
			ProjectExplorerCommands.CheckOutObject(StructureName, "Upper", TreeViewItemType.kWorkPlane, true);
			ProjectExplorerCommands.CheckOutWorkPlanesPanel(StructureName);
			Assert.Equal(new[]
			{
				"AstM11CommCreateWorkingPlane \"Plane A\"",
				"AstM11CommCreateWorkingPlane \"\"",
				"AstM11CommAttachObjectsToWorkingPlane \"Upper\"",
				"AstM11CommDetachObjectsFromWorkingPlane \"Upper\"",
				CheckOut("partial", upper),
				CheckOut("complete", planes),
			}, _drawing.CommandLines);
			Assert.Equal(new[] { "Upper", "Locked" }, ProjectExplorerInquirer.GetUserWorkPlanesNames(StructureName));

			// The current plane is read back per flag: the one-argument call gives Upper under
			// true, and false gives Level 1. The read-only Locked is refused.
			Assert.True(ProjectExplorerCommands.ActivateWorkPlane("Upper"));
			Assert.True(ProjectExplorerCommands.ActivateWorkPlane("Level 1", false));
			Assert.False(ProjectExplorerCommands.ActivateWorkPlane("Locked", false));
			Assert.Equal("Upper", ProjectExplorerInquirer.GetCurrentWorkingPlaneName(true));
			Assert.Equal("Level 1", ProjectExplorerInquirer.GetCurrentWorkingPlaneName(false));
			// A null name with true clears that current plane, which then reads as an empty name.
			Assert.True(ProjectExplorerCommands.ActivateWorkPlane(null, true));
			Assert.Equal("", ProjectExplorerInquirer.GetCurrentWorkingPlaneName(true));

			// Switching Upper changes its own flag only, and Locked stays at 1.
			ProjectExplorerCommands.TurnItemOnOff("Upper", false, TreeViewType.kWorkPlane);
			Assert.Equal(new[] { 0, 1 }, new[] { upper.Visible, locked.Visible });
			Assert.Equal(0, _drawing.LockCount);

			// The unknown plane returns false. Marking objects and then points leaves Marked
			// holding the objects followed by the points, so the second mark adds to the first.
			Assert.False(ProjectExplorerCommands.MarkWorkplaneLinkedObjects(StructureName, "Lower"));
			Assert.True(ProjectExplorerCommands.MarkWorkplaneLinkedObjects(StructureName, "Upper"));
			Assert.True(ProjectExplorerCommands.MarkWorkplaneLinkedPoints(StructureName, "Upper"));
			Assert.Equal(upper.LinkedObjects.Concat(upper.LinkedPoints), _drawing.Marked);
		}

		[Fact]
		public void ShowAllTurnsEveryFilterOffInEveryStructure()
		{
			// Makes two structures, each with a level, a group and a query. Only the second has a
			// model view.
			var structures = new[] { _structure, ProjectExplorerCommands.CreateStructure("Structure 2") };
			var levels = structures.Select(structure => LevelObject.Create(structure.LevelTreeObject, "Level 1", 0, null, null)).ToList();
			var groups = structures.Select(structure => ObjectsGroup.create(structure.GroupsTreeObject, "Group 1")).ToList();
			var queries = structures.Select(structure => ObjectsQuery.create(structure.QueriesTreeObject, "Query 1")).ToList();
			var view = new ModelViewObject();
			structures[1].ModelViewsTreeObject.Add(view, "View 1");

			// As the palette's Show all does.
			foreach (var structure in ProjectExplorerInquirer.GetStructures())
			{
				var name = structure.Parent.GetStructureName(structure);
				ProjectExplorerCommands.TurnAllLevelsOnOff(name, false);
				ProjectExplorerCommands.TurnAllModelViewOnOff(name, false);
				ProjectExplorerCommands.TurnAllGroupsOnOff(name, false);
				ProjectExplorerCommands.TurnAllQueriesOnOff(name, false);
			}
			// The unknown structure is ignored, so nothing turns back on.
			ProjectExplorerCommands.TurnAllGroupsOnOff("Structure 9", true);

			// Seven flags in this order: two level views, two groups, two queries, then the one
			// model view.
			var visible = levels.Select(level => level.ModelView.Visible).Concat(groups.Select(group => group.Visible)).Concat(queries.Select(query => query.Visible));
			Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0 }, visible.Append(view.Visible));
		}

		[Fact]
		public void CreatedFoldersComeBeforeTheItemsInAlphabeticalOrder()
		{
			Levels("Level 1", "Level 2");

			var beta = Folder("Beta");
			Folder("gamma");
			Folder("Alpha");
			var inner = Folder("Inner", beta);
			// A folder with the same name in the work plane tree is separate from the level tree's
			// Beta. It becomes the first child there, ahead of the levels' main planes.
			var planeFolder = ProjectExplorerCommands.CreateFolder(StructureName, "Beta", null, TreeViewType.kWorkPlane, true);

			// Folders sort by name among themselves and come before the levels, which keep their
			// creation order.
			Assert.Equal(new[] { "Alpha", "Beta", "gamma", "Level 1", "Level 2" }, Names(LevelRoot));
			Assert.Equal(new[] { inner }, beta.Childs);
			// A folder node has no related object.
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
			// Dropped on a folder, Level 3 with true and Level 1 with false both go to the end of
			// its children in drop order. The flag has no effect when the destination is a folder.
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 3", "Target", true);
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 1", "Target", false);

			// Folder B sorts between A and C, ahead of the levels already in Target.
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "B", "Target", true);

			Assert.Equal(new[] { "A", "B", "C", "Level 3", "Level 1" }, Names(target));
			Assert.Equal(new[] { "Target", "Level 2" }, Names(LevelRoot));

			var groups = _structure.GroupsTreeObject;
			ObjectsGroup.create(groups, "Group 1");
			ObjectsGroup.create(groups, "Group 2");
			var groupFolder = ProjectExplorerCommands.CreateFolder(StructureName, "Beams", null, TreeViewType.kGroup);
			// The group tree follows the same rule: the groups stay in drop order, Group 2 first.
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

			// Dropping beside Level 1, which sits in Inside, moves each level into Inside, below
			// it for true and above it for false. Folder Z goes to the front among Inside's
			// folders rather than beside Level 1.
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

			// An unknown node or an unknown destination leaves both the root and the folder as
			// they were.
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 9", "Folder", true);
			ProjectExplorerCommands.DropNodeOn(StructureName, TreeViewType.kLevel, "Level 2", "Folder 9", true);
			Assert.Equal(new[] { "Folder", "Level 2" }, Names(LevelRoot));

			// A null destination moves Level 1 out of the folder to the end of the root.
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

			// Level 1 leaves its folder in the level tree and the unknown name is ignored. Level
			// 1's main plane stays in the work plane tree.
			ProjectExplorerCommands.RemoveTreeNode(StructureName, TreeViewType.kLevel, "Level 1");
			ProjectExplorerCommands.RemoveTreeNode(StructureName, TreeViewType.kLevel, "Level 9");

			Assert.Empty(folder.Childs);
			Assert.Equal(new[] { "Folder", "Level 2" }, Names(LevelRoot));
			Assert.Equal(new[] { "Level 1", "Level 2" }, Names(_structure.WorkingPlaneTreeObject.TreeRoot));

			// The emptied folder is removed from the root, and Level 2 remains.
			ProjectExplorerCommands.RemoveTreeNode(StructureName, TreeViewType.kLevel, "Folder");
			Assert.Equal(new[] { "Level 2" }, Names(LevelRoot));
		}
	}
}
