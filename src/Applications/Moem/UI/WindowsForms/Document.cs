/*
 * Turns UI commands into undoable operations on the shared Repository and runs them inside the
 * App's main window. Most commands check their arguments and stamp Repository.OperationTime. They
 * then ask the repository to build an operation, give it a display name and pass it to Execute,
 * which runs it and appends it to the operation history. The event handlers wrap each execute and
 * undo in a profiler task while page-list and main-form updates are suspended. Afterwards they
 * move the repository view to the operation's new view, or to its old view after an undo. The
 * clipboard methods take a run flag: with false they only report whether the command would
 * succeed.
 */
using System;
using System.IO;
using CysaTor.Applications.Moem.Core;
using CysaTor.Collections;
using CysaTor.Entities.Operations;
using CysaTor.Geometry;
using CysaTor.WindowsForms;
namespace CysaTor.Applications.Moem.UI.WindowsForms
{
	#region Document

	// 操作発生や再編集で必要になる処理など

	internal class Document
	{
		/// <summary>
		/// Both arguments are checked before any state is set, so a null app or repository throws
		/// ArgumentNullException and leaves no half-built object; the page list context is bound to
		/// the same repository the commands modify.
		/// </summary>
		public Document( App app, Repository repository )
		{
			if ( app == null )
			{
				throw new ArgumentNullException( "app" );
			}

			if ( repository == null )
			{
				throw new ArgumentNullException( "repository" );
			}

			this.App = app;
			this.Repository = repository;
			this.profiler = new TaskProfiler()
			{
				ApplicationTitle = this.App.Caption
			};
			this.PageListContext = new PageListContext()
			{
				Repository = repository
			};
		}

		/// <summary>
		/// Times each execute or undo: EnterOperation opens a task and ExitOperation closes it.
		/// </summary>
		private TaskProfiler profiler;

		public App App { get; private set; }
		public Repository Repository { get; private set; }
		public PageListContext PageListContext { get; private set; }

		#region リポジトリの操作

		/// <summary>
		/// The dialog is filled with the current name, and the rename runs only on OK with text
		/// that differs by ordinal comparison, so a case-only change such as "memo" to "Memo" still
		/// counts.
		/// </summary>
		public void Rename()
		{
			using ( var form = new TextForm( this.App )
			{
				Text = UIText.RenameRepository,
				TargetTextLabel = UIText.NameLabel,
				TargetText = Repository.Property.Name
			} )
			{
				if ( form.ShowDialog( this.App.MainForm ) == System.Windows.Forms.DialogResult.OK
					&& !string.Equals( form.TargetText, Repository.Property.Name, StringComparison.Ordinal ) )
				{
					RenameCore( form.TargetText );
				}
			}
		}

		#endregion

		#region ページの操作

		public void NewPage()
		{
			// Every command stamps the time before building its operation; Import is the only
			// method that clears it again afterwards.
			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildCreatePageOperation();

			// When the build returns null or an empty operation, nothing runs and nothing enters
			// the undo history.
			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.CreateNewPage;
				this.Execute( operation );
			}
		}

