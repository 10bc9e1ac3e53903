/*
 * Connects the JALVANEXMetroBridge store hooks to the Windows Phone store API for product
 * listings, ownership checks and purchases. Listing and purchase requests start on the UI thread,
 * and their async operations are handed to AsyncOpsManager. The completion callbacks then run when
 * a polling pass sees those operations finish. Their results reach the game through bridge or
 * JALVANEXStoreKitManager callbacks scheduled with RunOnAppThread. Ownership checks read the
 * license information directly and return at once.
 */
using System;
using UnityPlayer;
using System.Windows;
using Windows.ApplicationModel.Store;
using Windows.Foundation;
using System.Collections.Generic;

namespace ValsaVia
{
    public sealed class IAPManager
    {
        /// <summary>
        /// Lists of transaction ids per product, read by IsLocallyFulfilled; a product with no
        /// entry counts as not fulfilled.
        /// </summary>
        Dictionary<string, List<Guid>> grantedConsumableTransactionIds = new Dictionary<string, List<Guid>>();

        public IAPManager()
        {
            JALVANEXMetroBridge._OwnsProduct = OwnsProduct;
            JALVANEXMetroBridge._BuyProduct = BuyProduct;
            JALVANEXMetroBridge._LoadProductInfo = LoadInAppPurchaseInfo;
        }

        /// <summary>
        /// Loads every product listing for the app and reports them as StoreKitProduct entries. The
        /// caller gets nothing back directly: the store call runs on the UI thread, and the result
        /// is handled in the AsyncOpsManager callback.
        /// </summary>
        public void LoadInAppPurchaseInfo( object skusObj )
        {
            WindowsPlugin.RunOnUIThread(
            delegate()
            {
                try
                {
                    // Starting the request inside the try means a synchronous throw is reported as
                    // a list failure by the catch below.
                    var op = CurrentApp.LoadListingInformationAsync();

                    AsyncOpsManager.Instance.AddOp( op,
                        (IAsyncInfo info) =>
                        {
                            // Any finished status other than Completed, including Canceled, is
                            // reported as a failure. The message is "error " followed by the
                            // exception's message, or nothing after it when ErrorCode is null.
                            if( info.Status == AsyncStatus.Completed )
                            {
                                // Get the ListingInformation object.
                                ListingInformation listingInformation = op.GetResults();
                                var productInfoMap = new List<StoreKitProduct>();

                                StoreKitProduct product;
                                // ProductListings is keyed by product id, and each value supplies
                                // the id, name and formatted price. With no listings, an empty
                                // list is still delivered as success.
                                foreach (var kvp in listingInformation.ProductListings)
                                {
                                    product = new StoreKitProduct();
                                    product.productIdentifier = kvp.Value.ProductId;
                                    product.title = kvp.Value.Name;
                                    product.formattedPrice = kvp.Value.FormattedPrice;
                                    productInfoMap.Add( product );
                                }

                                // The list is fully built before it is handed to the app thread.
                                WindowsPlugin.RunOnAppThread( delegate()
                                {
                                    JALVANEXMetroBridge._OnReceiveProducts( productInfoMap );
                                } );
                            }
                            else
                            {
                                WindowsPlugin.RunOnAppThread( delegate()
                                {
                                    JALVANEXStoreKitManager.Instance.receiveProductListFailed( "error " + (info.ErrorCode != null ? info.ErrorCode.Message : "") );
                                } );
                            }
                        }
                    );
                }
                catch (Exception ex)
                {
                    WindowsPlugin.RunOnAppThread( delegate()
                    {
                        JALVANEXStoreKitManager.Instance.receiveProductListFailed( "error: " + ex.Message );
                    } );
                }
            });
        }

