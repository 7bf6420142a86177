/// <summary>
/// The languages of the big configuration, and the current one.
/// </summary>
public static class LangaugeList
{
    public static ConfigBig.Languages langaugeList;
    public static string defaultLang;
}
