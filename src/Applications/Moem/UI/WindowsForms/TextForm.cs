/*
 * Dialog showing a label and an editable text box, with TargetTextLabel and TargetText carrying
 * values in and out. Setting either property copies it into its control; the accept button copies
 * the box back into TargetText, while cancel leaves TargetText as it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    internal partial class TextForm : Form
    {
        private string targetTextLabel;
        private string targetText;

        public TextForm(App app)
        {
            // App is checked before anything else because the constructor uses it to install the
            // window icon.
            if (app == null)
                throw new ArgumentNullException("app");
            this.App = app;
            this.InitializeComponent();
            // The font and icon are set between SuspendLayout and ResumeLayout(false), so no
            // layout runs while they change.
            this.SuspendLayout();
            try
            {
                this.Font = SystemFonts.MenuFont;
                this.App.InstallWindowIcon(this);
            }
            finally
            {
                this.ResumeLayout(false);
            }
        }

        [Browsable(false)]
        public App App { get; private set; }

        [Browsable(false)]
        public string TargetTextLabel
        {
            get
            {
                // A null value is stored as given but read back as an empty string.
                return this.targetTextLabel ?? string.Empty;
            }
            set
            {
                // The ordinal check is against the raw field, so setting null twice or the same
                // text again leaves the label as it is.
                if (string.Equals(value, this.targetTextLabel, StringComparison.Ordinal))
                    return;
                this.targetTextLabel = value;
                this.textLabel.Text = this.TargetTextLabel;
            }
        }

        [Browsable(false)]
        public string TargetText
        {
            get
            {
                return this.targetText ?? string.Empty;
            }
            set
            {
                if (string.Equals(value, this.targetText, StringComparison.Ordinal))
                    return;
                this.targetText = value;
                this.textBox.Text = this.TargetText;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    DisposableHelper.Dispose(this.components);
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The designer gives this button the OK result, so the edited text is in TargetText when
        /// the caller gets OK back.
        /// </summary>
        private void acceptButton_Click(object sender, EventArgs e)
        {
            this.TargetText = this.textBox.Text;
        }
    }
}
