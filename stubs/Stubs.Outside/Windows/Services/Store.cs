// Stands in for the Windows Runtime Store API (Windows.Services.Store). A billing stand-in: it
// always answers unpaid, with no app licence, no add-on, and no purchase completed. Only the tests
// (Melratra.Tests, through the internal members) can set another licence or add-on.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Services.Store
{
    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError
    }

    public sealed class StoreContext : CallUWP.IInitializeWithWindow
    {
        /// <summary>
        /// Set only by tests; null answers unpaid.
        /// </summary>
        internal static StoreAppLicense AppLicenseForTests;

        /// <summary>
        /// Set only by tests; null means the app has no add-on.
        /// </summary>
        internal static StoreProduct AddOnForTests;

        private StoreContext()
        {
        }

        public static StoreContext GetDefault()
        {
            return new StoreContext();
        }

        /// <summary>
        /// The stand-in shows no Store window, so it needs no owner.
        /// </summary>
        public void Initialize(IntPtr hwnd)
        {
        }

        public Task<StoreAppLicense> GetAppLicenseAsync()
        {
            return Task.FromResult(AppLicenseForTests ?? new StoreAppLicense(false, false, default(DateTimeOffset)));
        }

        public Task<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            return Task.FromResult(new StoreProductQueryResult(AddOns()));
        }

        public Task<StoreProductQueryResult> GetStoreProductsAsync(IEnumerable<string> productKinds, IEnumerable<string> storeIds)
        {
            return Task.FromResult(new StoreProductQueryResult(AddOns()));
        }

        /// <summary>
        /// The app itself, not owned.
        /// </summary>
        public Task<StoreProductResult> GetStoreProductForCurrentAppAsync()
        {
            return Task.FromResult(new StoreProductResult(new StoreProduct(string.Empty, false)));
        }

        public Task<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            return Task.FromResult(new StorePurchaseResult(StorePurchaseStatus.NotPurchased));
        }

        private static Dictionary<string, StoreProduct> AddOns()
        {
            var products = new Dictionary<string, StoreProduct>();
            if (AddOnForTests != null)
            {
                products.Add(AddOnForTests.Title, AddOnForTests);
            }
            return products;
        }
    }

    public sealed class StoreAppLicense
    {
        internal StoreAppLicense(bool isActive, bool isTrial, DateTimeOffset expirationDate)
        {
            IsActive = isActive;
            IsTrial = isTrial;
            ExpirationDate = expirationDate;
        }

        public bool IsActive { get; }

        public bool IsTrial { get; }

        public DateTimeOffset ExpirationDate { get; }

        /// <summary>
        /// Always empty: the stand-in knows no add-on licence.
        /// </summary>
        public IReadOnlyDictionary<string, StoreLicense> AddOnLicenses { get; } = new Dictionary<string, StoreLicense>();
    }

    public sealed class StoreLicense
    {
        private StoreLicense()
        {
        }

        public string SkuStoreId { get; }

        public bool IsActive { get; }
    }

    public sealed class StoreProduct
    {
        internal StoreProduct(string title, bool isInUserCollection)
        {
            Title = title;
            IsInUserCollection = isInUserCollection;
        }

        public string Title { get; }

        public bool IsInUserCollection { get; }

        public bool HasDigitalDownload { get; }

        public Task<StorePurchaseResult> RequestPurchaseAsync()
        {
            return Task.FromResult(new StorePurchaseResult(StorePurchaseStatus.NotPurchased));
        }
    }

    public sealed class StoreProductQueryResult
    {
        internal StoreProductQueryResult(IReadOnlyDictionary<string, StoreProduct> products)
        {
            Products = products;
        }

        public IReadOnlyDictionary<string, StoreProduct> Products { get; }

        public Exception ExtendedError { get; }
    }

    public sealed class StoreProductResult
    {
        internal StoreProductResult(StoreProduct product)
        {
            Product = product;
        }

        public StoreProduct Product { get; }

        public Exception ExtendedError { get; }
    }

    public sealed class StorePurchaseResult
    {
        internal StorePurchaseResult(StorePurchaseStatus status)
        {
            Status = status;
        }

        public StorePurchaseStatus Status { get; }

        public Exception ExtendedError { get; }
    }
}
