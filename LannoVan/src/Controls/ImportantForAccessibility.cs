/*
 * Accessibility importance levels; NoHideDescendants is explicitly 4, so value 3 is skipped.
 */
namespace LannoVan.Controls
{
	public enum ImportantForAccessibility
    {
		Auto,
		Yes,
		No,
		NoHideDescendants = 4
    }
}
