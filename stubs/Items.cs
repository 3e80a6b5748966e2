// A stand-in for the host CAD program's structure items: levels, model views, work planes, groups
// and queries, with the names, heights and on / off states the palettes read and write, kept in
// memory. It is not the host program.
using System.Collections.Generic;
using Autodesk.AdvanceSteel.ConstructionTypes;

namespace Autodesk.AdvanceSteel.BuildingStructure
{
	/// <summary>
	/// A level: its main work plane (in the work plane tree, named as the level), its model view
	/// and the level below it.
	/// </summary>
	public class LevelObject : BuildingStructureItem
	{
		public WorkingPlane MainWorkingPlane { get; private set; }

		public ModelViewObject ModelView { get; private set; }

		public LevelObject LevelBelow { get; set; }

		public List<LevelObject> LevelsAbove
		{
			get { return Parent.StructureItems.FindAll(item => item is LevelObject level && level.LevelBelow == this).ConvertAll(item => (LevelObject)item); }
		}

		/// <summary>
		/// Creates a level with its main plane at the given absolute altitude. A level given as
		/// the one above gets the new level as its level below; one given as below becomes the
		/// new level's level below.
		/// </summary>
		public static LevelObject Create(BuildingStructureTree tree, string name, double altitude, LevelObject levelAbove, LevelObject levelBelow)
		{
			var level = new LevelObject { ModelView = new ModelViewObject(), LevelBelow = levelBelow };
			if (levelAbove != null)
			{
				level.LevelBelow = levelAbove.LevelBelow;
				levelAbove.LevelBelow = level;
			}
			tree.Add(level, name);
			level.MainWorkingPlane = new WorkingPlane { ReferencingLevel = level };
			level.MainWorkingPlane.setAltitude(altitude);
			tree.Structure.WorkingPlaneTreeObject.Add(level.MainWorkingPlane, name);
			return level;
		}

		/// <summary>Gives the main plane's absolute height, and a non-zero code on success.</summary>
		public int CalculateMainPlaneAbsoluteHeight(out double height)
		{
			height = MainWorkingPlane.getAltitude();
			return 1;
		}

		/// <summary>Gives the main plane's height above the level below, and zero when there is none.</summary>
		public int CalculateMainPlaneHeight(out double height)
		{
			height = 0;
			if (LevelBelow == null)
				return 0;
			height = MainWorkingPlane.getAltitude() - LevelBelow.MainWorkingPlane.getAltitude();
			return 1;
		}

		public void MoveMainPlaneToAbsoluteHeight(double height)
		{
			MainWorkingPlane.setAltitude(height);
		}

		public override void DelFromDb()
		{
			MainWorkingPlane.DelFromDb();
			base.DelFromDb();
		}
	}

	public class ModelViewObject : BuildingStructureItem
	{
		public int Visible { get; set; } = 1;

		public int ModelViewBoxVisibility { get; set; }
	}

	public class WorkingPlane : BuildingStructureItem
	{
		double _altitude;
		int _linkBehavior;

		/// <summary>The level whose main plane this is, or null for a user work plane.</summary>
		public LevelObject ReferencingLevel { get; internal set; }

		/// <summary>Whether the plane lies parallel to XoY; a test sets it false for a tilted plane.</summary>
		public bool IsHorizontal { get; set; } = true;

		public int Visible { get; set; } = 1;

		/// <summary>The points linked to the plane.</summary>
		public List<ConstructionElement> LinkedPoints { get; } = new();

		public bool horizontal()
		{
			return IsHorizontal;
		}

		public double getAltitude()
		{
			return _altitude;
		}

		public void setAltitude(double altitude)
		{
			_altitude = altitude;
		}

		/// <summary>0: objects follow the plane along the WCS Z axis; 1: in the WCS XOY plane.</summary>
		public int WorkingPlaneLinkBehavior()
		{
			return _linkBehavior;
		}

		public void SetWorkingPlaneLinkBehavior(int linkBehavior)
		{
			_linkBehavior = linkBehavior;
		}
	}

	public class ObjectsGroup : BuildingStructureItem
	{
		public int Visible { get; set; } = 1;

		/// <summary>The group's handle in the drawing.</summary>
		public string Handle
		{
			get { return GetObjectId().AsOldId().ToString("X"); }
		}

		public static ObjectsGroup create(BuildingStructureTree tree, string name)
		{
			var group = new ObjectsGroup();
			tree.Add(group, name);
			return group;
		}
	}

	public class ObjectsQuery : BuildingStructureItem
	{
		public int Visible { get; set; } = 1;

		public static ObjectsQuery create(BuildingStructureTree tree, string name)
		{
			var query = new ObjectsQuery();
			tree.Add(query, name);
			return query;
		}
	}
}
