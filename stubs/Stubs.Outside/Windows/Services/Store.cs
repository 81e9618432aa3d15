// Stands in for the Windows Runtime Store API (Windows.Services.Store). A billing stand-in: it
// always answers unpaid, with no app licence, no add-on, and no purchase completed.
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
            return Task.FromResult(new StoreAppLicense());
        }

        public Task<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            return Task.FromResult(new StoreProductQueryResult());
        }

        public Task<StoreProductQueryResult> GetStoreProductsAsync(IEnumerable<string> productKinds, IEnumerable<string> storeIds)
        {
            return Task.FromResult(new StoreProductQueryResult());
        }

        /// <summary>
        /// The app itself, not owned.
        /// </summary>
        public Task<StoreProductResult> GetStoreProductForCurrentAppAsync()
        {
            return Task.FromResult(new StoreProductResult());
        }

        public Task<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            return Task.FromResult(new StorePurchaseResult());
        }
    }

    /// <summary>
    /// No licence: not active, no trial, no add-on licence.
    /// </summary>
    public sealed class StoreAppLicense
    {
        internal StoreAppLicense()
        {
        }

        public bool IsActive { get; }

        public bool IsTrial { get; }

        public DateTimeOffset ExpirationDate { get; }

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

    /// <summary>
    /// The app itself, not in the user's collection; buying it does not complete.
    /// </summary>
    public sealed class StoreProduct
    {
        internal StoreProduct()
        {
        }

        public string Title { get; } = string.Empty;

        public bool IsInUserCollection { get; }

        public bool HasDigitalDownload { get; }

        public Task<StorePurchaseResult> RequestPurchaseAsync()
        {
            return Task.FromResult(new StorePurchaseResult());
        }
    }

    /// <summary>
    /// No products.
    /// </summary>
    public sealed class StoreProductQueryResult
    {
        internal StoreProductQueryResult()
        {
        }

        public IReadOnlyDictionary<string, StoreProduct> Products { get; } = new Dictionary<string, StoreProduct>();

        public Exception ExtendedError { get; }
    }

    public sealed class StoreProductResult
    {
        internal StoreProductResult()
        {
        }

        public StoreProduct Product { get; } = new StoreProduct();

        public Exception ExtendedError { get; }
    }

    public sealed class StorePurchaseResult
    {
        internal StorePurchaseResult()
        {
        }

        public StorePurchaseStatus Status => StorePurchaseStatus.NotPurchased;

        public Exception ExtendedError { get; }
    }
}
