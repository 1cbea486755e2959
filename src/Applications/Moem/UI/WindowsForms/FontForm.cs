/*
 * Runs a font picker dialog: the constructor fills a list of installed family names and a list of
 * point sizes, builds a widget tree of two list views above a sample label, and hosts it on the
 * designer's widget screen. Moving either list cursor rebuilds SelectedFont from both cursors and
 * then redraws the sample. Setting SelectedFont from outside moves the cursors to match, while a
 * lock counter keeps the cursor events from rebuilding the font. The form disposes whatever font
 * SelectedFont holds, whether it built that font or was given it.
 */
using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Media;
using CysaTor.Media.Imaging;
using CysaTor.Media.Imaging.Text;
using CysaTor.UI.Framework;
using CysaTor.UI.Framework.Input;
using CysaTor.UI.Framework.Processes;
using CysaTor.UI.Framework.Widgets;
using CysaTor.UI.Framework.Win32.WindowsForms;
using CysaTor.Win32.Gdi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Text;

namespace CysaTor.Applications.Moem.UI.WindowsForms
{
    internal partial class FontForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Held while SelectedFont moves the cursors, so UpdateSelectedFont and UpdateSampleText
        /// return early instead of reacting to those moves.
        /// </summary>
        private LockCounter     uiSampleUpdateLockCounter;
        private Font            uiFont = null;
        private StackPanel      uiMainPanel = null;
        private StackPanel      uiFontConsolePanel = null;
        private ListView        uiFontNameListView = null;
        private ListView        uiFontSizeListView = null;
        private Label           uiSampleTextLabel = null;
        /// <summary>
        /// Parallel to the rows of the name list view: row i shows entry i, and the view's
        /// ItemCount is taken from this list's Count.
        /// </summary>
        private List<string>    uiFontNameList = null;
        private List<float>     uiFontSizeList = null;
        private IFont           selectedFont = null;

        /// <summary>
        /// The lists are filled before the widgets exist because the ItemSelector delegates index
        /// into them, and ItemCount is set only after InitializeWidgets has created the list views.
        /// </summary>
        public FontForm()
        {
            this.uiSampleUpdateLockCounter = new LockCounter();

            this.InitializeFontNameList();
            this.InitializeFontSizeList();

            this.InitializeComponent();
            this.InitializeWidgets();

            this.uiFontNameListView.ItemCount = this.uiFontNameList.Count;
            this.uiFontSizeListView.ItemCount = this.uiFontSizeList.Count;

            FontGlyphSizeCache.Instance.Clear();
        }

