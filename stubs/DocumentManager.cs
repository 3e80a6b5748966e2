// A stand-in for the host CAD program's document manager: it keeps the current drawing in memory
// and records how it is locked and marked for undo. It is not the host program.
using System.Collections.Generic;
using Autodesk.AdvanceSteel.CADAccess;

namespace Autodesk.AdvanceSteel.DocumentManagement
{
	/// <summary>
	/// One open drawing, with the state that the host's calls leave on it.
	/// </summary>
	public class Document
	{
		/// <summary>How many locks are held on the drawing now.</summary>
		public int LockCount { get; internal set; }

		/// <summary>How many undo steps have been marked.</summary>
		public int UndoMarks { get; internal set; }

		/// <summary>Every transaction started on the drawing, in order.</summary>
		public List<Transaction> Transactions { get; } = new();
	}

	public static class DocumentManager
	{
		static Document _current = new();

		public static Document GetCurrentDocument()
		{
			return _current;
		}

		/// <summary>Makes another drawing the current one (the host does this on a drawing switch).</summary>
		public static void SetCurrentDocument(Document document)
		{
			_current = document;
		}

		public static void LockCurrentDocument()
		{
			_current.LockCount++;
		}

		public static void UnlockCurrentDocument()
		{
			_current.LockCount--;
		}
	}

	public static class DocumentManagerUtils
	{
		public static void MarkUndo()
		{
			DocumentManager.GetCurrentDocument().UndoMarks++;
		}
	}
}
