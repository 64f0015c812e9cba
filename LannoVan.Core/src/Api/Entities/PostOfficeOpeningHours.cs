/*
 * Extends the shared day-and-times opening model with the id of the post office an entry belongs
 * to, and raises a notification when that id changes.
 */
namespace LannoVan.Core.Api.Entities
{
    public class PostOfficeOpeningHours : BaseOpeningHours
    {
        private string postOfficeId;

        /// <summary>
        /// Id of PostOffice this applies to
        /// Table index
        /// </summary>
        public string PostOfficeId
        {
            get { return postOfficeId; }
            set
            {
                if (value != postOfficeId)
                {
                    postOfficeId = value;
                    OnPropertyChanged("PostOfficeId");
                }
            }
        }
    }
}
