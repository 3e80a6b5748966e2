// A stand-in for the host CAD program's structure functions: copying levels, and selecting and
// marking the objects linked to an item, which it only records on the current drawing. It is not
// the host program.
using System.Collections.Generic;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.BuildingStructure
{
	public static class BuildingStructureFunctionalities
	{
		/// <summary>Copies the level, with a copy of each of its objects, to a new level above it at the given absolute height.</summary>
		public static LevelObject copyLevelAbove(LevelObject level, string name, double absoluteHeight)
		{
			return CopyObjects(level, LevelObject.Create(level.Parent, name, absoluteHeight, null, level));
		}

		/// <summary>Copies the level, with a copy of each of its objects, to a new level below it at the given absolute height.</summary>
		public static LevelObject copyLevelBelow(LevelObject level, string name, double absoluteHeight)
		{
			return CopyObjects(level, LevelObject.Create(level.Parent, name, absoluteHeight, level, null));
		}

		static LevelObject CopyObjects(LevelObject level, LevelObject copy)
		{
			copy.LinkedObjects.AddRange(level.LinkedObjects.ConvertAll(_ => new ConstructionElement()));
			return copy;
		}

		public static int selectLinkedObjects(LevelObject level)
		{
			return Select(level.LinkedObjects);
		}

		public static int selectGroupsObjects(ObjectsGroup group)
		{
			return Select(group.LinkedObjects);
		}

		public static int selectObject(ConstructionElement element)
		{
			return Select(new List<ConstructionElement> { element });
		}

		public static int markLinkedObjects(LevelObject level, int mark)
		{
			return Mark(level.LinkedObjects, mark);
		}

		public static int markGroupsObjects(ObjectsGroup group, int mark)
		{
			return Mark(group.LinkedObjects, mark);
		}

		public static int markWorkplaneLinkedObjects(WorkingPlane plane, int mark)
		{
			return Mark(plane.LinkedObjects, mark);
		}

		public static int markWorkplaneLinkedPoints(WorkingPlane plane, int mark)
		{
			return Mark(plane.LinkedPoints, mark);
		}

		/// <summary>Whether the group exists and every object in it is checked out completely.</summary>
		public static bool isGroupContentCheckedOut(ObjectsGroup group)
		{
			return group != null && group.LinkedObjects.TrueForAll(element => !element.IsReadOnlyInWorkingDb() && !element.IsPartialCOInWorkingDb());
		}

		/// <summary>Whether the group exists and an object in it is checked out in part only.</summary>
		public static bool isGroupContentPartiallyCheckedOut(ObjectsGroup group)
		{
			return group != null && group.LinkedObjects.Exists(element => element.IsPartialCOInWorkingDb());
		}

		/// <summary>Records that the views' clipping was asked to follow the levels.</summary>
		public static void updateClips(int mode)
		{
			DocumentManager.GetCurrentDocument().ClipUpdates++;
		}

		static int Select(List<ConstructionElement> elements)
		{
			var selection = DocumentManager.GetCurrentDocument().Selection;
			selection.Clear();
			selection.AddRange(elements);
			return elements.Count;
		}

		/// <summary>A non-zero mark adds the objects to the drawing's marking; zero takes them out.</summary>
		static int Mark(List<ConstructionElement> elements, int mark)
		{
			var marked = DocumentManager.GetCurrentDocument().Marked;
			marked.RemoveAll(elements.Contains);
			if (mark != 0)
				marked.AddRange(elements);
			return elements.Count;
		}
	}
}
