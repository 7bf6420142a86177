// Stand-in for BetterStreamingAssets: Initialize has nothing to open here.
public static class BetterStreamingAssets
{
    public static void Initialize() { }
}
