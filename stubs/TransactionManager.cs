// A stand-in for the host CAD program's transactions: each is kept on the current drawing, and
// committing it only records that it was committed. It is not the host program.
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
	}
}
