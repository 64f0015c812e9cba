using Xamarin.Forms;

namespace LannoVan.Core.Extensions
{
    public static class ListViewExtensions
    {
        /// <summary>
        /// Makes every row tap select that row, so ItemSelected is raised for each tap, the same
        /// row tapped twice included.
        /// </summary>
        public static void EnableComputedSelectionChangedEvents(this ListView listView)
        {
            listView.ItemTapped += (sender, e) =>
            {
                if (!Equals(listView.SelectedItem, e.Item))
                {
                    listView.SelectedItem = e.Item;
                }
            };
        }
    }
}
