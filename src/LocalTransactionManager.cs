/*
 * Keeps one shared, nestable lock-and-transaction scope on the current document. The first Begin
 * call locks the document and starts a transaction, and later Begin calls only count up. The
 * EndSafeCode call that brings the count back to zero commits and unlocks. SuspendSafeCode and
 * RestartSafeCode close and reopen the scope without changing the count.
 */
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
	class LocalTransactionManager
	{
		/// <summary>
		/// Number of Begin calls not yet matched by EndSafeCode; zero means no lock or transaction
		/// is held.
		/// </summary>
		private static int SafeCode = 0;
		static Transaction _trans;

		public static void BeginSafeCode()
		{
			if (SafeCode == 0)
			{
				DocumentManager.LockCurrentDocument();
				_trans = TransactionManager.StartTransaction();
			}
			SafeCode++;
		}

		public static void BeginSafeCodeUndo()
		{
			if (SafeCode == 0)
			{
				DocumentManagerUtils.MarkUndo();
				DocumentManager.LockCurrentDocument();
				_trans = TransactionManager.StartTransaction();
			}
			SafeCode++;
		}

        public static void EndSafeCode()
        {
            if (SafeCode > 0)
            {
                SafeCode--;
            }

            if (SafeCode == 0)
            {
                _trans.Commit();
                DocumentManager.UnlockCurrentDocument();
            }

        }


		public static bool IsSafeCode()
		{
			return SafeCode > 0;
		}

		public static void SuspendSafeCode()
		{
			if (SafeCode > 0)
			{
				_trans.Commit();
				DocumentManager.UnlockCurrentDocument();
			}
		}

		public static void RestartSafeCode()
		{
			if (SafeCode > 0)
			{
				DocumentManager.LockCurrentDocument();
				_trans = TransactionManager.StartTransaction();
			}
		}
	}
}
