/*
 * Contracts for undoable operations. An operation executes or undoes against a document context
 * that keeps a running operation count. It raises events before and after each step, can suspend
 * and resume those events, and links to a following operation through Next.
 */
using System;

namespace CysaTor.Entities.Operations
{
	public interface IDocumentContext
	{
		int OperationCount { get; }
		
		void ResetOperationCount ();
		
		void IncrementOperationCount ();
		
		void DecrementOperationCount ();
	}
	
	public interface IUndoableOperation
	{
		event EventHandler Executing;
		
		event EventHandler Executed;
		
		event EventHandler Undoing;
		
		event EventHandler Undid;
		
		IUndoableOperation Next { get; set; }
		
		string Name { get; set; }
		
		bool Visible { get; set; }
		
		bool IsExecuted { get; }
		
		void Execute (IDocumentContext context);
		
		void Undo (IDocumentContext context);
		
		void SuspendEvents ();
		
		void ResumeEvents ();
	}
}
