/*
 * Resolves a location's image filename and its z-index value.
 */
using LannoVan.Api.Entities;

namespace LannoVan.Maps
{
	public interface ILocationImageResolver
	{
		string GetImageFilename(LocationBase location);
		int GetZIndex(LocationBase location);
	}
}
