/*
 * Supplies fixed heading, image and description texts for a disclosure page from constants, and
 * passes a permission result to ShowPermission subscribers through CallShowPermission.
 */
using System;

using LannoVan.Core.Constants;

namespace LannoVan.Core.ViewModels
{
    public class DisclosureViewModel
    {
        public string Heading
        {
            get { return LinkConstants.DisclosureView.HeadingText; }
        }

        public string PageImage
        {
            get { return LinkConstants.DisclosureView.Image; }
        }
        
        public string Description
        {
            get { return LinkConstants.DisclosureView.Description; }
        }

        public event Action<bool> ShowPermission;

        internal void CallShowPermission(bool granted)
        {
            // Nothing happens when no handler is attached.
            ShowPermission?.Invoke(granted);
        }
    }
}
