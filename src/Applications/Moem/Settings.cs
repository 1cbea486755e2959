/*
 * Application settings grouped into sections, plus a top-level LastBackupDirectory value. The
 * constructor gives each section a caption, and each section builds its key names through
 * GetKeyName. Settings.Load and Save visit the sections in a fixed order and delegate to each
 * section's own Load and Save. DockSettings and MainFormSettings add their own keys on top of the
 * CustomSettings and FormSettings behaviour. Values are converted to and from profile strings
 * through Serializer, and every loaded property is assigned from the profile even when its key is
 * absent.
 */
using System;

using CysaTor.IO.Profile;
using CysaTor.Text;
using CysaTor.WindowsForms;

namespace CysaTor.Applications.Moem
{
    internal class Settings : IProfileSerializer
    {
        public Settings()
        {
            Dock = new DockSettings { Caption = "Dock" };
            MainForm = new MainFormSettings { Caption = "MainWindow" };
            NodeSearchForm = new FormSettings { Caption = "NodeSearchWindow" };
            MessageForm = new FormSettings { Caption = "MessageWindow" };
            EditorFont = new FontSettings { Caption = "EditorFont" };
        }

        public DockSettings Dock
        {
            get;
            private set;
        }

        public MainFormSettings MainForm
        {
            get;
            private set;
        }

        public FormSettings NodeSearchForm
        {
            get;
            private set;
        }

        public FormSettings MessageForm
        {
            get;
            private set;
        }

        public FontSettings EditorFont
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads as an empty string rather than null.
        /// </summary>
        public string LastBackupDirectory
        {
            get
            {
                return lastBackupDirectory ?? String.Empty;
            }
            set
            {
                lastBackupDirectory = value;
            }
        }

        public void Load(IProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            Dock.Load(profile);
            MainForm.Load(profile);
            NodeSearchForm.Load(profile);
            MessageForm.Load(profile);
            EditorFont.Load(profile);

            // Whatever GetValue returns for a missing key is stored as is; the getter maps null to
            // an empty string.
            lastBackupDirectory = profile.GetValue("LastBackupDirectory");
        }

        public void Save(IProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            Dock.Save(profile);
            MainForm.Save(profile);
            NodeSearchForm.Save(profile);
            MessageForm.Save(profile);
            EditorFont.Save(profile);

            // Writes the raw field, which may be null if the value was never set or loaded.
            profile.SetValue("LastBackupDirectory", lastBackupDirectory);
        }

        private string lastBackupDirectory;
    }

    internal class DockSettings : CustomSettings
    {
        public DockSettings()
        {
            ActivationHotkey = new HotkeySettings();
        }

        public bool Minimized
        {
            get;
            set;
        }

        public bool AlwaysShowNotifyIcon
        {
            get;
            set;
        }

        public HotkeySettings ActivationHotkey
        {
            get;
            private set;
        }

        public override void Load(IProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            Minimized = Serializer.DecodeBoolean(profile.GetValue(GetKeyName("Minimized")));
            AlwaysShowNotifyIcon = Serializer.DecodeBoolean(profile.GetValue(GetKeyName("AlwaysShowNotifyIcon")));
            // The hotkey caption is rebuilt from this section's key name before each load and
            // save, so its keys follow the section's current Caption.
            ActivationHotkey.Caption = GetKeyName("ActivationHotkey");
            ActivationHotkey.Load(profile);
        }

        public override void Save(IProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            profile.SetValue(GetKeyName("Minimized"), Serializer.EncodeBoolean(Minimized));
            profile.SetValue(GetKeyName("AlwaysShowNotifyIcon"), Serializer.EncodeBoolean(AlwaysShowNotifyIcon));
            ActivationHotkey.Caption = GetKeyName("ActivationHotkey");
            ActivationHotkey.Save(profile);
        }
    }

    internal class MainFormSettings : FormSettings
    {
        public MainFormSettings()
        {
            // These 160 defaults apply only until Load runs.
            SplitterDistance1 = 160;
            SplitterDistance2 = 160;
        }

        public int SplitterDistance1
        {
            get;
            set;
        }

        public int SplitterDistance2
        {
            get;
            set;
        }

        public long CurrentPageId
        {
            get;
            set;
        }

        public override void Load(IProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            // Base form values load first, then the splitter and page keys.
            base.Load(profile);

            // Replaces the 160 defaults with whatever DecodeInt32 yields, so a profile lacking
            // these keys keeps the constructor values only if the decoder returns 160.
            SplitterDistance1 = Serializer.DecodeInt32(profile.GetValue(GetKeyName("SplitterDistance1")));
            SplitterDistance2 = Serializer.DecodeInt32(profile.GetValue(GetKeyName("SplitterDistance2")));
            CurrentPageId = Serializer.DecodeInt64(profile.GetValue(GetKeyName("CurrentPageId")));
        }

        public override void Save(IProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            base.Save(profile);

            profile.SetValue(GetKeyName("SplitterDistance1"), Serializer.EncodeInt32(SplitterDistance1));
            profile.SetValue(GetKeyName("SplitterDistance2"), Serializer.EncodeInt32(SplitterDistance2));
            profile.SetValue(GetKeyName("CurrentPageId"), Serializer.EncodeInt64(CurrentPageId));
        }
    }
}
