/*
 * Lists the possible sources of the ATM list: none, a search, or favourites.
 */
namespace LannoVan.Core.Maps
{
    internal enum AtmListSource
    {
        None,
        Search,
        Favourites
    }
}
