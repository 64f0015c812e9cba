/*
 * Records where a location detail was opened from: nowhere, the map, or the list.
 */
namespace LannoVan.Core.Maps
{
    internal enum LocationDetailOriginator
    {
        None,
        Map,
        List
    }
}
