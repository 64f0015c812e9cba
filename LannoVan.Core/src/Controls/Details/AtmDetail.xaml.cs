/*
 * Builds the ATM detail view on top of Detail, adding a screen-reader heading and two kinds of web
 * links. The constructor builds the XAML first and then calls Initialize, because the base
 * Initialize needs HeadingLayout to exist. Initialize wraps the base heading text and wires three
 * buttons. Two of them open the charges page and one opens the cash-at-the-till page. Each link is
 * built from the test or prod website base and opened in an in-app web page through OpenWebView.
 */
using LannoVan.Core.Constants;
using LannoVan.Core.Helpers;
using LannoVan.Core.ViewModels.Details;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoVan.Core.Controls.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AtmDetail : Detail<AtmDetailViewModel>
    {
        public AtmDetail()
        {
            try
            {
                InitializeComponent();
                Initialize();
            }
            catch (Exception e)
            {
                // The exception is handed to DebugHelpers.L. It is then rethrown wrapped, so
                // whoever creates the view still sees the failure, with the original exception
                // kept as the inner one.
                DebugHelpers.L(e, 0, "Failed to initialise atm details");
                throw new Exception("Failed to initial atm details", e);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The current generator is captured before it is replaced. The new lambda calls the
            // captured one, so the text reads "ATM details for <base text>, use this to close";
            // reading detailHeadingConcatenator.Text inside the lambda instead would call itself
            // without end.
            Func<string> atmDetailHeadingBaseTextGenerator = detailHeadingConcatenator.Text;
            detailHeadingConcatenator.Text = () => $"ATM details for {atmDetailHeadingBaseTextGenerator()}, use this to close";

            // Both charge buttons share one handler, so both open the same charges page.
            OtherChargesBtn.Clicked += async (s, e) => { await OtherChargesMayApplyButton_Tapped(s, e).ConfigureAwait(false); };
            OtherChargesWithdrawalBtn.Clicked += async (s, e) => { await OtherChargesMayApplyButton_Tapped(s, e).ConfigureAwait(false); };
            whatIsButton.Clicked += async (s, e) => { await WhatIsCashbackAtTheTillButton_Tapped(s, e).ConfigureAwait(false); };
        }

        protected override Layout<View> Heading => HeadingLayout;

        async Task WhatIsCashbackAtTheTillButton_Tapped(object sender, EventArgs e)
        {
            string mainTargetUrl = "/consumers/cash-at-the-till";

            // The site is TestSite when App.IsInternalTestEnvironment is true and ProdSite
            // otherwise, with the path appended. DevSite is never picked here, and the join works
            // because neither base ends in a slash.
            Uri url = App.IsInternalTestEnvironment ? new Uri(LinkConstants.Urls.Website.TestSite+mainTargetUrl) : new Uri(LinkConstants.Urls.Website.ProdSite+mainTargetUrl);

            await OpenWebView(url, string.Format(LinkConstants.WhatIsText, LinkConstants.CashAtTheTill.ToLower()));
        }

        async Task OtherChargesMayApplyButton_Tapped(object sender, EventArgs e)
        {
            string mainTargetUrl = "/consumers/charges";

            Uri url = App.IsInternalTestEnvironment ? new Uri(LinkConstants.Urls.Website.TestSite+mainTargetUrl) : new Uri(LinkConstants.Urls.Website.ProdSite+mainTargetUrl);

            await OpenWebView(url, LinkConstants.OtherChargesText);
        }
    }
}
