/*
 * Adds to the shared day-and-times opening model the id of the banking hub an entry belongs to,
 * and notifies bindings when that id changes.
 */
namespace LannoVan.Core.Api.Entities
{
    public class BankingHubsOpeningHours : BaseOpeningHours
    {
        private string bankingHubId;

        /// <summary>
        /// Id of BankingHub this applies to
        /// Table index
        /// </summary>
        public string BankingHubId
        {
            get { return bankingHubId; }
            set
            {
                if (value != bankingHubId)
                {
                    bankingHubId = value;
                    OnPropertyChanged("BankingHubId");
                }
            }
        }
    }
}
