/*
 * Internal enum recording the ATM list's origin: none, search or favourites.
 */
namespace LannoVan.Maps
{
	internal enum AtmListSource
	{
		None,
		Search,
		Favourites
	}
}
