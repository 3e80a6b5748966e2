// A stand-in for the host CAD program's document manager: it keeps the current drawing in memory
// and records how it is locked and marked for undo, and what it was asked to select, mark and run.
// It is not the host program.
using System;
using System.Collections.Generic;
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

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

		public BuildingStructureManager StructureManager { get; } = new();

		/// <summary>Whether the drawing is linked to a shared multi-user database.</summary>
		public bool ConnectedToMultiuser { get; set; }

		/// <summary>Whether a referenced drawing is being edited in place.</summary>
		public bool DuringXRefEdit { get; set; }

		/// <summary>Whether the model layout is the active one.</summary>
		public bool ActiveLayoutIsModel { get; set; } = true;

		/// <summary>The drawing's units; lengths in millimetres unless a test sets others.</summary>
		public UnitsSet Units { get; set; } = new(new Unit("mm", 1));

		/// <summary>The objects selected now.</summary>
		public List<ConstructionElement> Selection { get; } = new();

		/// <summary>The objects marked now.</summary>
		public List<ConstructionElement> Marked { get; } = new();

		/// <summary>Every command line the drawing was asked to run, in order; none is run.</summary>
		public List<string> CommandLines { get; } = new();

		/// <summary>How many times the views' clipping was asked to follow the levels.</summary>
		public int ClipUpdates { get; internal set; }

		public OpenDatabase CurrentDatabase
		{
			get { return new OpenDatabase(this); }
		}
	}

	/// <summary>
	/// The drawing's database, opened for as long as the caller holds it.
	/// </summary>
	public class OpenDatabase : IDisposable
	{
		readonly Document _document;

		internal OpenDatabase(Document document)
		{
			_document = document;
		}

		public UnitsSet Units
		{
			get { return _document.Units; }
		}

		/// <summary>Non-zero when the drawing is linked to a shared multi-user database.</summary>
		public int isDbConnectedToMultiuser()
		{
			return _document.ConnectedToMultiuser ? 1 : 0;
		}

		public void Dispose()
		{
		}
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
