using System;
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.ProjectExplorer;

namespace ProjectExplorer.Tests
{
	/// <summary>
	/// Each test starts on a fresh current drawing holding one structure, the current one, as the
	/// palette makes it when it opens.
	/// </summary>
	public abstract class DrawingTests : IDisposable
	{
		protected const string StructureName = "Structure 1";
		protected readonly Document _drawing = new();
		protected readonly BuildingStructureObject _structure;

		protected DrawingTests()
		{
			DocumentManager.SetCurrentDocument(_drawing);
			_structure = BuildingStructureObject.Create(_drawing.StructureManager.ListObject, StructureName);
			_drawing.StructureManager.CurrentBSO = _structure;
		}

		/// <summary>A level of the structure, at the altitude, on the level below given.</summary>
		protected LevelObject Level(string name, double altitude, LevelObject levelBelow = null)
		{
			return LevelObject.Create(_structure.LevelTreeObject, name, altitude, null, levelBelow);
		}

		/// <summary>
		/// A job that goes on into the palettes (Utils.FocusToAcad) cannot end its safe-code
		/// blocks here; they are closed so that the next test starts outside any.
		/// </summary>
		public void Dispose()
		{
			while (LocalTransactionManager.IsSafeCode())
				LocalTransactionManager.EndSafeCode();
		}
	}
}
