using UnityEngine.UI;

/// <summary>
/// The chapter list's scroll view; DisplaySeason sets its normalized positions.
/// </summary>
public class ScrollRectEx : ScrollRect
{
}
