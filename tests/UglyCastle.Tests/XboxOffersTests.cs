/*
 * Checks Xbox Live marketplace offers through the bridge and JALVANEXXboxLiveOffer. Offers arrive
 * at sign-in with the gamer's purchase counts, and a purchase raises OnBuyOfferComplete with the
 * offer's id. Ownership follows the refreshed receipts. An unlisted offer completes not at all,
 * and a purchase the service fails completes with a null id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Xbox.Marketplace;
using WindowsPhone.Xbox;
using Xunit;

public class XboxOffersTests : XboxLiveTest
{
    /// <summary>
    /// Ids of the two offers that the test service lists.
    /// </summary>
    private const string Castle = "6bd0c311-6b26-42b1-9cd1-3ca9436aa35e";
    private const string Cathedral = "b6e39b0f-3c0b-4c45-b95a-99bcdec37690";

    private readonly List<string> m_completed = new List<string>();

    public XboxOffersTests()
    {
        RRGXBoxLiveBridge.OnBuyOfferComplete += id => m_completed.Add(id);
    }

    [Fact]
    public void OffersAreListedAtSignInWithTheGamersPurchaseCounts()
    {
        // A purchase count of 2, set before sign-in, shows up in the listing and makes the offer
        // count as purchased.
        MarketplaceService.SetPurchaseCountForTest(new Guid(Castle), 2);
        SignIn();
        Assert.Equal(new[] { Castle + " Castle Pack $0.99 Game 1 x2", Cathedral + " Cathedral Pack $1.99 Game 1 x0" },
            Bridge.Offers.Select(o => o.offerId + " " + o.offerName + " " + o.displayPrice + " " + o.offerType + " " + o.category + " x" + o.numPurchased));
        Assert.Equal("Ten more castles to build.", new JALVANEXXboxLiveOffer(Castle).GetOfferInfo().sellText);
        Assert.True(new JALVANEXXboxLiveOffer(Castle).IsPurchased());
        Assert.False(new JALVANEXXboxLiveOffer(Cathedral).IsPurchased());
    }

    [Fact]
    public void APurchaseCompletesWithTheOfferAndOwnershipComesFromTheRefreshedReceipts()
    {
        JALVANEXXboxLiveOffer castle = new JALVANEXXboxLiveOffer(Castle);
        SignIn();
        castle.Purchase();
        Pump();
        Assert.Equal(new[] { Castle }, m_completed);
        // The service still reports no purchase, so a completed purchase alone does not make the
        // offer owned.
        Assert.False(castle.IsPurchased());

        castle.Purchase();
        // The dispatcher pump runs the purchase step before the service count is set to 1; the
        // next pump refreshes the receipts and shows ownership.
        Dispatcher.Pump();
        MarketplaceService.SetPurchaseCountForTest(new Guid(Castle), 1);
        Pump();
        Assert.True(castle.IsPurchased());
    }

    [Fact]
    public void AnOfferNotListedCannotBeBought()
    {
        SignIn();
        new JALVANEXXboxLiveOffer(Guid.NewGuid().ToString()).Purchase();
        Pump();
        Assert.Empty(m_completed);
    }

    [Fact]
    public void APurchaseTheServiceFailsCompletesWithNoOffer()
    {
        SignIn();
        XboxLiveServer.SignOutUser(ConnectionLost);
        new JALVANEXXboxLiveOffer(Castle).Purchase();
        Pump();
        Assert.Equal(new string[] { null }, m_completed);
    }
}
