using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace ProjectExplorer.Tests
{
	/// <summary>
	/// Each test starts on a fresh current drawing holding one structure.
	/// </summary>
	public abstract class DrawingTests
	{
		protected const string StructureName = "Structure 1";
		protected readonly Document _drawing = new();
		protected readonly BuildingStructureObject _structure;

		protected DrawingTests()
		{
			DocumentManager.SetCurrentDocument(_drawing);
			_structure = BuildingStructureObject.Create(_drawing.StructureManager.ListObject, StructureName);
		}
	}
}
