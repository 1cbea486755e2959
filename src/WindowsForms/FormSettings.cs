using System;
using System.Drawing;
using System.Windows.Forms;

using CysaTor.IO.Profile;
using CysaTor.Text;

namespace CysaTor.WindowsForms
{
	/// <summary>
	/// A window's bounds, state and visibility, kept under the keys X, Y, Width, Height,
	/// WindowState and Visible.
	/// </summary>
	public class FormSettings : CustomSettings
	{
		/// <summary>
		/// The bounds of the window in its normal state.
		/// </summary>
		public Rectangle Bounds
		{
			get;
			set;
		}

		public FormWindowState WindowState
		{
			get;
			set;
		}

		public bool Visible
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

			Bounds = new Rectangle(
				Serializer.DecodeInt32(profile.GetValue(GetKeyName("X"))),
				Serializer.DecodeInt32(profile.GetValue(GetKeyName("Y"))),
				Serializer.DecodeInt32(profile.GetValue(GetKeyName("Width"))),
				Serializer.DecodeInt32(profile.GetValue(GetKeyName("Height"))));
			WindowState = Serializer.DecodeEnum<FormWindowState>(profile.GetValue(GetKeyName("WindowState")));
			Visible = Serializer.DecodeBoolean(profile.GetValue(GetKeyName("Visible")));
		}

		public override void Save(IProfile profile)
		{
			if (profile == null)
			{
				throw new ArgumentNullException("profile");
			}

			profile.SetValue(GetKeyName("X"), Serializer.EncodeInt32(Bounds.X));
			profile.SetValue(GetKeyName("Y"), Serializer.EncodeInt32(Bounds.Y));
			profile.SetValue(GetKeyName("Width"), Serializer.EncodeInt32(Bounds.Width));
			profile.SetValue(GetKeyName("Height"), Serializer.EncodeInt32(Bounds.Height));
			profile.SetValue(GetKeyName("WindowState"), Serializer.EncodeEnum(WindowState));
			profile.SetValue(GetKeyName("Visible"), Serializer.EncodeBoolean(Visible));
		}

		/// <summary>
		/// A maximized or minimized window gives its normal bounds, and a minimized one is kept as
		/// normal, so it does not come back minimized.
		/// </summary>
		public void ReadFromForm(Form form)
		{
			if (form == null)
			{
				throw new ArgumentNullException("form");
			}

			Bounds = (form.WindowState == FormWindowState.Normal) ? form.Bounds : form.RestoreBounds;
			WindowState = (form.WindowState == FormWindowState.Maximized) ? FormWindowState.Maximized : FormWindowState.Normal;
			Visible = form.Visible;
		}

		/// <summary>
		/// Empty bounds (a window never read) leave the form where it is. A form is never shown
		/// here, because callers show it once it is ready; it is only hidden when Visible is false.
		/// </summary>
		public void WriteToForm(Form form)
		{
			if (form == null)
			{
				throw new ArgumentNullException("form");
			}

			if (!Bounds.IsEmpty)
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Bounds = Bounds;
			}
			form.WindowState = WindowState;
			if (!Visible)
			{
				form.Visible = false;
			}
		}
	}
}
