// Stand-in for OldMoatGames.AnimatedGifPlayer: a component the loading panel holds; it plays nothing.
namespace OldMoatGames
{
    public class AnimatedGifPlayer : UnityEngine.MonoBehaviour { }
}
