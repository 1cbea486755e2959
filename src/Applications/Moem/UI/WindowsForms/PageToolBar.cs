/*
 * Hosts a single New Page button in a widget screen and keeps its enabled state in step with the
 * attached document. All state updates go through buttonsUpdater, a LockableAction around
 * UpdateButtons, so SuspendUpdate and ResumeUpdate can hold them back. The Document setter hooks
 * the repository's page-list and page-updated events and its view's current-page event, and each
 * of them just runs the updater again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using CysaTor.Applications.Moem.Core;
using CysaTor.Geometry;
using CysaTor.UI;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Widgets;
using CysaTor.UI.Framework.Win32.WindowsForms;
using CysaTor.Win32.Gdi;
using Button = CysaTor.UI.Framework.Widgets.Button;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    internal partial class PageToolBar : UserControl
    {
        /// <summary>
        /// Wraps UpdateButtons so it runs through Execute, and SuspendUpdate/ResumeUpdate can defer
        /// it.
        /// </summary>
        private LockableAction buttonsUpdater;
        private Font uiFont;
        private StackPanel uiMainPanel;
        private Button uiNewPageButton;
        private Document document;

        public PageToolBar()
        {
            // The updater is created first, but the first Execute waits until InitializeWidgets
            // has created the button that UpdateButtons writes to.
            this.buttonsUpdater = new LockableAction(new ActionInvoker(this.UpdateButtons));
            this.InitializeComponent();
            this.InitializeWidgets();
            this.buttonsUpdater.Execute();
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public Document Document
        {
            get
            {
                return this.document;
            }
            set
            {
                // Assigning the same reference does nothing. Handlers are detached from the old
                // repository and its view before the field changes, so the old document no longer
                // updates this toolbar; detaching with new delegate instances works because C#
                // delegates are equal when target and method match.
                if (!object.ReferenceEquals(value, this.document))
                {
                    if (this.document != null)
                    {
                        this.document.Repository.PageListChanged -= new EventHandler(this.Repository_PageListChanged);
                        this.document.Repository.PageUpdated -= new EventHandler<EntityEventArgs>(this.Repository_PageUpdated);
                        this.document.Repository.View.CurrentPageChanged -= new EventHandler(this.RepositoryView_CurrentPageChanged);
                    }
                    this.document = value;
                    if (this.document != null)
                    {
                        this.document.Repository.PageListChanged += new EventHandler(this.Repository_PageListChanged);
                        this.document.Repository.PageUpdated += new EventHandler<EntityEventArgs>(this.Repository_PageUpdated);
                        this.document.Repository.View.CurrentPageChanged += new EventHandler(this.RepositoryView_CurrentPageChanged);
                    }
                    this.buttonsUpdater.Execute();
                }
            }
        }

        public void SuspendUpdate()
        {
            // Forwards to the updater; each call should be matched by a ResumeUpdate.
            this.buttonsUpdater.Suspend();
        }

        public void ResumeUpdate()
        {
            this.buttonsUpdater.Resume();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    DisposableHelper.Dispose(this.uiFont);
                    DisposableHelper.Dispose(this.components);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void InitializeWidgets()
        {
            this.uiFont = new Font(SystemFonts.Instance.MenuFont);
            this.uiMainPanel = new StackPanel();
            // Width 0 and height 20; the Flexible style in the horizontal panel lets the button
            // take the row's width, and the margin adds 3 on one side.
            this.uiNewPageButton = new Button()
            {
                Size = new Vector2I(0, 20),
                Font = this.uiFont,
                Text = UIText.NewPage
            };
            this.uiNewPageButton.Click += new EventHandler(this.uiNewPageButton_Click);
            this.uiMainPanel.SuspendLayout();
            try
            {
                this.uiMainPanel.Orientation = StackOrientation.Horizontal;
                this.uiMainPanel.Children.Add(this.uiNewPageButton);
                this.uiMainPanel.SetMargin(this.uiNewPageButton, new Margin(0, 0, 0, 3));
                this.uiMainPanel.SetStackStyle(this.uiNewPageButton, StackStyle.Flexible);
            }
            finally
            {
                this.uiMainPanel.ResumeLayout();
            }
            this.widgetScreen.Screen.RootWidget = this.uiMainPanel;
        }

        private void NewPage()
        {
            // Returns without a document, which matches the button being disabled in that state.
            if (this.document == null)
                return;
            this.document.NewPage();
        }

        private void UpdateButtons()
        {
            // Enabled depends only on whether a document is attached.
            this.uiNewPageButton.Enabled = this.document != null;
        }

        /// <summary>
        /// The repository handlers all run the updater again, although UpdateButtons reads only the
        /// document field.
        /// </summary>
        private void Repository_PageListChanged(object sender, EventArgs e)
        {
            this.buttonsUpdater.Execute();
        }

        private void Repository_PageUpdated(object sender, EntityEventArgs e)
        {
            this.buttonsUpdater.Execute();
        }

        private void RepositoryView_CurrentPageChanged(object sender, EventArgs e)
        {
            this.buttonsUpdater.Execute();
        }

        private void uiNewPageButton_Click(object sender, EventArgs e)
        {
            this.NewPage();
        }
    }
}
