/// <summary>
/// One download for AssetCache: stored under forceLocalFileName, else under its key; an expirable
/// one is fetched again once a day old.
/// </summary>
public class Asset
{
    public string srcUrl;
    public bool isExpirable;
    public string forceLocalFileName;
}