        [Browsable(false)]
        public string FontNameLabel
        {
            get
            {
                return this.uiFontNameListView.ColumnHeaders[0].Text;
            }
            set
            {
                this.uiFontNameListView.ColumnHeaders[0].Text = value;
            }
        }
        [Browsable(false)]
        public string FontSizeLabel
        {
            get
            {
                return this.uiFontSizeListView.ColumnHeaders[0].Text;
            }
            set
            {
                this.uiFontSizeListView.ColumnHeaders[0].Text = value;
            }
        }
        [Browsable(false)]
        public IFont SelectedFont
        {
            get
            {
                return this.selectedFont;
            }
            set
            {
                // Casting both sides to object forces a reference comparison, so any overloaded
                // equality on the font type is bypassed, and assigning the same instance does
                // nothing.
                if (((object)value) != ((object)this.selectedFont))
                {
                    this.selectedFont = value;

                    this.uiSampleUpdateLockCounter.Lock(delegate
                    {
                        // A name that is not installed leaves the name cursor where it was.
                        // Setting null leaves both cursors where they were.
                        if (this.selectedFont == null)
                        {
                            return;
                        }

                        int fontNameIndex = this.uiFontNameList.IndexOf(this.selectedFont.Name);
                        if (fontNameIndex >= 0)
                        {
                            this.uiFontNameListView.CurrentItemIndex = fontNameIndex;
                        }

                        // The match is effectively exact, so a size that is not in the list leaves
                        // the size cursor where it was; for example, 12.3 pt matches no entry.
                        int fontSizeIndex = ListHelper.FindIndex(this.uiFontSizeList, delegate(float size)
                        {
                            return Math.Abs(size - this.selectedFont.Size) <= float.Epsilon;
                        });
                        if (fontSizeIndex >= 0)
                        {
                            this.uiFontSizeListView.CurrentItemIndex = fontSizeIndex;
                        }
                    });

                    // Runs after the lock is released, because inside it this call would return
                    // without redrawing.
                    this.UpdateSampleText();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    DisposableHelper.Dispose(this.uiFont);
                    // The form treats SelectedFont as its own and disposes it here, including a
                    // font a caller assigned.
                    DisposableHelper.Dispose(this.selectedFont);

                    DisposableHelper.Dispose(this.components);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void InitializeFontNameList()
        {
            if (this.uiFontNameList == null)
            {
                this.uiFontNameList = new List<string>();
            }

            // Clearing first lets the method be run again without duplicating names; the names
            // keep the order in which the installed collection lists its families.
            this.uiFontNameList.Clear();

            using (InstalledFontCollection installedFontCollection = new InstalledFontCollection())
            {
                foreach (System.Drawing.FontFamily fontFamily in installedFontCollection.Families)
                {
                    if (fontFamily != null)
                    {
                        this.uiFontNameList.Add(fontFamily.Name);
                    }
                }
            }
        }
        private void InitializeFontSizeList()
        {
            if (this.uiFontSizeList == null)
            {
                this.uiFontSizeList = new List<float>();
            }

            this.uiFontSizeList.Clear();

            double dpi = 96.0;

            // Builds 23 entries for whole pixel heights from 10 to 32 at 96 dpi; at the usual 72
            // points per inch, 16 px becomes 12 pt and 10 px becomes 7.5 pt.
            for (int n = 10; n <= 32; n++)
            {
                this.uiFontSizeList.Add((float)UnitConverter.PixelsToPoints(n, dpi));
            }
        }

        private void InitializeWidgets()
        {
            // A single copy of the menu font is shared by both list views and is disposed with the
            // form.
            this.uiFont = new Font(SystemFonts.Instance.MenuFont);
            this.uiMainPanel = new StackPanel();
            this.uiFontConsolePanel = new StackPanel();
            this.uiFontNameListView = new ListView()
            {
                Size = new Vector2I(180, 0),
                Font = this.uiFont,
                ColumnHeaderStyle = ListViewColumnHeaderStyle.Nonclickable,
                ItemSelector = delegate(ListViewItem item)
                {
                    item.Texts.Add(this.uiFontNameList[item.Index]);
                }
            };
            this.uiFontNameListView.ColumnHeaders.Add(new ListViewColumnHeader()
            {
                Text = "Font Name"
            });
            this.uiFontNameListView.CurrentItemIndexChanged += delegate(object sender, EventArgs e)
            {
                this.UpdateSelectedFont();
                this.UpdateSampleText();
            };
            this.uiFontSizeListView = new ListView()
            {
                Size = new Vector2I(100, 0),
                Font = this.uiFont,
                ColumnHeaderStyle = ListViewColumnHeaderStyle.Nonclickable,
                ItemSelector = delegate(ListViewItem item)
                {
                    float ptSize = this.uiFontSizeList[item.Index];
                    // Converts back to pixels and rounds up, so a value that lands just under a
                    // whole pixel after the float round trip still shows the intended height; 7.5
                    // pt displays as "7.5 pt (10 px)".
                    int pxSize = (int)Math.Ceiling(UnitConverter.PointsToPixels(ptSize, 96.0));

                    item.Texts.Add(String.Format("{0} pt ({1} px)", ptSize, pxSize));
                }
            };
            this.uiFontSizeListView.ColumnHeaders.Add(new ListViewColumnHeader()
            {
                Text = "Font Size",
                TextAlignment = HorizontalAlignment.Right
            });
            this.uiFontSizeListView.CurrentItemIndexChanged += delegate(object sender, EventArgs e)
            {
                this.UpdateSelectedFont();
                this.UpdateSampleText();
            };
            this.uiSampleTextLabel = new Label()
            {
                Size = new Vector2I(0, 60),
                TextAlignmentH = HorizontalAlignment.Center,
                TextAlignmentV = VerticalAlignment.Middle,
                ShowsBorder = true,
                BorderColor = Rgba32Colors.Gray,
                BackgroundColor = Rgba32Colors.White,
                TextColor = Rgba32Colors.Black
            };

            // Layout is suspended while children, margins and stack styles are set, and the
            // finally block resumes it even if one of these steps throws.
            this.uiFontConsolePanel.SuspendLayout();
            try
            {
                this.uiFontConsolePanel.Orientation = StackOrientation.Horizontal;
                this.uiFontConsolePanel.Children.Add(this.uiFontNameListView);
                this.uiFontConsolePanel.Children.Add(this.uiFontSizeListView);
                // The facing margins of 2 on each side leave a 4-pixel gap between the two lists,
                // and both lists are flexible, so they share the row.
                this.uiFontConsolePanel.SetMargin(this.uiFontNameListView, new Margin(0, 0, 2, 0));
                this.uiFontConsolePanel.SetMargin(this.uiFontSizeListView, new Margin(2, 0, 0, 0));
                this.uiFontConsolePanel.SetStackStyle(this.uiFontNameListView, StackStyle.Flexible);
                this.uiFontConsolePanel.SetStackStyle(this.uiFontSizeListView, StackStyle.Flexible);
            }
            finally
            {
                this.uiFontConsolePanel.ResumeLayout();
            }

            this.uiMainPanel.SuspendLayout();
            try
            {
                this.uiMainPanel.Orientation = StackOrientation.Vertical;
                this.uiMainPanel.Children.Add(this.uiFontConsolePanel);
                this.uiMainPanel.Children.Add(this.uiSampleTextLabel);
                this.uiMainPanel.SetMargin(this.uiFontConsolePanel, new Margin(0, 0, 0, 2));
                this.uiMainPanel.SetMargin(this.uiSampleTextLabel, new Margin(0, 2, 0, 0));
                this.uiMainPanel.SetStackStyle(this.uiFontConsolePanel, StackStyle.Flexible);
                // The console takes the flexible space, while the sample label stays fixed at the
                // 60-pixel height it was given.
                this.uiMainPanel.SetStackStyle(this.uiSampleTextLabel, StackStyle.Fixed);
            }
            finally
            {
                this.uiMainPanel.ResumeLayout();
            }

            // The tree is attached only after both panels are fully built, and keyboard focus
            // starts on the name list.
            this.widgetScreen.Screen.RootWidget = this.uiMainPanel;
            this.widgetScreen.Screen.FocusedWidget = this.uiFontNameListView;
        }

        private void UpdateSelectedFont()
        {
            if (this.uiSampleUpdateLockCounter.IsLocked)
            {
                return;
            }

            int fontIndex = this.uiFontNameListView.CurrentItemIndex;
            int sizeIndex = this.uiFontSizeListView.CurrentItemIndex;

            // An out-of-range cursor, such as -1 when no row is current, yields a null name or a
            // zero size.
            string fontName = 0 <= fontIndex && fontIndex < this.uiFontNameList.Count ?
                this.uiFontNameList[fontIndex] : null;
            float fontSize = 0 <= sizeIndex && sizeIndex < this.uiFontSizeList.Count ?
                this.uiFontSizeList[sizeIndex] : 0.0f;

            // A new font is built only once both a name and a size are chosen; otherwise the
            // previous font is kept.
            if (String.IsNullOrEmpty(fontName) || fontSize <= 0.0f)
            {
                return;
            }

            // The previous font is released through DisposableHelper.Null before the field is
            // replaced, because the form owns every font it builds here.
            DisposableHelper.Null(ref this.selectedFont);
            this.selectedFont = new Font(fontName, fontSize);
        }
        private void UpdateSampleText()
        {
            if (this.uiSampleUpdateLockCounter.IsLocked)
            {
                return;
            }

            // With a null font the label's text becomes null; otherwise it shows the family name
            // and the size, such as "Name - 12 pt".
            this.uiSampleTextLabel.Font = this.selectedFont;
            this.uiSampleTextLabel.Text = this.selectedFont != null ?
                String.Format("{0} - {1} pt", this.selectedFont.Name, this.selectedFont.Size) : null;
        }
    }
}
