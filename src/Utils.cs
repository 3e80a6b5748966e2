using Autodesk.AdvanceSteel.BuildingStructure;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
	/// <summary>
	/// Helpers shared by the palettes, the dialogs and the commands.
	/// </summary>
	static class Utils
	{
		/// <summary>
		/// Whether the level's main plane is parallel to XoY, so that the level has one altitude.
		/// </summary>
		public static bool IsLevelPlaneParallelWithXoY(LevelObject level)
		{
			return level.MainWorkingPlane.horizontal();
		}
	}
}