		/// <summary>
		/// A null or empty body returns before anything is parsed or stamped; the body is read as
		/// leveled text and imported as a new page.
		/// </summary>
		public void NewPage( DateTime? creationTime, DateTime? modificationTime, string body )
		{
			if ( string.IsNullOrEmpty( body ) )
			{
				return;
			}

			var now = DateTime.Now;

			var document = new LeveledTextRepositoryDocument()
			{
				CreationTime = creationTime ?? now,
				ModificationTime = modificationTime
			};

			using ( var reader = new StringReader( body ) )
			{
				document.Load( reader );
			}

			// The operation time follows the given modification time, otherwise now; e.g. with
			// creationTime null and modificationTime given, the page gets CreationTime = now and
			// OperationTime = modificationTime, while the document's ModificationTime stays null
			// when none was given.
			Repository.OperationTime = modificationTime ?? now;

			var operation = Repository.BuildImportPageOperation( document );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.ImportText;
				this.Execute( operation );
			}
		}

		public void DeletePage( Page page )
		{
			if ( page == null )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildDeletePageOperation( page );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.DeletePage;
				this.Execute( operation );
			}
		}

		public void RenamePage( Page page )
		{
			// Read-only pages are skipped silently, without showing the dialog.
			if ( page == null || page.ReadOnly )
			{
				return;
			}

			// The dialog starts from the title as RepositoryUI displays it, and a change is
			// detected against that displayed value.
			var value = RepositoryUI.GetPageTitle( page );

			using ( var form = new TextForm( this.App )
			{
				Text = UIText.RenamePage,
				TargetText = value,
				TargetTextLabel = UIText.NameLabel
			} )
			{
				if ( form.ShowDialog( this.App.MainForm ) == System.Windows.Forms.DialogResult.OK
					&& !string.Equals( form.TargetText, value, StringComparison.Ordinal ) )
				{
					RenamePageCore( page, form.TargetText );
				}
			}
		}

		public void TogglePageReadOnly( Page page )
		{
			if ( page == null )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			// The requested state is the negation of the current one, so each call flips the flag.
			var operation = Repository.BuildChangeReadOnlyOperation( page, !page.ReadOnly );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.TogglePageReadOnly;
				this.Execute( operation );
			}
		}

		public void TogglePagePinned( Page page )
		{
			if ( page == null )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildChangePinnedOperation( page, !page.Pinned );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.TogglePagePinned;
				this.Execute( operation );
			}
		}

		#endregion

		#region ノードの操作

		public void NewEntryNode( Page page, Vector2I location, string body )
		{
			if ( page == null )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildCreateEntryNodeOperation( page, location, body );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.CreateNewNode;
				this.Execute( operation );
			}
		}

		public void DeleteNodes( Page page, System.Collections.Generic.IEnumerable<INode> nodes )
		{
			if ( page == null )
			{
				return;
			}

			// Null or empty node lists return before the time is stamped, so the repository is
			// left untouched.
			if ( CollectionHelper.IsNullOrEmpty( nodes ) )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildDeleteNodesOperation( page, nodes );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.DeleteNodes;
				this.Execute( operation );
			}
		}

		public void MoveNodes( Page page, System.Collections.Generic.IEnumerable<NodeMoveEventItem> items )
		{
			if ( page == null )
			{
				return;
			}

			if ( CollectionHelper.IsNullOrEmpty( items ) )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildChangeLocationOperation( page, items );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.MoveNodes;
				this.Execute( operation );
			}
		}

		public void EditBlankLines( Page page, int minBlankLines, int maxBlankLines )
		{
			if ( page == null )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildEditBlankLinesOperation( page, minBlankLines, maxBlankLines );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.EditBlankLines;
				this.Execute( operation );
			}
		}

		public void SetEntryNodeBody( Page page, EntryNode node, string body )
		{
			if ( page == null )
			{
				return;
			}

			if ( node == null )
			{
				return;
			}

			// The new content version is one past the entry's last, e.g. 4 becomes 5; if no entry
			// is found for node.EntryId it starts at 1.
			var version = 1;
			var entry = Repository.FindEntity<Entry>( node.EntryId );

			if ( entry != null )
			{
				version = entry.LastContentVersion + 1;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildChangeEntryBodyOperation( page, node, version, body );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.EditNodeBody;
				this.Execute( operation );
			}
		}

		public void SetEntryReadOnly( Page page, System.Collections.Generic.IEnumerable<EntryNode> nodes, bool value )
		{
			if ( page == null )
			{
				return;
			}

			if ( CollectionHelper.IsNullOrEmpty( nodes ) )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildChangeEntryReadOnlyOperation( page, nodes, value );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.ToggleEntryReadOnly;
				this.Execute( operation );
			}
		}

		public void SetEntryNodeStyle( Page page, System.Collections.Generic.IEnumerable<EntryNode> nodes, EntryNodeStyle value )
		{
			if ( page == null )
			{
				return;
			}

			if ( CollectionHelper.IsNullOrEmpty( nodes ) )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildChangeStyleOperation( page, nodes, value );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.ToggleEntryNodeStyle;
				this.Execute( operation );
			}
		}

		#endregion

		#region クリップボード 

		/// <summary>
		/// This is a dry run with run = false: nothing is written to the clipboard and nothing is
		/// deleted.
		/// </summary>
		public bool CanCutNodes( Page page, System.Collections.Generic.IEnumerable<INode> nodes )
		{
			return this.CutNodes( false, page, nodes );
		}

		public void CutNodes( Page page, System.Collections.Generic.IEnumerable<INode> nodes )
		{
			this.CutNodes( true, page, nodes );
		}

		/// <summary>
		/// The nodes are copied first, and they are deleted only when the copy succeeded and run is
		/// true. With a null page the nodes are still copied, because DeleteNodes returns early,
		/// and the result is still true.
		/// </summary>
		public bool CutNodes( bool run, Page page, System.Collections.Generic.IEnumerable<INode> nodes )
		{
			if ( this.CopyNodes( run, nodes ) )
			{
				if ( run )
				{
					this.DeleteNodes( page, nodes );
				}

				return true;
			}

			return false;
		}

		public bool CanCopyNodes( System.Collections.Generic.IEnumerable<INode> nodes )
		{
			return this.CopyNodes( false, nodes );
		}

		public void CopyNodes( System.Collections.Generic.IEnumerable<INode> nodes )
		{
			this.CopyNodes( true, nodes );
		}

		/// <summary>
		/// Returns false for no nodes or when the XML conversion yields an empty string; the
		/// clipboard is written only when run is true.
		/// </summary>
		public bool CopyNodes( bool run, System.Collections.Generic.IEnumerable<INode> nodes )
		{
			if ( CollectionHelper.IsNullOrEmpty( nodes ) )
			{
				return false;
			}

			var text = NodeHelper.ConvertToXml( this.Repository, nodes );

			if ( string.IsNullOrEmpty( text ) )
			{
				return false;
			}

			if ( run )
			{
				ClipboardHelper.SetText( text );
			}

			return true;
		}

		/// <summary>
		/// The location is passed only to the import, which a dry run never reaches, so Zero is a
		/// placeholder here.
		/// </summary>
		public bool CanPasteNodes( Page page )
		{
			return this.PasteNodes( false, page, Vector2I.Zero );
		}

		public void PasteNodes( Page page, Vector2I location )
		{
			this.PasteNodes( true, page, location );
		}

		/// <summary>
		/// Even a dry run reads and fully parses the clipboard as XML, so CanPasteNodes reports
		/// true only for text that loads without error.
		/// </summary>
		public bool PasteNodes( bool run, Page page, Vector2I location )
		{
			if ( page == null )
			{
				return false;
			}

			var text = ClipboardHelper.GetText();

			if ( string.IsNullOrEmpty( text ) )
			{
				return false;
			}

			IRepositoryDocument document = null;

			using ( var reader = new StringReader( text ) )
			{
				document = new XmlRepositoryDocument();

				// Only RepositoryDocumentException is turned into a false result; other exceptions
				// from Load propagate to the caller.
				try
				{
					document.Load( reader );
				}
				catch ( RepositoryDocumentException )
				{
					document = null;
				}
			}

			if ( document == null )
			{
				return false;
			}

			if ( run )
			{
				Repository.OperationTime = DateTime.Now;

				var operation = Repository.BuildImportNodesOperation( page, location, document );

				if ( operation != null && operation.HasOperations )
				{
					operation.Name = UIText.PasteNodes;
					this.Execute( operation );
				}
			}

			return true;
		}

		#endregion
 
		#region 複製の操作

		public void DuplicatePage( Page page )
		{
			if ( page == null )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildDuplicatePageOperation( page );

			if ( operation != null )
			{
				operation.Name = UIText.DuplicatePage;

				this.Execute( operation );
			}
		}

		public void DuplicateNodesInNewPage( Page page, System.Collections.Generic.IEnumerable<INode> nodes )
		{
			if ( page == null )
			{
				return;
			}

			if ( CollectionHelper.IsNullOrEmpty( nodes ) )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildDuplicateNodesInNewPageOperation( page, nodes );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.DuplicateNodes;
				this.Execute( operation );
			}
		}

		public void DuplicateNodes( Page page, System.Collections.Generic.IEnumerable<INode> nodes, Vector2I location )
		{
			if ( page == null )
			{
				return;
			}

			if ( CollectionHelper.IsNullOrEmpty( nodes ) )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildDuplicateNodesOperation( page, location, nodes );

			if ( operation != null )
			{
				operation.Name = UIText.DuplicateNodes;

				this.Execute( operation );
			}
		}

		#endregion

		/// <summary>
		/// Opens the repository and wraps the import in a RepositoryOperation. OldView is a copy of
		/// the current view and NewView is that same copy, so both execute and undo return the view
		/// to the state it had before the import.
		/// </summary>
		public void Import( IRepositoryDocument document )
		{
			if ( document == null )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;
			Repository.Open();

			try
			{
				var operation = new RepositoryOperation( Repository );
				operation.Append( new ImportDocumentOperation( Repository, document ) );
				operation.Name = UIText.ImportDocument;
				operation.OldView = Repository.View.CreateCopy();
				operation.NewView = operation.OldView;

				this.Execute( operation );
			}
			finally
			{
				Repository.OperationTime = null;
			}
		}

		private void RenameCore( string value )
		{
			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildChangeNameOperation( value );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.RenameRepository;
				this.Execute( operation );
			}
		}

		private void RenamePageCore( Page page, string value )
		{
			if ( page == null )
			{
				return;
			}

			Repository.OperationTime = DateTime.Now;

			var operation = Repository.BuildChangeNameOperation( page, value );

			if ( operation != null && operation.HasOperations )
			{
				operation.Name = UIText.RenamePage;
				this.Execute( operation );
			}
		}

		// 操作の実行
		private void Execute( IUndoableOperation operation )
		{
			// The handlers are attached before the operation runs, so events raised during this
			// first run are handled. They stay attached, so undoing the same operation later from
			// history also reaches Operation_Undoing and Operation_Undid.
			operation.Executing += new EventHandler( Operation_Executing );
			operation.Executed += new EventHandler( Operation_Executed );
			operation.Undoing += new EventHandler( Operation_Undoing );
			operation.Undid += new EventHandler( Operation_Undid );

			operation.Execute( this.Repository );
			// The operation is appended only after Execute returns, so one that throws is never
			// recorded in history.
			Repository.OperationHistory.Append( operation );
		}

		#region リポジトリの再編集操作

		// 新規操作の開始
		private void EnterOperation( IUndoableOperation operation, string label )
		{
			// The task label joins the phase and the operation name, e.g. "Undo - " followed by
			// operation.Name; the format uses the current culture.
			profiler.EnterTask( string.Format( null, "{0} - {1}", label, operation.Name ) );
			// The suspends here must be matched by the resumes in ExitOperation, which the
			// Executed and Undid handlers call.
			this.PageListContext.SuspendUpdate();
			this.App.MainForm.SuspendUpdate();
		}

		// 操作の終了
		private void ExitOperation()
		{
			this.PageListContext.ResumeUpdate();
			this.App.MainForm.ResumeUpdate();
			profiler.ExitTask();
		}

		#endregion

		#region リポジトリの再編集イベントハンドラ

		// 新規操作
		private void Operation_Executing( object sender, EventArgs e )
		{
			this.EnterOperation( sender as IUndoableOperation, "Execute" );
		}

		// 新規操作終了
		private void Operation_Executed( object sender, EventArgs e )
		{
			// Updates are resumed before the view moves, so the view change is applied with
			// page-list and form updates running again. Senders that are not RepositoryOperation
			// leave the view unchanged.
			this.ExitOperation();

			var operation = sender as RepositoryOperation;

			if ( operation != null )
			{
				Repository.View.Update( operation.NewView );
			}
		}

		// 再編集
		private void Operation_Undoing( object sender, EventArgs e )
		{
			this.EnterOperation( sender as IUndoableOperation, "Undo" );
		}

		// 再編集終了
		private void Operation_Undid( object sender, EventArgs e )
		{
			this.ExitOperation();

			var operation = sender as RepositoryOperation;

			if ( operation != null )
			{
				// An undo moves the view back to the one captured before the operation, the mirror
				// of the Executed handler's NewView.
				Repository.View.Update( operation.OldView );
			}
		}

		#endregion
	}
	
	#endregion
}
