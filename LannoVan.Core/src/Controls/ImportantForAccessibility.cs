/*
 * Accessibility levels with fixed numbers 0, 1, 2 and 4; 3 is unused.
 */
namespace LannoVan.Core.Controls
{
    public enum ImportantForAccessibility
    {
        Auto = 0,
        Yes = 1,
        No = 2,
        NoHideDescendants = 4
    }
}
