/*
 * Factory interface whose Create method returns an ILocationAutocompleter.
 */
namespace LannoVan.Maps
{
	public interface ILocationAutocompleterFactory
    {
		ILocationAutocompleter Create();
    }
}
