/*
 * Holds constants for MapPage: the list header's height and collapsed offset, a location-accuracy
 * limit and two preset map spans.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LannoVan.Core.Api;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Controls;
using LannoVan.Core.Controls.Details;
using LannoVan.Core.Controls.List;
using LannoVan.Core.Helpers;
using LannoVan.Core.Metrics;
using LannoVan.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core
{
    public partial class MapPage
    {
        /// <summary>
        /// Its negation sets ATMListHeaderTranslationY below, so changing this also moves the
        /// collapsed position.
        /// </summary>
        public static readonly double ATMListHeaderHeight = 60;

        /// <summary>
        /// TranslationY at which only the header of the list frame shows. This is the collapsed
        /// resting position.
        /// </summary>
        public static readonly double ATMListHeaderTranslationY = -ATMListHeaderHeight;

        public static readonly double InitialisationLocationAccuracyMax = 250;

        /// <summary>
        /// Spans a 400 km radius around the given centre.
        /// </summary>
        public static MapSpan UkExtent = MapSpan.FromCenterAndRadius(
            new Position(53.5871, -2.6185),
            Distance.FromKilometers(400));

        /// <summary>
        /// Sized in degrees rather than distance: 6.0 degrees of latitude by 5.5 of longitude
        /// around the centre.
        /// </summary>
        public static MapSpan OuterUkExtent = new MapSpan(
            new Position(55, -3.5),
            6.0,
            5.5);
    }
}
