// Stand-in for the Windows Phone Store (Windows.ApplicationModel.Store.CurrentApp): the product listing
// comes from products.txt; the app licence is a trial; a purchase takes no payment, so the product's
// licence stays inactive; only a test's own call marks a product bought.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Foundation;

namespace Windows.ApplicationModel.Store
{
    public enum ProductType
    {
        Unknown = 0,
        Durable = 1,
        Consumable = 2
    }

    public delegate void LicenseChangedEventHandler();

    public sealed class ProductListing
    {
        internal ProductListing()
        {
        }

        public string ProductId { get; internal set; }

        public string Name { get; internal set; }

        public string FormattedPrice { get; internal set; }

        public ProductType ProductType { get; internal set; }
    }

    public sealed class ListingInformation
    {
        internal ListingInformation(IReadOnlyDictionary<string, ProductListing> listings)
        {
            ProductListings = listings;
        }

        public IReadOnlyDictionary<string, ProductListing> ProductListings { get; private set; }
    }

    public sealed class ProductLicense
    {
        internal ProductLicense()
        {
        }

        public string ProductId { get; internal set; }

        public bool IsActive { get; internal set; }

        public bool IsConsumable { get; internal set; }
    }

    public sealed class LicenseInformation
    {
        internal LicenseInformation()
        {
        }

        public bool IsTrial
        {
            get { return true; }
        }

        /// <summary>The licence of every product in the catalogue; the same live objects every time.</summary>
        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses
        {
            get { return CurrentApp.Licenses; }
        }

        public event LicenseChangedEventHandler LicenseChanged;

        internal void RaiseLicenseChanged()
        {
            if (LicenseChanged != null)
            {
                LicenseChanged();
            }
        }
    }

    public static class CurrentApp
    {
        private static readonly LicenseInformation ms_license = new LicenseInformation();
        private static Dictionary<string, ProductLicense> ms_productLicenses;

        public static LicenseInformation LicenseInformation
        {
            get { return ms_license; }
        }

        internal static IReadOnlyDictionary<string, ProductLicense> Licenses
        {
            get
            {
                lock (ms_license)
                {
                    if (ms_productLicenses == null)
                    {
                        ms_productLicenses = ReadListings(true).Values.ToDictionary(
                            p => p.ProductId,
                            p => new ProductLicense { ProductId = p.ProductId, IsConsumable = p.ProductType == ProductType.Consumable });
                    }
                    return ms_productLicenses;
                }
            }
        }

        public static IAsyncOperation<ListingInformation> LoadListingInformationAsync()
        {
            return AsyncOperation<ListingInformation>.Run(() => new ListingInformation(ReadListings()));
        }

        /// <summary>
        /// Shows the purchase to the user and completes; no payment is taken, so the product's licence
        /// stays inactive. The receipt, when asked for, holds no product receipt.
        /// </summary>
        public static IAsyncOperation<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            return AsyncOperation<string>.Run(delegate
            {
                ProductLicense license;
                if (productId == null || !Licenses.TryGetValue(productId, out license))
                {
                    throw new ArgumentException("The product is not in the store's catalogue: " + productId);
                }
                Console.WriteLine("[Store] Purchase of " + productId + ": no payment is taken here; the licence stays " + (license.IsActive ? "active" : "inactive") + ".");
                if (!includeReceipt)
                {
                    return "";
                }
                return "<Receipt Version=\"1.0\" ReceiptDate=\"" + DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture) + "Z\" />";
            });
        }

        /// <summary>Reports a consumable as used up: its licence becomes inactive until it is bought again.</summary>
        public static void ReportProductFulfillment(string productId)
        {
            ProductLicense license;
            if (productId != null && Licenses.TryGetValue(productId, out license) && license.IsConsumable && license.IsActive)
            {
                license.IsActive = false;
                ms_license.RaiseLicenseChanged();
            }
        }

        /// <summary>Test hook, for tests only: marks the product bought (its licence active), as a paid purchase would.</summary>
        public static void MarkBoughtForTest(string productId)
        {
            ProductLicense license;
            if (!Licenses.TryGetValue(productId, out license))
            {
                throw new ArgumentException("The product is not in the store's catalogue: " + productId);
            }
            license.IsActive = true;
            ms_license.RaiseLicenseChanged();
        }

        /// <summary>Test hook, for tests only: forgets every product marked bought and reads the catalogue again.</summary>
        public static void ResetForTest()
        {
            lock (ms_license)
            {
                ms_productLicenses = null;
            }
        }

        /// <summary>
        /// The catalogue in products.txt, one product a line: id;Durable or Consumable;price;name. A line that
        /// does not parse throws, unless skipBad leaves it out (the licences answer for the lines that parse).
        /// </summary>
        private static IReadOnlyDictionary<string, ProductListing> ReadListings(bool skipBad = false)
        {
            var listings = new Dictionary<string, ProductListing>();
            foreach (string line in WindowsPhone.StandInFiles.SettingsLines("products.txt"))
            {
                try
                {
                    string[] parts = line.Split(new[] { ';' }, 4);
                    if (parts.Length < 4)
                    {
                        throw new FormatException("A products.txt line needs id;type;price;name: " + line);
                    }
                    listings[parts[0].Trim()] = new ProductListing
                    {
                        ProductId = parts[0].Trim(),
                        ProductType = (ProductType)Enum.Parse(typeof(ProductType), parts[1].Trim(), true),
                        FormattedPrice = parts[2].Trim(),
                        Name = parts[3].Trim()
                    };
                }
                catch (Exception) when (skipBad)
                {
                }
            }
            return listings;
        }
    }
}
