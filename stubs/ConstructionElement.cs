// A stand-in for the host CAD program's drawing objects: each has an id and the check-out state
// that the shared database would give it, kept in memory. It is not the host program.
using System;
using System.Collections.Generic;
using Autodesk.AdvanceSteel.CADAccess;

namespace Autodesk.AdvanceSteel.ConstructionTypes
{
	/// <summary>
	/// An object of the drawing. A test or the example sets its check-out state and the objects
	/// linked to it directly.
	/// </summary>
	public class ConstructionElement
	{
		static long _lastId;
		readonly ObjectId _id = new(++_lastId);

		/// <summary>Not checked out of the shared database at all.</summary>
		public bool ReadOnlyInWorkingDb { get; set; }

		/// <summary>Checked out of the shared database in part only.</summary>
		public bool PartialCOInWorkingDb { get; set; }

		/// <summary>The drawing objects linked to this one (on a level, in a group, on a work plane).</summary>
		public List<ConstructionElement> LinkedObjects { get; } = new();

		public ObjectId GetObjectId()
		{
			return _id;
		}

		public bool IsReadOnlyInWorkingDb()
		{
			return ReadOnlyInWorkingDb;
		}

		public bool IsPartialCOInWorkingDb()
		{
			return PartialCOInWorkingDb;
		}
	}
}

namespace Autodesk.AdvanceSteel.CADAccess
{
	public class ObjectId
	{
		readonly long _value;

		public ObjectId(long value)
		{
			_value = value;
		}

		public IntPtr AsOldId()
		{
			return new IntPtr(_value);
		}
	}
}