        /// <summary>
        /// Returns true only for an sku whose license exists and is active; an unknown sku gives
        /// false rather than an error.
        /// </summary>
        public bool OwnsProduct( string sku )
        {
            var information = CurrentApp.LicenseInformation;
            ProductLicense productLicense;
            if (information.ProductLicenses.TryGetValue( sku, out productLicense ))
            {
                return productLicense.IsActive;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The outcome depends on the current license. An inactive license starts a purchase; an
        /// active consumable reports completion and fulfillment at once; an active durable reports
        /// alreadyowned. Precondition: sku must be a key of ProductLicenses, because it is read
        /// with the indexer.
        /// </summary>
        public void BuyProduct( string sku )
        {
            
            var info = CurrentApp.LicenseInformation;
                
            // Check if the product is already owned.
            var productLicense = info.ProductLicenses[sku];
            if (!productLicense.IsActive)
            {
                WindowsPlugin.RunOnUIThread( delegate()
                {
                    // Try to purchase the app.
                    try
                    {
                        // The false argument asks the store not to include a receipt in the
                        // result.
                        var op = CurrentApp.RequestProductPurchaseAsync( sku, false );
                        AsyncOpsManager.Instance.AddOp( op,
                            (IAsyncInfo info2) =>
                            {
                                // AsyncOpsManager calls this only after the status has left
                                // Started, so Completed, Error and Canceled cover every finished
                                // state, and each reports its own outcome.
                                if (info2.Status == AsyncStatus.Completed)
                                {
                                    Guid transactionId = new Guid();

                                    // Only an active license after completion counts as a
                                    // purchase; otherwise the purchase is reported as failed.
                                    var newProductLicense = info.ProductLicenses[sku];
                                    if ( newProductLicense.IsActive )
                                    {
                                        // Save the app product transaction id and provide your app feature.
                                        GrantFeatureLocally( sku, transactionId );

                                        // For a consumable, success is posted to the game first,
                                        // through GrantFeatureLocally. Fulfillment is then
                                        // reported to the store so the product can be bought
                                        // again.
                                        if (newProductLicense.IsConsumable)
                                        {
                                            // Report the product fulfillment.
                                            CurrentApp.ReportProductFulfillment( newProductLicense.ProductId );
                                        }
                                    }
                                    else
                                    {
                                        if ( JALVANEXMetroBridge.OnProductPurchaseFailed != null )
                                        {
                                            WindowsPlugin.RunOnAppThread( delegate()
                                            {
                                                JALVANEXMetroBridge.OnProductPurchaseFailed( "failed" );
                                            } );
                                        }

                                    }
                                }
                                else if (info2.Status == AsyncStatus.Error)
                                {
                                    if ( JALVANEXMetroBridge.OnProductPurchaseFailed != null )
                                    {
                                        WindowsPlugin.RunOnAppThread( delegate()
                                        {
                                            JALVANEXMetroBridge.OnProductPurchaseFailed( "error" );
                                        } );
                                    }
                                }
                                else if (info2.Status == AsyncStatus.Canceled)
                                {
                                    // The purchase was canceled.
                                    if ( JALVANEXMetroBridge.OnProductPurchaseFailed != null )
                                    {
                                        WindowsPlugin.RunOnAppThread( delegate()
                                        {
                                            JALVANEXMetroBridge.OnProductPurchaseFailed( "cancelled" );
                                        } );
                                    }
                                }
                            }
                        );
                    }
                    catch (Exception ex)
                    {
                        // The in-app purchase was not completed because 
                        // an error occurred.
                        if ( JALVANEXMetroBridge.OnProductPurchaseFailed != null )
                        {
                            // The delegate captures the exception and reads its message when it
                            // runs on the app thread.
                            UIThreadDelegate fail = null;
                            if( fail == null )
                            {
                                fail = delegate()
                                {
                                    JALVANEXMetroBridge.OnProductPurchaseFailed( "failed: " + ex.Message );
                                };
                            }

                            WindowsPlugin.RunOnAppThread( fail );
                        }
                    }
                        
                } );
            }
            else if (productLicense.IsConsumable)
            {
                // The product is a consumable and is already owned.
                if ( JALVANEXMetroBridge.OnProductPurchaseComplete != null )
                {
                    // Unlike the other outcomes, this callback is invoked directly on the caller's
                    // thread rather than through RunOnAppThread; fulfillment is reported right
                    // after it.
                    JALVANEXMetroBridge.OnProductPurchaseComplete( sku );
                }

                CurrentApp.ReportProductFulfillment( productLicense.ProductId );
            }
            else
            {
                // The product is not consumable. 
                // Report to the user that the purchase was already made.
                if ( JALVANEXMetroBridge.OnProductPurchaseFailed != null )
                {
                    // A durable product that is already active is reported as a failure with the
                    // text alreadyowned.
                    WindowsPlugin.RunOnAppThread( delegate()
                    {
                        JALVANEXMetroBridge.OnProductPurchaseFailed( "alreadyowned" );
                    } );
                }
            }
        }

        /// <summary>
        /// Posts OnProductPurchaseComplete with productId to the app thread, and does nothing when
        /// that delegate is unset.
        /// </summary>
        void GrantFeatureLocally( string productId, Guid transactionId )
        {
            UIThreadDelegate action = null;
            if ( JALVANEXMetroBridge.OnProductPurchaseComplete != null )
            {
                if( action == null )
                {
                    action = delegate()
                    {
                        JALVANEXMetroBridge.OnProductPurchaseComplete( productId );
                    };
                }

                WindowsPlugin.RunOnAppThread( action );
            }
        }

        /// <summary>
        /// True only when productId has a list that contains transactionId; a missing product gives
        /// false and adds no entry.
        /// </summary>
        bool IsLocallyFulfilled( string productId, Guid transactionId )
        {
            if (this.grantedConsumableTransactionIds.ContainsKey( productId ))
            {
                return this.grantedConsumableTransactionIds[productId].Contains( transactionId );
            }
            return false;
        }
    }
}
