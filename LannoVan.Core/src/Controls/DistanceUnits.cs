/*
 * Distance units whose EnumMember names set their serialized string forms.
 */
using System.Runtime.Serialization;

namespace LannoVan.Core.Controls
{
    public enum DistanceUnits
    {
        [EnumMember(Value = "Miles")]
        Miles,
        [EnumMember(Value = "Kilometers")]
        Kilometers
    }
}
