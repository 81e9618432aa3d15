/*
 * Asks the Windows Store licensing API which license state the app is in, then applies that state
 * to saved settings and to the "LicenseWatermark" application resource. CheckIfValidLicenseStore
 * is the entry point: it awaits GetStoreLicenseState, which chooses between the app-license check
 * and the add-on check based on the configured release, and then branches on the result. Every
 * Store query first binds a StoreContext to the process main window. The static trialDaysLeft is
 * written by the app-license check and read later when the trial watermark is built.
 * GetProductInfo and GetLicenseInfo reuse a cached context and only display query results in
 * message boxes.
 */
using System;
using System.Windows;
using Windows.Services.Store;
using System.Linq;
using System.Diagnostics;
using CallUWP;
using System.Collections.Generic;
using Melratra.Helpers;
using Melratra.Properties;
using System.Threading.Tasks;
using WinForms = System.Windows.Forms;

namespace Melratra
{
    class StoreCheck
    {
        /// <summary>
        /// Cached context used only by GetProductInfo and GetLicenseInfo, which create it and bind
        /// it to the window on first use; the license checks create their own local context
        /// instead.
        /// </summary>
        StoreContext context;

        /// <summary>
        /// Shared text that stays "Checking..." until GetProLicenseState runs; it then becomes a
        /// day count for an active trial, empty for a full license, or "Unknown" when the license
        /// is inactive or the query throws.
        /// </summary>
        internal static string trialDaysLeft = "Checking...";
        internal static string NoLicenseTextBlockText = "";

        public StoreCheck()
        {

        }

        /// <summary>
        /// StoreFree builds are checked for an owned add-on; every other release checks the app's
        /// own trial or full license.
        /// </summary>
        internal async Task<ProgramLicenseStates> GetStoreLicenseState()
        {
            if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree)
                return await GetProAddonLicenseState();
            else
                return await GetProLicenseState();
                 
        }

