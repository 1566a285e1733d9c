/*
 * The regimes of play; GameScene makes one mode button for each value.
 */
namespace Assets.Source.Masters
{
    public enum GameRegime
    {
        Free,
        Time,
        Rivals
    }
}
