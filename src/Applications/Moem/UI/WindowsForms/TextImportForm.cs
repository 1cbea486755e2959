/*
 * Runs a dialog that loads a text file into a preview editor and exposes that text and the file's
 * times to the caller. A path can arrive three ways: typed into the path box, dropped on the form,
 * or picked in the browse dialog. Every route ends in OpenTextFile, which fills the editor and the
 * time properties. Each change to the editor's content is copied into NewText, and the accept
 * button is enabled only while the editor holds text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CysaTor.Applications.Moem.Core;
using CysaTor.Entities.Operations;
using Sgry.Azuki;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
	internal partial class TextImportForm : Form
	{
		#region Constructors
		
		public TextImportForm (App app)
		{
			if ( app == null ){
				throw new ArgumentNullException("app");
			}
			
			App = app;
			
			// The counter is created before InitializeComponent because that call attaches
			// pathTextBox_TextChanged, and the handler reads this counter.
			pathTextBoxLockCounter = new LockCounter();
			
			InitializeComponent();
			
			SuspendLayout();
			try {
				Font = SystemFonts.MenuFont;
				Text = UIText.ImportText;
				
				App.InstallWindowIcon(this);
				
				// This runs after InitializeComponent, so its font and tab width of 4 replace the
				// designer's tab width of 8.
				InitializeTextBox();
				
				// Nothing is loaded yet, so both times are null and the accept button starts
				// disabled.
				UpdateTimestampLabels();
				UpdateAcceptButton();
			}
			finally {
				ResumeLayout(false);
			}
			
			ActiveControl = textBox;
			
			// The wrap width is matched to the editor's client width once layout has resumed, and
			// textBox_Resize keeps it matched afterwards.
			textBox.ViewWidth = textBox.ClientSize.Width;
		}
		
		#endregion
		
		#region Properties
		
		[DefaultValue(null)]
		[Browsable(false)]
		public App App { get; private set;	}
		
		/// <summary>
		/// Setting this property writes the path box, whose TextChanged handler then tries to load
		/// the file. Assigning a path therefore loads it.
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		public string NewTextPath {
			get	{ return pathTextBox.Text; }
			set { pathTextBox.Text = value; }
		}
		
		/// <summary>
		/// Kept equal to the editor text by textBox_Document_ContentChanged, including any edits
		/// the user makes after loading.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		public string NewText { get; set; }
		
		/// <summary>
		/// Filled by OpenTextFile from the file's local creation time, or null when no file is
		/// loaded.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		public DateTime?  NewTextCreationTime { get; set; }
		
		[DefaultValue(null)]
		[Browsable(false)]
		public DateTime?  NewTextModificationTime { get; set; }
		
		#endregion
		
		#region Fields
		
		/// <summary>
		/// Locked while OpenTextFile writes the path box, so pathTextBox_TextChanged ignores that
		/// write and does not load the same file a second time.
		/// </summary>
		private LockCounter pathTextBoxLockCounter;
		
		#endregion
		
		#region Methods
		
		protected override void Dispose (bool disposing)
		{
			try {
				if ( disposing ){
					DisposableHelper.Dispose(components);
				}
			}
			finally {
				// Placed in finally so the base form is still disposed if disposing the designer
				// components throws.
				base.Dispose(disposing);
			}
		}
		
		private void InitializeTextBox ()
		{
			textBox.Font = App.Settings.EditorFont.Font;
			textBox.TabWidth = 4;
			textBox.ViewType = ViewType.WrappedProportional;
			
			// Every content change, whether from a load or from typing, passes through this
			// handler to refresh NewText and the accept button.
			textBox.Document.ContentChanged += new ContentChangedEventHandler(textBox_Document_ContentChanged);
			textBox.Resize += new EventHandler(textBox_Resize);
		}
		
		/// <summary>
		/// A null, empty, missing or unreadable path clears the preview and both times. In every case
		/// the undo history is cleared, so the load itself cannot be undone.
		/// </summary>
		private void OpenTextFile (string path)
		{
			string text = null;
			if ( (!string.IsNullOrEmpty(path)) && File.Exists(path) ){
				try {
					// IO and access errors are swallowed and leave text null, which sends the
					// method into the clearing branch below.
					text = File.ReadAllText(path, Encoding.Default);
				}
				catch ( IOException ){
				}
				catch ( UnauthorizedAccessException ){
				}
			}
			
			if ( text != null ){
				pathTextBoxLockCounter.Lock();
				try {
					pathTextBox.Text = path;
				}
				finally {
					pathTextBoxLockCounter.Unlock();
				}
				
				// Assigning the editor text raises ContentChanged, which updates NewText and the
				// accept button.
				textBox.Text = text;
				
				FileInfo info = new FileInfo(path);
				NewTextCreationTime = info.CreationTime;
				NewTextModificationTime = info.LastWriteTime;
			}
			else {
				// The path box keeps what was typed. When a user types notes.txt, each shorter
				// prefix fails and clears the editor, and only the final character triggers a
				// successful load.
				textBox.ResetText();
				
				NewTextCreationTime = null;
				NewTextModificationTime = null;
			}
			
			textBox.ClearHistory();
			
			UpdateTimestampLabels();
		}
		
		private void UpdateTimestampLabels ()
		{
			creationTimeLabel.Text =
				string.Format(null, UIText.CreationTimeFormat, RepositoryUI.GetDateTimeText(NewTextCreationTime));
			modificationTimeLabel.Text =
				string.Format(null, UIText.ModificationTimeFormat, RepositoryUI.GetDateTimeText(NewTextModificationTime));
		}
		
		private void UpdateAcceptButton ()
		{
			// An empty file, like a failed load, leaves the button disabled.
			acceptButton.Enabled = (textBox.TextLength > 0);
		}
		
		private void TextImportForm_DragEnter (object sender, DragEventArgs e)
		{
			if ( e.Data.GetDataPresent(DataFormats.FileDrop, false) ){
				// Masking with AllowedEffect yields None when the drag source does not allow
				// copying, which refuses the drop.
				e.Effect = (DragDropEffects.Copy & e.AllowedEffect);
			}
			else {
				e.Effect = DragDropEffects.None;
			}
		}
		
		private void TextImportForm_DragDrop (object sender, DragEventArgs e)
		{
			string[] paths = e.Data.GetData(DataFormats.FileDrop, false) as string[];
			
			if ( paths != null && paths.Length > 0 ){
				// When several files are dropped, only the first one is opened.
				OpenTextFile(paths[0]);
			}
		}
		
		private void pathTextBox_TextChanged (object sender, EventArgs e)
		{
			if ( pathTextBoxLockCounter.IsLocked ){
				return;
			}
			
			OpenTextFile(pathTextBox.Text);
		}
		
		private void browseButton_Click (object sender, EventArgs e)
		{
			// The dialog opens on the path currently in the path box.
			OpenFileDialog dialog =
				new OpenFileDialog() {
					FileName = pathTextBox.Text,
					Filter = App.TextFileFilter,
					DefaultExt = App.TextFileDefaultExt
				};
			
			try {
				if ( dialog.ShowDialog(this) == DialogResult.OK ){
					OpenTextFile(dialog.FileName);
				}
			}
			finally {
				if ( dialog != null ){
					dialog.Dispose();
				}
			}
		}
		
		private void textBox_Resize (object sender, EventArgs e)
		{
			textBox.ViewWidth = textBox.ClientSize.Width;
		}
		
		private void textBox_Document_ContentChanged (object sender, ContentChangedEventArgs e)
		{
			NewText = textBox.Text;
			
			UpdateAcceptButton();
		}
		
		private void acceptButton_Click (object sender, EventArgs e)
		{
			// The designer also gives this button DialogResult OK and makes it the form's
			// AcceptButton.
			Close();
		}
		
		#endregion
	}
}
