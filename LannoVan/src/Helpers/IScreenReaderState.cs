/*
 * Abstracts a query for whether a screen reader is enabled.
 */
namespace LannoVan.Helpers
{
	public interface IScreenReaderState
    {
        bool IsScreenReaderEnabled();
    }
}
