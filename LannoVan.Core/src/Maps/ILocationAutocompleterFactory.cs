namespace LannoVan.Core.Maps
{
    /// <summary>
    /// Lets callers get autocompleters without depending on a concrete implementation.
    /// </summary>
    public interface ILocationAutocompleterFactory
    {
        /// <summary>
        /// Creates a new instance of an object for location autocompletion.
        /// </summary>
        ILocationAutocompleter Create();
    }
}
