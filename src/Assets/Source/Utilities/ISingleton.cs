namespace Assets.Source.Utilities
{
    /// <summary>
    /// A master that keeps one instance of itself in the scene.
    /// </summary>
    public interface ISingleton
    {
        void singleton();
    }
}
