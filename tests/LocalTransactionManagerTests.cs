/*
 * Checks how safe-code blocks nest, using the current drawing's lock count, transaction list and
 * undo marks. Each test opens and closes blocks on a fresh drawing. The tests assert that only the
 * outermost block locks, starts a transaction and commits it, and that an undo block marks one
 * step. Suspend and restart commit a transaction and open a new one only while a block is open.
 */
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.ProjectExplorer;
using Xunit;

// The code under test keeps static state (the safe-code depth, the current drawing).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectExplorer.Tests
{
	public class LocalTransactionManagerTests
	{
		/// <summary>
		/// xUnit builds the class once per test, so every test starts with zero locks, transactions
		/// and undo marks.
		/// </summary>
		readonly Document _drawing = new();

		public LocalTransactionManagerTests()
		{
			DocumentManager.SetCurrentDocument(_drawing);
		}

		[Fact]
		public void OnlyTheOutermostBlockLocksStartsAndCommits()
		{
			LocalTransactionManager.BeginSafeCode();
			LocalTransactionManager.BeginSafeCode();

			// Two nested begins lock once and start one transaction, and a plain block adds no
			// undo mark.
			Assert.True(LocalTransactionManager.IsSafeCode());
			Assert.Equal(1, _drawing.LockCount);
			Assert.Single(_drawing.Transactions);
			Assert.Equal(0, _drawing.UndoMarks);

			// The inner end leaves the outer block open, so the lock and the uncommitted
			// transaction remain.
			LocalTransactionManager.EndSafeCode();
			Assert.True(LocalTransactionManager.IsSafeCode());
			Assert.Equal(1, _drawing.LockCount);
			Assert.False(_drawing.Transactions[0].IsCommitted);

			LocalTransactionManager.EndSafeCode();
			Assert.False(LocalTransactionManager.IsSafeCode());
			Assert.Equal(0, _drawing.LockCount);
			Assert.True(_drawing.Transactions[0].IsCommitted);
		}

		[Fact]
		public void UndoBlockMarksOneUndoStepForTheOutermostBlockOnly()
		{
			// Two undo blocks and a plain block inside them still make one undo mark, one lock and
			// one transaction.
			LocalTransactionManager.BeginSafeCodeUndo();
			LocalTransactionManager.BeginSafeCodeUndo();
			LocalTransactionManager.BeginSafeCode();

			Assert.Equal(1, _drawing.UndoMarks);
			Assert.Equal(1, _drawing.LockCount);
			Assert.Single(_drawing.Transactions);

			LocalTransactionManager.EndSafeCode();
			LocalTransactionManager.EndSafeCode();
			LocalTransactionManager.EndSafeCode();
			Assert.Equal(0, _drawing.LockCount);
			Assert.True(_drawing.Transactions[0].IsCommitted);
		}

		[Fact]
		public void SuspendCommitsAndRestartStartsAgainInsideAnOpenBlock()
		{
			LocalTransactionManager.BeginSafeCode();
			LocalTransactionManager.BeginSafeCode();

			// Suspend unlocks and commits, but the depth stays at two, so IsSafeCode is still
			// true. Restart then locks and appends a second transaction, which the last end
			// commits.
			LocalTransactionManager.SuspendSafeCode();
			Assert.Equal(0, _drawing.LockCount);
			Assert.True(_drawing.Transactions[0].IsCommitted);
			Assert.True(LocalTransactionManager.IsSafeCode());

			LocalTransactionManager.RestartSafeCode();
			Assert.Equal(1, _drawing.LockCount);
			Assert.Equal(2, _drawing.Transactions.Count);
			Assert.False(_drawing.Transactions[1].IsCommitted);

			LocalTransactionManager.EndSafeCode();
			LocalTransactionManager.EndSafeCode();
			Assert.Equal(0, _drawing.LockCount);
			Assert.True(_drawing.Transactions[1].IsCommitted);
		}

		[Fact]
		public void SuspendAndRestartDoNothingOutsideABlock()
		{
			LocalTransactionManager.SuspendSafeCode();
			LocalTransactionManager.RestartSafeCode();

			Assert.Equal(0, _drawing.LockCount);
			Assert.Empty(_drawing.Transactions);
		}
	}
}
