/*
 * Lists the title's marketplace offers, each with a count of the user's receipts for it, and
 * starts purchases. GetOffers chains two asynchronous calls: it enumerates offers, and only if
 * that completes does it fetch receipts, then it builds the bridge offer list. GetOffers also
 * records each offer's id string against its Guid. BuyOffer uses that map, so only offers returned
 * by an earlier GetOffers can be bought. A completed purchase tells the bridge and calls GetOffers
 * again so the counts update.
 */
using Microsoft.Xbox.Marketplace;
using ValsaVia;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Windows.Foundation;
using UnityEngine;

namespace XBLivePlugin
{
    class Marketplace
    {
        /// <summary>
        /// Written from completion callbacks and read by BuyOffer; entries are overwritten on each
        /// refresh and never removed.
        /// </summary>
        ConcurrentDictionary<string, Guid> m_stringGuidMap = new ConcurrentDictionary<string, Guid>();

        public Marketplace()
        {
            RRGXBoxLiveBridge._GetOffers = GetOffers;
            RRGXBoxLiveBridge._BuyOffer = BuyOffer;
        }

        public void GetOffers()
        {

            try
            {
                IAsyncOperation<OfferCollection> op = MarketplaceService.EnumerateOffersAsync(Microsoft.Xbox.XboxLIVEService.ServiceClient.TitleId, 0, 50, ItemType.Game, 0, OrderingOption.CatalogVersion, false);
                AsyncOpsManager.Instance.AddOp(op, (info) =>
                {
                    if (info.Status == AsyncStatus.Completed)
                    {
                        OfferCollection offers = op.GetResults();

                        List<RRGXBoxLiveBridge.Offer> unityOffers = new List<RRGXBoxLiveBridge.Offer>();

                        // The offer results are captured by this nested callback, so they are used
                        // only after the receipts arrive.
                        IAsyncOperation<ReceiptCollection> subOp = MarketplaceService.GetReceiptsAsync(Microsoft.Xbox.XboxLIVEService.ServiceClient.TitleId, 0, 0, null);
                        AsyncOpsManager.Instance.AddOp(subOp, (subInfo) =>
                        {
                            if (subInfo.Status == AsyncStatus.Completed)
                            {
                                ReceiptCollection receipts = subOp.GetResults();

                                foreach (Offer offer in offers.Items)
                                {
                                    RRGXBoxLiveBridge.Offer unityOffer = new RRGXBoxLiveBridge.Offer();

                                    unityOffer.category = offer.ContentCategory;
                                    unityOffer.displayPrice = offer.DisplayPrice;
                                    unityOffer.offerId = offer.OfferId.ToString();
                                    m_stringGuidMap[unityOffer.offerId] = offer.OfferId;
                                    unityOffer.offerName = offer.OfferName;
                                    unityOffer.sellText = offer.SellText;
                                    // The offer type is cast to the bridge enum by its numeric
                                    // value.
                                    unityOffer.offerType = (RRGXBoxLiveBridge.MarketItemType)offer.OfferType;

                                    // Each receipt with a matching OfferId adds one; for example,
                                    // two receipts for the same offer give numPurchased 2, and an
                                    // offer with no receipts stays 0.
                                    foreach (Receipt receipt in receipts.Items)
                                    {
                                        if (receipt.OfferId == offer.OfferId)
                                        {
                                            unityOffer.numPurchased++;
                                        }
                                    }

                                    unityOffers.Add(unityOffer);
                                }

                                // The list goes to the bridge directly from the completion
                                // callback, with no switch to the app thread.
                                RRGXBoxLiveBridge.Instance._ReceiveOffers(unityOffers);
                            }
                            else
                            {
                                // On either failure the error is only logged; _ReceiveOffers is
                                // not called, so the bridge gets no list.
                                UnityEngine.Debug.LogError("Exception error trying to get offer receipts");
                            }
                        });


                    }
                    else
                    {
                        UnityEngine.Debug.LogError("Exception error trying to get offers");
                    }
                });
            } catch (Exception e)
            {
                UnityEngine.Debug.LogError("Exception " + e.Message + " trying to get offers");
            }
        }

        /// <summary>
        /// An id not found in the map is ignored, and _OnBuyOfferComplete is not called.
        /// </summary>
        public void BuyOffer(string guidString)
        {
            if (m_stringGuidMap.ContainsKey(guidString))
            {
                WindowsPlugin.RunOnUIThread(() =>
                {
                    IAsyncAction op = MarketplaceService.ShowPurchaseAsync(m_stringGuidMap[guidString]);
                    AsyncOpsManager.Instance.AddOp(op, (info) =>
                    {
                        WindowsPlugin.RunOnAppThread(() =>
                        {
                            // Completed passes the id back and refreshes offers. Canceled and
                            // Error both pass null, and any other status reports nothing.
                            if (info.Status == AsyncStatus.Completed)
                            {
                                RRGXBoxLiveBridge.Instance._OnBuyOfferComplete(guidString);
                                GetOffers();
                            }
                            else if (info.Status == AsyncStatus.Canceled)
                            {
                                RRGXBoxLiveBridge.Instance._OnBuyOfferComplete(null);
                            }
                            else if (info.Status == AsyncStatus.Error)
                            {
                                RRGXBoxLiveBridge.Instance._OnBuyOfferComplete(null);
                            }
                        });
                    });
                });
            }
        }
    }

}
