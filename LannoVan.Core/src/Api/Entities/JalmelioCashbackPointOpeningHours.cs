/*
 * Ties one day's opening times, inherited from BaseOpeningHours, to the cashback point they belong
 * to through a string id that raises a change notification when it changes.
 */
namespace LannoVan.Core.Api.Entities
{
    public class JalmelioCashbackPointOpeningHours : BaseOpeningHours
    {
        private string jalmelioCashbackPointId;

        /// <summary>
        /// Id of JalmelioCashbackPoint this applies to
        /// Table index
        /// </summary>
        public string JalmelioCashbackPointId
        {
            get { return jalmelioCashbackPointId; }
            set
            {
                if (value != jalmelioCashbackPointId)
                {
                    jalmelioCashbackPointId = value;
                    OnPropertyChanged("JalmelioCashbackPointId");
                }
            }
        }
    }
}
