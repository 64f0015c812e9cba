/*
 * Contract for getting the image file name, z-index and image height to show for a location.
 */
using LannoVan.Core.Api.Entities;

namespace LannoVan.Core.Maps
{
    public interface ILocationImageResolver
    {
        string GetImageFilename(LocationBase location);
        int GetZIndex(LocationBase location);
        string GetImageHeight(LocationBase location);
    }
}
