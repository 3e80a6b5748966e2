// A stand-in for the host CAD program's settings and help: default values kept in memory, and
// help topics that are recorded and not shown. It is not the host program.
using System.Collections.Generic;

namespace Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess
{
	public class AstorSettings
	{
		public static AstorSettings Instance { get; } = new();

		/// <summary>The default values by name; the level height is in millimetres.</summary>
		public Dictionary<string, double> Defaults { get; } = new() { ["C0_LevelHeight"] = 3000 };

		public double GetDefaultDouble(string name)
		{
			return Defaults.TryGetValue(name, out var value) ? value : 0;
		}
	}
}

namespace Autodesk.AdvanceSteel.DotNetRoots
{
	public static class AstHelp
	{
		/// <summary>Every help topic asked for, in order; none is shown.</summary>
		public static List<string> TopicsShown { get; } = new();

		public static void showOnlineHelp(object owner, string topic)
		{
			TopicsShown.Add(topic);
		}
	}
}