        /// <summary>
        /// Reports StoreTrial or StorePro only for an active license; an inactive license and any
        /// exception both fall through to StoreTrialUnknown.
        /// </summary>
        async Task<ProgramLicenseStates> GetProLicenseState()
        {
            try
            {
                StoreContext context = StoreContext.GetDefault();
                // The cast goes through object because StoreContext is a sealed type that does not
                // declare this COM interface, so the compiler only accepts the cast when it is
                // deferred to a runtime check. Binding the context to the main window handle gives
                // any Store UI a parent window in a desktop process.
                IInitializeWithWindow initializeWithWindow = (IInitializeWithWindow)(object)context;
                initializeWithWindow.Initialize(Process.GetCurrentProcess().MainWindowHandle);

                StoreAppLicense appLicense = await context.GetAppLicenseAsync();

                if (appLicense.IsActive)
                {
                    if (appLicense.IsTrial)
                    {
                        // TimeSpan.Days drops the partial day, so an expiration 3 days and 20
                        // hours from now gives "3".
                        trialDaysLeft = (appLicense.ExpirationDate - DateTime.Now).Days.ToString();

                        return ProgramLicenseStates.StoreTrial;
                    }
                    else
                    {
                        trialDaysLeft = "";
                        return ProgramLicenseStates.StorePro;
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }

            // Reached both after an exception and when the license is not active.
            trialDaysLeft = "Unknown";
            return ProgramLicenseStates.StoreTrialUnknown;
        }

        /// <summary>
        /// Looks up durable add-ons associated with the app and returns StoreProAddon as soon as
        /// one whose title equals "Pro Version" (case-sensitive ordinal match) is in the user's
        /// collection; otherwise it returns StoreFree.
        /// </summary>
        async Task<ProgramLicenseStates> GetProAddonLicenseState()
        {
            try
            {
                StoreContext context = StoreContext.GetDefault();
                IInitializeWithWindow initializeWithWindow = (IInitializeWithWindow)(object)context;
                initializeWithWindow.Initialize(Process.GetCurrentProcess().MainWindowHandle);

                StoreProductQueryResult FilteredStoreProducts = await context.GetAssociatedStoreProductsAsync((System.Collections.Generic.IEnumerable<string>)(new List<string>(new string[] { "Durable" })));

                // A failed query reports its error here rather than throwing, so it skips the loop
                // and returns StoreFree without sending telemetry.
                if (FilteredStoreProducts.ExtendedError == null)
                {
                    foreach (KeyValuePair<string, StoreProduct> item in FilteredStoreProducts.Products)
                    {
                        // Access each StoreProduct object.
                        StoreProduct storeProduct = item.Value;

                        if (storeProduct.Title == "Pro Version" && storeProduct.IsInUserCollection)
                        {
                            return ProgramLicenseStates.StoreProAddon;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }

            return ProgramLicenseStates.StoreFree;
        }

        /// <summary>
        /// Turns the Store license state into app settings and a watermark text, and may ask the
        /// user to purchase; all exceptions are caught at the end of the method.
        /// </summary>
        internal async Task CheckIfValidLicenseStore()
        {
            try
            {
                ProgramLicenseStates licenseState = await GetStoreLicenseState();

                if (licenseState == ProgramLicenseStates.StorePro || licenseState == ProgramLicenseStates.StoreProAddon)
                {
                    // A hardware-bound unlock string is created only once and then kept. A later
                    // StoreFree result, which the add-on check also returns when its query fails,
                    // can still be validated against this hardware.
                    if (string.IsNullOrWhiteSpace(Settings.Default.ActivationKeyStore))
                    {
                        var sid = HWDInfo.GenerateUnlockStringPriv();
                        Settings.Default.ActivationKeyStore = sid;
                    }
                    Settings.Default.IsPro = true;
                }
                else if (licenseState == ProgramLicenseStates.StoreTrial)
                {
                    // For example, trialDaysLeft "10" produces "TRIAL 10 DAYS LEFT".
                    Application.Current.Resources["LicenseWatermark"] = "TRIAL " + StoreCheck.trialDaysLeft + " DAYS LEFT";
                }
                else if (licenseState == ProgramLicenseStates.StoreTrialUnknown)
                {
                    Application.Current.Resources["LicenseWatermark"] = "TRIAL VERSION";
                }
                else // StoreFree
                {
                    // showMsgBox marks that the purchase dialog should be shown once the watermark
                    // has been chosen.
                    var showMsgBox = false;
                    bool licenseIsValid = false;

                    // The wait and the hardware check only happen when a key was stored earlier,
                    // so a first run with no key returns at once with licenseIsValid false.
                    if (!string.IsNullOrWhiteSpace(Settings.Default.ActivationKeyStore))
                    {
                        await Task.Delay(2000); // To let the HWD info initialize
                        licenseIsValid = HWDInfo.CheckIDsAgainstUnlockString(Settings.Default.ActivationKeyStore);
                    }

                    // Here IsPro depends only on the stored key matching this hardware. It is
                    // saved and the watermark is cleared before the branches below may set it
                    // again.
                    Settings.Default.IsPro = licenseIsValid;

                    Settings.Default.Save();
                    Application.Current.Resources["LicenseWatermark"] = "";

                    if (licenseIsValid == false)
                    {
                        // If it's a commercial setting
                        if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree && LicHelper.IsCommercialSetting())
                        {
                            // AskedToPurchaseLicense limits the automatic purchase dialog to the
                            // first time, while the watermark is set on every call.
                            if (!Settings.Default.AskedToPurchaseLicense)
                            {
                                showMsgBox = true;
                                Settings.Default.AskedToPurchaseLicense = true;
                            }

                            Application.Current.Resources["LicenseWatermark"] = "NON-COMMERCIAL USE ONLY";
                        }
                        else if (MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro)
                        {
                            // Without a Store answer the trial cannot be verified, so the user is
                            // told a connection is needed and no purchase flag is set.
                            if (licenseState == ProgramLicenseStates.StoreTrialUnknown)
                            {
                                MessageBox.Show("The Trial version needs Internet connection to check for a valid license on Microsoft Store");
                                Application.Current.Resources["LicenseWatermark"] = "NO LICENSE - NON-COMMERCIAL USE ONLY";

                            }
                            else if (!Settings.Default.AskedToPurchaseLicense)
                            {
                                // Trial is over
                                if (MessageBox.Show("Your Trial has expired. Would you like to purchase the license now to continue using the program?" + Environment.NewLine +
                                  "Otherwise the Pro features will be disabled and you won't be able to use it in commercial setting", "Trial over", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    showMsgBox = true;
                                }

                                Application.Current.Resources["LicenseWatermark"] = "TRIAL EXPIRED - NON-COMMERCIAL USE ONLY";
                                // The flag is set whatever the user answers, so this expiry prompt
                                // is not repeated.
                                Settings.Default.AskedToPurchaseLicense = true;
                            }
                            else
                            if (LicHelper.IsCommercialSetting())
                            {
                                // Trial is over
                                if (MessageBox.Show("This program can't be used in commercial setting without the Pro license" + Environment.NewLine +
                              "Would you like to purchase the license now to continue using the program?", "Trial over", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    showMsgBox = true;
                                }

                                Application.Current.Resources["LicenseWatermark"] = "TRIAL EXPIRED - NON-COMMERCIAL USE ONLY";
                            }
                        }

                        // Becomes true either on the first commercial-use detection or when the
                        // user answers Yes to a prompt.
                        if (showMsgBox)
                        {
                            // The dialog is created through the application dispatcher so it runs
                            // on the UI thread whatever thread this continuation resumes on; the
                            // null-conditionals make this do nothing when there is no application
                            // or dispatcher.
                            Application.Current?.Dispatcher?.Invoke(() =>
                            {
                                // Dialog failures are swallowed here, so they never reach the
                                // outer telemetry handler.
                                try
                                {
                                    SimpleMessageBox simpleMessageBox = new SimpleMessageBox(Properties.ResourcesLicensing.StoreLicenseRequired, MessageBoxButton.OK);
                                    simpleMessageBox.ShowDialog();
                                }
                                catch
                                { }
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // While WindowManager.isTerminating is set, exceptions are dropped without
                // telemetry.
                if (!WindowManager.isTerminating)
                    Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it and cannot catch exceptions raised after its
        /// first await. It queries three fixed Store IDs limited to durable add-ons and shows
        /// titles and add-on license states in a series of message boxes.
        /// </summary>
        public async void GetProductInfo()
        {
            string outputText = "";

            // The context is created and bound to the window once and then reused on later calls.
            if (context == null)
            {
                context = StoreContext.GetDefault();
                IInitializeWithWindow initializeWithWindow = (IInitializeWithWindow)(object)context;
                initializeWithWindow.Initialize(Process.GetCurrentProcess().MainWindowHandle);
            }

            // Specify the kinds of add-ons to retrieve.
            string[] productKinds = { "Durable" };
            List<string> filterList = new List<string>(productKinds);

            // Specify the Store IDs of the products to retrieve.
            string[] storeIds = new string[] { "9nblggh3zq8m", "9nblggh40g6w", "9nblggh40ghb" };

            // Get the add-ons and their Store information.
            StoreProductQueryResult queryResult = await context.GetStoreProductsAsync(filterList, storeIds);

            // A query error is shown and the method returns early, so the add-on license boxes
            // below are never shown.
            if (queryResult.ExtendedError != null)
            {
                // The user may be offline or there might be some other server failure.
                MessageBox.Show("ExtendedError: " + queryResult.ExtendedError.Message);

                return;
            }

            // Display the results.
            outputText += "queryResult.Products.Count() =" + queryResult.Products.Count() + Environment.NewLine;
            // Builds one line per product, e.g. "Add-on Title: X  |  HasDigitalDownload: True",
            // and shows them together in one box.
            foreach (KeyValuePair<string, StoreProduct> item in queryResult.Products)
            {
                // Access each StoreProduct object.
                StoreProduct storeProduct = item.Value;
                outputText += "Add-on Title: " + storeProduct.Title + "  |  HasDigitalDownload: " + storeProduct.HasDigitalDownload + Environment.NewLine;
            }
            MessageBox.Show(outputText);

            // The app license is fetched separately, and each add-on license is then shown in its
            // own message box.
            var appLicense = await context.GetAppLicenseAsync();
            MessageBox.Show("appLicense.AddOnLicenses.Count() = " + appLicense.AddOnLicenses.Count());

            foreach (KeyValuePair<string, StoreLicense> license in appLicense.AddOnLicenses)
            {
                StoreLicense addOnLicense = license.Value;
                // Use members of the addOnLicense object to
                // perform entitlement checks.
                MessageBox.Show("AddOn License for " + addOnLicense.SkuStoreId + " is Active=" + addOnLicense.IsActive);
            }

        }

        /// <summary>
        /// Uses the same lazily created context and combines IsActive, IsTrial, the add-on count
        /// and one line per add-on license into a single message box.
        /// </summary>
        public async void GetLicenseInfo()
        {
            string outputText = "";

            if (context == null)
            {
                context = StoreContext.GetDefault();
                IInitializeWithWindow initializeWithWindow = (IInitializeWithWindow)(object)context;
                initializeWithWindow.Initialize(Process.GetCurrentProcess().MainWindowHandle);
            }

            var appLicense = await context.GetAppLicenseAsync();

            // A null license gets an error message, and the method returns before any of its
            // properties are read.
            if (appLicense == null)
            {
                System.Windows.MessageBox.Show("An error occurred while retrieving the license.");
                return;
            }

            outputText += Environment.NewLine + "appLicense.IsActive = " + appLicense.IsActive;
            outputText += Environment.NewLine + "appLicense.IsTrial = " + appLicense.IsTrial;
            outputText += Environment.NewLine + "appLicense.AddOnLicenses.Count() = " + appLicense.AddOnLicenses.Count();

            foreach (KeyValuePair<string, StoreLicense> license in appLicense.AddOnLicenses)
            {
                StoreLicense addOnLicense = license.Value;
                // Use members of the addOnLicense object to
                // perform entitlement checks.
                outputText += Environment.NewLine + "AddOn License for " + addOnLicense.SkuStoreId + " is Active=" + addOnLicense.IsActive;
            }

            System.Windows.MessageBox.Show(outputText);
        }

    }
}
