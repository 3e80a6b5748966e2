using System;
using System.Diagnostics;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
	/// <summary>
	/// Reports an exception that a palette or a command caught, so that the palette goes on.
	/// </summary>
	static class ExceptionHandler
	{
		public static void Handle(Exception exception)
		{
			Trace.TraceError(exception.ToString());
		}

		/// <summary>
		/// For an exception caught inside a safe-code block: the block's nesting is left as it is.
		/// </summary>
		public static void HandleSafeCode(Exception exception)
		{
			Handle(exception);
		}
	}
}
