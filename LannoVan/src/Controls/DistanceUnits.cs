/*
 * Distance units; EnumMember attributes give each unit its serialized text name.
 */
using System.Runtime.Serialization;

namespace LannoVan.Controls
{
	public enum DistanceUnits
    {
		[EnumMember(Value = "Miles")]
		Miles,
		[EnumMember(Value = "Kilometers")]
		Kilometers
    }
}
