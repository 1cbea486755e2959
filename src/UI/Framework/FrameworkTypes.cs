/*
 * Defines framework enums for colour roles, alignment and widget attribute flags.
 */
using System;

namespace CysaTor.UI.Framework
{
	public enum ColorType
	{
		Unknown = 0,
		Control = 1,
		Frame = 2,
		FrameLight = 3,
		Workspace = 4,
		Window = 5,
	}
	
	public enum HorizontalAlignment
	{
		Unknown = 0,
		Left = 1,
		Center = 2,
		Right = 3,
	}
	
	public enum VerticalAlignment
	{
		Unknown = 0,
		Top = 1,
		Middle = 2,
		Bottom = 3,
	}
	
	[Flags]
	public enum WidgetAttributes
	{
		None = 0,
		Enabled = 1,
		Visible = 2,
		Focusable = 4,
		/// <summary>
		/// All is 7, the OR of Enabled (1), Visible (2) and Focusable (4).
		/// </summary>
		All = 7,
	}
}
