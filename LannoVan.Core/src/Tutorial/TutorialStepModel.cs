using Xamarin.Forms;

namespace LannoVan.Core.Tutorial
{
    /// <summary>
    /// A tutorial step with heading, description, image and colours; Content is an optional custom
    /// view for the step.
    /// </summary>
    public class TutorialStepModel : TutorialStepModelBase
    {
        /// <summary>
        /// Text to display as the tutorial step's heading.
        /// </summary>
        public string Heading { get; set; }

        /// <summary>
        /// Text to display as the description of the tutorial step.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Background color of the container housing the tutorial step elements.
        /// </summary>
        public Color PageBackgroundColor { get; set; }

        /// <summary>
        /// Image to display within the tutorial step,
        /// </summary>
        public FileImageSource PageImage { get; set; }

        /// <summary>
        /// Whether the tutorial step can be the last step in the series.
        /// </summary>
        public bool CanFinishTutorial { get; set; }

        /// <summary>
        /// Whether the tutorial can be skipped from this step.
        /// </summary>
        public bool CanSkipTutorial { get; set; }

        /// <summary>
        /// Custom view shown within the step; may be left null.
        /// </summary>
        public View Content { get; set; }
    }
}
