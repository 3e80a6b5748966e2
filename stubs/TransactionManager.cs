// A stand-in for the host CAD program's transactions and command line: each transaction is kept on
// the current drawing, and committing it only records that it was committed; each command line is
// recorded and not run. It is not the host program.
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.CADAccess
{
	public class Transaction
	{
		public bool IsCommitted { get; private set; }

		public void Commit()
		{
			IsCommitted = true;
		}
	}

	public static class TransactionManager
	{
		public static Transaction StartTransaction()
		{
			var transaction = new Transaction();
			DocumentManager.GetCurrentDocument().Transactions.Add(transaction);
			return transaction;
		}

		public static bool isDuringXRefEdit()
		{
			return DocumentManager.GetCurrentDocument().DuringXRefEdit;
		}
	}

	public static class DWGTableUtilities
	{
		public static bool isActiveLayoutModel()
		{
			return DocumentManager.GetCurrentDocument().ActiveLayoutIsModel;
		}
	}

	/// <summary>
	/// The host's command line. The stand-in records each line on the current drawing and runs none.
	/// </summary>
	public static class CastorCommand
	{
		public static void RunCommand(string commandLine)
		{
			DocumentManager.GetCurrentDocument().CommandLines.Add(commandLine);
		}
	}
}
