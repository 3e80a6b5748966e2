// A stand-in for the host CAD program's project structures: the structures of the current
// drawing, their level, model view, group, query and work plane trees, their items and folder
// nodes, all kept in memory. It is not the host program.
using System.Collections.Generic;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.BuildingStructure
{
	/// <summary>
	/// The structures of one drawing, and which of them is current.
	/// </summary>
	public class BuildingStructureManager : ConstructionElement
	{
		public BuildingStructureList ListObject { get; } = new();

		public BuildingStructureObject CurrentBSO { get; set; }

		public static BuildingStructureManager getBuildingStructureManager()
		{
			return DocumentManager.GetCurrentDocument().StructureManager;
		}
	}

	public class BuildingStructureList : ConstructionElement
	{
		readonly Dictionary<BuildingStructureObject, string> _names = new();

		public List<BuildingStructureObject> Structures { get; } = new();

		/// <summary>The structure of that name, or null.</summary>
		public BuildingStructureObject GetStructure(string name)
		{
			return Structures.Find(structure => _names[structure] == name);
		}

		public string GetStructureName(BuildingStructureObject structure)
		{
			return structure != null && _names.TryGetValue(structure, out var name) ? name : "";
		}

		internal void Add(BuildingStructureObject structure, string name)
		{
			Structures.Add(structure);
			_names[structure] = name;
		}

		internal void Remove(BuildingStructureObject structure)
		{
			Structures.Remove(structure);
			_names.Remove(structure);
		}
	}

	/// <summary>
	/// One structure: its five trees and its current level and work planes.
	/// </summary>
	public class BuildingStructureObject : ConstructionElement
	{
		public BuildingStructureList Parent { get; private set; }

		public BuildingStructureTree LevelTreeObject { get; } = new();
		public BuildingStructureTree ModelViewsTreeObject { get; } = new();
		public BuildingStructureTree GroupsTreeObject { get; } = new();
		public BuildingStructureTree QueriesTreeObject { get; } = new();
		public BuildingStructureTree WorkingPlaneTreeObject { get; } = new();

		public LevelObject CurrentLevel { get; set; }
		public WorkingPlane CurrentUpperWorkingPlane { get; set; }
		public WorkingPlane CurrentLowerWorkingPlane { get; set; }

		public static BuildingStructureObject Create(BuildingStructureList list, string name)
		{
			var structure = new BuildingStructureObject { Parent = list };
			foreach (var tree in new[] { structure.LevelTreeObject, structure.ModelViewsTreeObject, structure.GroupsTreeObject, structure.QueriesTreeObject, structure.WorkingPlaneTreeObject })
				tree.Structure = structure;
			list.Add(structure, name);
			return structure;
		}

		public void DelFromDb()
		{
			Parent.Remove(this);
			var manager = BuildingStructureManager.getBuildingStructureManager();
			if (manager.CurrentBSO == this)
				manager.CurrentBSO = null;
		}
	}

	/// <summary>
	/// One tree of a structure: its items with their names, and the folder nodes that hold them.
	/// </summary>
	public class BuildingStructureTree : ConstructionElement
	{
		readonly Dictionary<BuildingStructureItem, string> _names = new();

		internal BuildingStructureObject Structure { get; set; }

		public List<BuildingStructureItem> StructureItems { get; } = new();

		public BuildingStructureTreeObjectData TreeRoot { get; set; } = BuildingStructureTreeObjectData.CreateNewNode();

		/// <summary>The index the palette gives the next new item.</summary>
		public int GuiIndex { get; set; }

		/// <summary>The item of that name, or null.</summary>
		public BuildingStructureItem GetStructureItem(string name)
		{
			return StructureItems.Find(item => _names[item] == name);
		}

		public string GetStructureItemName(BuildingStructureItem item)
		{
			return item != null && _names.TryGetValue(item, out var name) ? name : "";
		}

		/// <summary>Renames the item and its node.</summary>
		public void SetStructureItemName(BuildingStructureItem item, string name)
		{
			var node = FindNode(item);
			if (node != null)
				node.Name = name;
			_names[item] = name;
		}

		/// <summary>Puts the item into the tree, with a node for it at the end of the root's children.</summary>
		internal void Add(BuildingStructureItem item, string name)
		{
			item.Parent = this;
			StructureItems.Add(item);
			_names[item] = name;
			var node = BuildingStructureTreeObjectData.CreateNewNode();
			node.Name = name;
			node.RelatedObject = item;
			TreeRoot.InsertChild(node, TreeRoot.Childs.Count);
		}

		internal void Remove(BuildingStructureItem item)
		{
			StructureItems.Remove(item);
			_names.Remove(item);
			FindParentNode(TreeRoot, item)?.RemoveChild(FindNode(item));
		}

		BuildingStructureTreeObjectData FindNode(BuildingStructureItem item)
		{
			return FindParentNode(TreeRoot, item)?.Childs.Find(child => child.RelatedObject == item);
		}

		static BuildingStructureTreeObjectData FindParentNode(BuildingStructureTreeObjectData node, object relatedObject)
		{
			foreach (var child in node.Childs)
			{
				if (child.RelatedObject == relatedObject)
					return node;
				var found = FindParentNode(child, relatedObject);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	/// <summary>
	/// A node of a tree: a folder when it has no related object, else the node of that item.
	/// </summary>
	public class BuildingStructureTreeObjectData
	{
		public string Name { get; set; } = "";

		public object RelatedObject { get; set; }

		public List<BuildingStructureTreeObjectData> Childs { get; } = new();

		public static BuildingStructureTreeObjectData CreateNewNode()
		{
			return new BuildingStructureTreeObjectData();
		}

		public void InsertChild(BuildingStructureTreeObjectData child, int position)
		{
			Childs.Insert(position, child);
		}

		public void RemoveChild(BuildingStructureTreeObjectData child)
		{
			Childs.Remove(child);
		}
	}

	/// <summary>
	/// An item of a tree.
	/// </summary>
	public class BuildingStructureItem : ConstructionElement
	{
		public BuildingStructureTree Parent { get; internal set; }

		public virtual void DelFromDb()
		{
			Parent?.Remove(this);
		}
	}
}
