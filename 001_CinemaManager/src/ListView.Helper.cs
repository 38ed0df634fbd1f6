using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

/// <summary>
/// Encapsulates the extended ListView styles
/// See http://msdn.microsoft.com/library/en-us/shellcc/platform/Controls/listview/lvsetex.asp?frame=true
/// </summary>
[Flags]
public enum ListViewExtendedStyles
{
	/// <summary>
	/// LVS_EX_GRIDLINES
	/// </summary>
	GridLines = 0x00000001,
	/// <summary>
	/// LVS_EX_SUBITEMIMAGES
	/// </summary>
	SubItemImages = 0x00000002,
	/// <summary>
	/// LVS_EX_CHECKBOXES
	/// </summary>
	CheckBoxes = 0x00000004,
	/// <summary>
	/// LVS_EX_TRACKSELECT
	/// </summary>
	TrackSelect = 0x00000008,
	/// <summary>
	/// LVS_EX_HEADERDRAGDROP
	/// </summary>
	HeaderDragDrop = 0x00000010,
	/// <summary>
	/// LVS_EX_FULLROWSELECT
	/// </summary>
	FullRowSelect = 0x00000020, // applies to report mode only
	/// <summary>
	/// LVS_EX_ONECLICKACTIVATE
	/// </summary>
	OneClickActivate = 0x00000040,
	/// <summary>
	/// LVS_EX_TWOCLICKACTIVATE
	/// </summary>
	TwoClickActivate = 0x00000080,

	/// <summary>
	/// Undocumented, please see http://support.microsoft.com/default.aspx?scid=kb;en-us;831805
	/// </summary>
	NoSnapColumnSelect = 0x02000000,

    /// <summary>
    /// LVS_EX_FLATSB
    /// </summary>
    FlatScrollBar = 0x00000100,
    /// <summary>
    /// LVS_EX_REGIONAL
    /// </summary>
    Regional = 0x00000200,
    /// <summary>
    /// LVS_EX_INFOTIP
    /// </summary>
    InfoTip = 0x00000400, // listview does InfoTips for you
    /// <summary>
    /// LVS_EX_UNDERLINEHOT
    /// </summary>
    UnderlineHot = 0x00000800,
    /// <summary>
    /// LVS_EX_UNDERLINECOLD
    /// </summary>
    UnderlineCold = 0x00001000,
    /// <summary>
    /// LVS_EX_MULTIWORKAREAS
    /// </summary>
    MultilWorkAreas = 0x00002000,
    /// <summary>
    /// LVS_EX_LABELTIP
    /// </summary>
    LabelTip = 0x00004000, // listview unfolds partly hidden labels if it does not have infotip text
    /// <summary>
    /// LVS_EX_BORDERSELECT
    /// </summary>
    BorderSelect = 0x00008000, // border selection style instead of highlight
    /// <summary>
    /// LVS_EX_DOUBLEBUFFER
    /// </summary>
    DoubleBuffer = 0x00010000, 
    /// <summary>
    /// LVS_EX_HIDELABELS
    /// </summary>
    HideLabels = 0x00020000, 
    /// <summary>
    /// LVS_EX_SINGLEROW
    /// </summary>
    SingleRow = 0x00040000,
    /// <summary>
    /// LVS_EX_SNAPTOGRID
    /// </summary>
    SnapToGrid = 0x00080000,  // Icons automatically snap to grid.
    /// <summary>
    /// LVS_EX_SIMPLESELECT
    /// </summary>
    SimpleSelect = 0x00100000 
}

/// <summary>
/// Wraps access to the ListView control via P/Invoke
/// </summary>
public class ListViewHelper
{
	/// <summary>
	/// Provides access to the native Windows SendMessage Function
	/// </summary>
	[DllImport("user32.dll", CharSet=CharSet.Auto)]
	static extern int SendMessage(IntPtr handle, int messg, int wparam, int lparam);

	// Prevents a default instance of the ListViewHelper class from being created.
	private ListViewHelper()
	{
	}

	/// <summary>
	/// Sets extended ListView styles
	/// See http://msdn.microsoft.com/library/en-us/shellcc/platform/Controls/listview/lvm_setextendedlistviewstyle.asp
	/// </summary>
	/// <param name="control">ListView control whose style is to be changed</param>
	/// <param name="exStyle">Combination of ListViewExtendedStyles values</param>
	public static void SetExtendedStyle(Control control, ListViewExtendedStyles exStyle)
	{
		// Reads, merges and writes back the styles, so existing styles are kept. This method only
		// adds flags and never clears any. Reading Handle creates the window if it does not exist
		// yet. Every flag is below 0x80000000, so the int casts keep all bits.
		ListViewExtendedStyles styles;
		// Read the extended ListView styles for the control
		styles = (ListViewExtendedStyles) SendMessage(control.Handle, (int)ListViewMessages.GetExtendedStyle, 0, 0);
		// Adds the new style to the existing styles
		styles |= exStyle;
		// Write the extended ListView styles for the control
		SendMessage(control.Handle, (int)ListViewMessages.SetExtendedStyle, 0, (int)styles);
	}

	/// <summary>
	/// Also turns on BorderSelect. DisableDoubleBuffer clears both flags, so the two calls are
	/// meant as a pair.
	/// </summary>
	public static void EnableDoubleBuffer(Control control)
	{
        ListViewExtendedStyles styles;
        // Read the extended ListView styles for the control
        styles = (ListViewExtendedStyles)SendMessage(control.Handle, (int)ListViewMessages.GetExtendedStyle, 0, 0);
        // Adds the new style to the existing styles
        styles |= ListViewExtendedStyles.DoubleBuffer | ListViewExtendedStyles.BorderSelect;
        // Write the extended ListView styles for the control
        SendMessage(control.Handle, (int)ListViewMessages.SetExtendedStyle, 0, (int)styles);
    }

    public static void DisableDoubleBuffer(Control control)
    {
        ListViewExtendedStyles styles;
        // Read the extended ListView styles for the control
        styles = (ListViewExtendedStyles)SendMessage(control.Handle, (int)ListViewMessages.GetExtendedStyle, 0, 0);
        // Removes the double buffer styles from the existing styles
        styles -= styles & ListViewExtendedStyles.DoubleBuffer;
        // Subtracting "styles & flag" clears the flag only when it is set. Subtracting the flag
        // itself would borrow from other bits when it is clear. With styles 0x10021, DoubleBuffer
        // gives 0x00021. With styles 0x00021, the value is left unchanged.
        styles -= styles & ListViewExtendedStyles.BorderSelect;
        // Write the extended ListView styles for the control
        SendMessage(control.Handle, (int)ListViewMessages.SetExtendedStyle, 0, (int)styles);
    }
}
