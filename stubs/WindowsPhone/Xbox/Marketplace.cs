// Stand-in for the Xbox Live SDK's marketplace (Microsoft.Xbox.Marketplace): offers from xboxlive.txt, receipts in data/xboxlive/receipts.txt; a purchase takes no payment and adds no receipt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Foundation;
using WindowsPhone.Xbox;

namespace Microsoft.Xbox.Marketplace
{
    public enum ItemType
    {
        AvatarItem = 0,
        Game = 1,
        Consumable = 2,
        NonConsumable = 3
    }

    public enum OrderingOption
    {
        /// <summary>In the order the offers joined the catalogue (their order in xboxlive.txt).</summary>
        CatalogVersion
    }

    public sealed class Offer
    {
        internal Offer()
        {
        }

        public Guid OfferId { get; internal set; }

        public string OfferName { get; internal set; }

        public string DisplayPrice { get; internal set; }

        public string SellText { get; internal set; }

        public ItemType OfferType { get; internal set; }

        public uint ContentCategory { get; internal set; }
    }

    public sealed class OfferCollection : ItemCollection<Offer>
    {
        internal OfferCollection(IReadOnlyList<Offer> items) : base(items)
        {
        }
    }

    public sealed class Receipt
    {
        internal Receipt(Guid offerId)
        {
            OfferId = offerId;
        }

        public Guid OfferId { get; private set; }
    }

    public sealed class ReceiptCollection : ItemCollection<Receipt>
    {
        internal ReceiptCollection(IReadOnlyList<Receipt> items) : base(items)
        {
        }
    }

    public static class MarketplaceService
    {
        private const string ReceiptsFile = "receipts.txt";

        /// <summary>
        /// A page of the title's offers of one type (maxItems 0: all from startIndex on), of one content
        /// category unless it is 0, in catalogue order or its reverse. Another title has no offers here.
        /// </summary>
        public static IAsyncOperation<OfferCollection> EnumerateOffersAsync(uint titleId, uint startIndex, uint maxItems, ItemType itemType, uint contentCategory, OrderingOption ordering, bool descending)
        {
            return AsyncOperation<OfferCollection>.Run(delegate
            {
                XboxLiveSettings settings = XboxLiveServer.ReadSettings();
                IEnumerable<Offer> offers = titleId == settings.TitleId ? settings.Offers : Enumerable.Empty<Offer>();
                offers = offers.Where(o => o.OfferType == itemType && (contentCategory == 0 || o.ContentCategory == contentCategory));
                if (descending)
                {
                    offers = offers.Reverse();
                }
                return new OfferCollection(Page(offers, startIndex, maxItems));
            });
        }

        /// <summary>
        /// A page of the signed-in gamer's receipts for the title (maxItems 0: all from startIndex on),
        /// oldest first; only those for the given offers when offerIds is given.
        /// </summary>
        public static IAsyncOperation<ReceiptCollection> GetReceiptsAsync(uint titleId, uint startIndex, uint maxItems, IEnumerable<Guid> offerIds)
        {
            return AsyncOperation<ReceiptCollection>.Run(delegate
            {
                UserIdentity me = XboxLiveServer.RequireSignedIn();
                XboxLiveSettings settings = XboxLiveServer.ReadSettings();
                IEnumerable<Receipt> receipts = Enumerable.Empty<Receipt>();
                if (titleId == settings.TitleId)
                {
                    string xuid = XboxLiveServer.Text(me.Xuid);
                    receipts = XboxLiveServer.ReadRows(ReceiptsFile).Where(r => r[0] == xuid).Select(r => new Receipt(Guid.Parse(r[1])));
                }
                if (offerIds != null)
                {
                    var wanted = new HashSet<Guid>(offerIds);
                    receipts = receipts.Where(r => wanted.Contains(r.OfferId));
                }
                return new ReceiptCollection(Page(receipts, startIndex, maxItems));
            });
        }

        /// <summary>
        /// Shows the purchase of one of the title's offers to the signed-in gamer and completes; no payment
        /// is taken, so no receipt is added.
        /// </summary>
        public static IAsyncAction ShowPurchaseAsync(Guid offerId)
        {
            return AsyncAction.Run(delegate
            {
                UserIdentity me = XboxLiveServer.RequireSignedIn();
                Offer offer = FindOffer(offerId);
                Console.WriteLine("[Xbox] Purchase of \"" + offer.OfferName + "\" (" + offer.DisplayPrice + ") shown to " + me.Gamertag + ": no payment is taken here; no receipt is added.");
            });
        }

        /// <summary>
        /// Test hook, for tests only: the test gamer named in xboxlive.txt holds this many receipts for the
        /// offer, as that many paid purchases would leave.
        /// </summary>
        public static void SetPurchaseCountForTest(Guid offerId, uint count)
        {
            FindOffer(offerId);
            string xuid = XboxLiveServer.Text(XboxLiveServer.ReadSettings().Gamer.Xuid);
            string offer = offerId.ToString();
            lock (XboxLiveServer.Sync)
            {
                List<string[]> rows = XboxLiveServer.ReadRows(ReceiptsFile).Where(r => !(r[0] == xuid && Guid.Parse(r[1]) == offerId)).ToList();
                for (uint i = 0; i < count; i++)
                {
                    rows.Add(new[] { xuid, offer, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) });
                }
                XboxLiveServer.WriteRows(ReceiptsFile, rows);
            }
        }

        private static Offer FindOffer(Guid offerId)
        {
            Offer offer = XboxLiveServer.ReadSettings().Offers.FirstOrDefault(o => o.OfferId == offerId);
            if (offer == null)
            {
                throw new ArgumentException("The title has no offer " + offerId + ".", "offerId");
            }
            return offer;
        }

        private static List<T> Page<T>(IEnumerable<T> items, uint startIndex, uint maxItems)
        {
            items = items.Skip((int)Math.Min(startIndex, int.MaxValue));
            if (maxItems > 0)
            {
                items = items.Take((int)Math.Min(maxItems, int.MaxValue));
            }
            return items.ToList();
        }
    }
}
