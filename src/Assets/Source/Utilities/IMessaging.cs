namespace Assets.Source.Utilities
{
    /// <summary>
    /// A listener that subscribes to the game's events and unsubscribes from them.
    /// </summary>
    public interface IMessaging
    {
        void subscribe();
        void unsubscribe();
    }
}
