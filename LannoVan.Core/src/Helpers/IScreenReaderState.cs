namespace LannoVan.Core.Helpers
{
    /// <summary>
    /// Describes a component that can retrieve the current state of the screen reader
    /// </summary>
    public interface IScreenReaderState
    {
        /// <summary>
        /// Returns whether the screen reader is enabled or not
        /// </summary>
        bool IsScreenReaderEnabled();
    }
}
