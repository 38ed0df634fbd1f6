/// <summary>
/// Message numbers for getting and setting a list view's extended style, counted from First.
/// </summary>
public enum ListViewMessages
{
   First           = 0x1000,
   SetExtendedStyle = ( First + 54 ),
   GetExtendedStyle = ( First + 55 )
}
