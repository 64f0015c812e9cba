/*
 * Builds the user-facing title for a nearby-location notification once, at construction, from the
 * location's runtime subtype and, for ATMs, its Type string.
 */
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Constants;

using System;

namespace LannoVan.Core.Notifications
{
    public class NearbyLocationNotification
    {
        public LocationBase Location { get; }
        public string Title { get; }

        /// <summary>
        /// Throws NotImplementedException for any LocationBase subtype that GetTitle does not
        /// handle.
        /// </summary>
        public NearbyLocationNotification(LocationBase location)
        {
            Location = location;

            this.Title = GetTitle(this.Location);
        }

        private string GetTitle(LocationBase location)
        {
            switch (location)
            {
                // Must precede the plain Atm case. A WithdrawalCharge above 0 yields "pay",
                // otherwise "free".
                case Atm atm when atm.Type == "ATM_CT":
                    return $"Nearby {(atm.WithdrawalCharge > 0 ? "pay" : "free")} to use {LinkConstants.CashAtTheTill} service at {atm.Premises}";
                case Atm atm:
                    return $"Nearby ATM at {atm.Premises}";
                case PostOffice postOffice:
                    return $"Nearby Post Office at {postOffice.LocationName}";
                case BankingHubs bankingHub:
                    return $"Nearby Banking Hub at {bankingHub.LocationName}";
                case JalmelioCashbackPoint cashbackPoint:
                    return $"Nearby {LinkConstants.CashbackPoint} at {cashbackPoint.LocationName}";
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
