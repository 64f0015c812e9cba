/*
 * Identifies where a location detail originated: none, map or list.
 */
namespace LannoVan.Maps
{
	enum LocationDetailOriginator
	{
		None,
		Map,
		List
	}
}
