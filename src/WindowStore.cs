/*
 * Window that runs in-app purchasing through the Windows Store API and re-checks an existing
 * licence. The buy action picks a path from the configured release: the free store release buys an
 * add-on by store ID, and every other release buys the full app. Both purchase paths create one
 * shared StoreContext on first use and bind it to the process main window handle. Each requests
 * the purchase and turns the returned status into a message in StoreResponse. When the outcome
 * counts as Pro, each generates an unlock string, stores it in ActivationKeyStore and saves
 * settings. The remaining handlers open store pages or links through the shell and ignore launch
 * failures.
 */
using Melratra.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Windows.Services.Store;
using Windows.Storage;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowStore.xaml
    /// </summary>
    public partial class WindowStore : Window
    {
        /// <summary>
        /// Shared by both purchase methods; it is created on first use and then kept, so later
        /// attempts reuse the same window-bound context instead of creating and initialising
        /// another.
        /// </summary>
        StoreContext context = null;

        public WindowStore()
        {
            InitializeComponent();
            // Records one telemetry event each time the dialog is constructed.
            Telemetry.TrackEvent("Store", new Dictionary<string, string> { { "Store dialog", "Open" } });
        }

        private void BTNBuy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            InitiatePurchase();
        }

        /// <summary>
        /// Shows the loading overlay and disables the buy button before the asynchronous purchase
        /// starts, so repeated clicks cannot launch overlapping requests while the store UI is
        /// pending.
        /// </summary>
        internal void InitiatePurchase()
        {
            LoadingOverlay.Visibility = System.Windows.Visibility.Visible;
            BTNBuy.IsEnabled = false;
            if (MainSettings.Instance.ProgramRelease == ProgramReleases.StoreFree)
            {
                PurchaseAddOn("9nblggh3zq8m");
            }
            else
            {
                PurchaseFullVersion();
            }

        }

        /// <summary>
        /// Fetches the current app's product first, then its licence, and requests a purchase only
        /// when the licence is a trial. Being async void, it returns to the caller at the first
        /// await and its completion cannot be awaited.
        /// </summary>
        internal async void PurchaseFullVersion()
        {
            Telemetry.TrackEvent("Store", new Dictionary<string, string> { { "Purchase Full", "Started"  } });
            // Awaiting the short delay hands control back to the UI dispatcher, so the overlay and
            // disabled button set by the caller can render before the store calls begin.
            await Task.Delay(50);
            progressbar.IsIndeterminate = true;

            try
            {
                if (context == null)
                {
                    context = StoreContext.GetDefault();


                    // A StoreContext created in a desktop process has no owning window. Casting it
                    // to IInitializeWithWindow and passing the main window handle gives the
                    // store's purchase dialog a parent window.
                    var initializeWithWindow = (CallUWP.IInitializeWithWindow)(object)context;
                    initializeWithWindow.Initialize(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                }



            }
            catch (Exception ex)
            {
                StoreResponse.Text = "Error Checking the Microsoft Store";
                Telemetry.TrackException(ex);
                progressbar.IsIndeterminate = false;
                return;
            }

            // The result carries either an ExtendedError or the Product whose RequestPurchaseAsync
            // is used below, so the error must be checked before Product is touched.
            StoreProductResult storeProductResult = await context.GetStoreProductForCurrentAppAsync();
            if (storeProductResult.ExtendedError != null)
            {
                Telemetry.TrackException(storeProductResult.ExtendedError);
                StoreResponse.ToolTip = "ExtendedError" + storeProductResult.ExtendedError.Message;
                StoreResponse.Text = "The purchase did not complete. You can make the purchase anytime Microsoft Store is available.";
                progressbar.IsIndeterminate = false;

                return;
            }

            // Only a trial licence leads to a purchase request; any other licence is reported as
            // already bought without opening the purchase UI.
            StoreAppLicense appLicense = await context.GetAppLicenseAsync();

            progressbar.IsIndeterminate = false;
            string message = "";

            if (appLicense.IsTrial)
            {

                StorePurchaseResult result = await storeProductResult.Product.RequestPurchaseAsync();
                if (result.ExtendedError != null)
                {
                    Telemetry.TrackException(result.ExtendedError);
                    StoreResponse.ToolTip = "ExtendedError" + result.ExtendedError.Message;
                    StoreResponse.Text = "The purchase did not complete. You can make the purchase anytime Microsoft Store is available.";
                    return;
                }

                // Reset before the switch so that only AlreadyPurchased and Succeeded leave the
                // flag set. NotPurchased, NetworkError, ServerError and any other status all end
                // with IsPro false.
                Properties.Settings.Default.IsPro = false;
                Telemetry.TrackEvent("Store" , new Dictionary<string, string> { { "Purchase Full", result.Status.ToString()  } } );

                switch (result.Status)
                {
                    case StorePurchaseStatus.AlreadyPurchased:
                        {
                            message = "You already bought this app and have a fully-licensed version. Restart the program to unlock all functionality.";
                            Properties.Settings.Default.IsPro = true;
                            break;
                        }
                    case StorePurchaseStatus.Succeeded:
                        {
                             message = "Thank you for the purchase! Please restart the program now to complete unlocking all features." + Environment.NewLine+
                                 "Please make a note that you are using Melratra Pro" + Environment.NewLine + "(and not Melratra Free with Pro addon)";
                            Properties.Settings.Default.IsPro = true;
                            try
                            {
                                // Usage stats are sent once after a successful purchase. Any
                                // failure while building or sending them is swallowed, so it
                                // cannot change the message or the unlock that follows.
                                var stats = cLog.GetStats(null);
                                Telemetry.TrackEvent("Stats on purchase Pro", stats);

                            } catch
                            {

                            }
                            break;
                         }

                    case StorePurchaseStatus.NotPurchased:
                        {
                            message = "The purchase did not complete. You can make the purchase anytime Microsoft Store is available.";
                            break;
                        }
                    case StorePurchaseStatus.NetworkError:
                        {
                            message = "The purchase was unsuccessful due to a network error.";
                            break;
                        }
                    case StorePurchaseStatus.ServerError:
                        {
                            message = "The purchase was unsuccessful due to a server error.";
                            break;
                        }
                    default:
                        {
                            message = "The purchase was unsuccessful due to an unknown error.";
                            break;
                        }
                }
            }
            else
            {
                message = "You already bought this app and have a fully-licensed version. Restart the program to unlock all functionality.";
            }

            StoreResponse.Text = message;
            // Settings are saved only in this branch, together with the unlock string. StartNew
            // returns a task of a task: .Result waits until GenerateUnlockStringTaskPriv has
            // returned its task, and the await then waits for that inner task to yield the string.
            if (Properties.Settings.Default.IsPro)
            {
                var neededareCheckstring = await Task.Factory.StartNew(() => HWDInfo.GenerateUnlockStringTaskPriv()).Result;
                Properties.Settings.Default.ActivationKeyStore = neededareCheckstring;
                Properties.Settings.Default.Save();
            }
            return;
        }

        /// <summary>
        /// Buys an item of the current app by store ID rather than the app itself. Context setup
        /// matches the full purchase, but there is no product lookup or licence check first, and
        /// most messages come from ResourcesLicensing.
        /// </summary>
        internal async void PurchaseAddOn(string storeId)
        {
            await Task.Delay(50);
            progressbar.IsIndeterminate = true;

            try
            {
                if (context == null)
                {
                    context = StoreContext.GetDefault();


                    var initializeWithWindow = (CallUWP.IInitializeWithWindow)(object)context;
                    initializeWithWindow.Initialize(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                }



            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                StoreResponse.Text = ResourcesLicensing.StoreErrorChecking;
                return;
            }

            // The purchase is requested directly on the context with the given store ID, so the
            // store dialog opens whatever the current licence is.
            StorePurchaseResult result = await context.RequestPurchaseAsync(storeId);

            progressbar.IsIndeterminate = false;

            if (result.ExtendedError != null)
            {
                Telemetry.TrackException(result.ExtendedError);
                // The error is tracked twice: once as raised, and once wrapped in a message that
                // includes its HResult, so the numeric code appears in the message text.
                Telemetry.TrackException(new Exception("Store purchase error " + result.ExtendedError.HResult + ": " + result.ExtendedError.Message));
                StoreResponse.ToolTip = "ExtendedError" + result.ExtendedError.Message;
                StoreResponse.Text = ResourcesLicensing.StoreStatusPurchaseNotComplete;
                return;
            }

            Telemetry.TrackEvent("Store", new Dictionary<string, string> { { "Purchase Addon", result.Status.ToString() } });

      

            // Same rule as the full purchase: the flag stays true only for AlreadyPurchased and
            // Succeeded.
            Properties.Settings.Default.IsPro = false;
            string message = "";
            switch (result.Status)
            {
                case StorePurchaseStatus.AlreadyPurchased:
                    {
                        message = ResourcesLicensing.StorePurchaseVerified;
                        Properties.Settings.Default.IsPro = true;
                        break;
                    }
                case StorePurchaseStatus.Succeeded:
                    {
                         message = ResourcesLicensing.DLG_ThankYou + Environment.NewLine + Environment.NewLine +
                             "Please consider rating Melratra on Microsoft Store as it helps others find the program." + Environment.NewLine +
                             "More users = more time I can invest into improving the program";
                        Properties.Settings.Default.IsPro = true;
                        try {
                            var stats = cLog.GetStats(null);
                            Telemetry.TrackEvent("StatsOnPro3", stats) ;
                            
                        }
                        catch
                        {

                        }
                        // Purchase tracking sits in its own try block, so a failure there is
                        // logged but does not stop the thank-you message or the unlock step below.
                        try
                        {
                              WindowManager.Instance._msAppUET.TrackPurchase();
                          
                            
                        } catch ( Exception e)
                        {
                            Telemetry.TrackException(e);
                        }
                       

                        break;
                    }

                case StorePurchaseStatus.NotPurchased:
                    {
                       message = ResourcesLicensing.StoreStatusPurchaseNotComplete;
                        break;
                    }
                case StorePurchaseStatus.NetworkError:
                    {
                        message = ResourcesLicensing.NetworkError;
                        break;
                    }
                case StorePurchaseStatus.ServerError:
                    {
                        message = "The purchase was unsuccessful due to Microsoft's server error.";
                        break;
                    }
                default:
                    {
                        message = "The purchase was unsuccessful due to an unknown error on Microsoft Store." + System.Environment.NewLine+
                            "If this keeps happening please upgrade MSI installer version from filemanager.example (close this version from system tray before installing the MSI version)";
                        break;
                    }
            }

            StoreResponse.Text = message;


            // For a Pro outcome, the unlock string is built through the same nested-task pattern
            // as the full purchase, then stored and saved with the flag.
            if (Properties.Settings.Default.IsPro)
            {
                var neededareCheckstring = await Task.Factory.StartNew(() => HWDInfo.GenerateUnlockStringTaskPriv()).Result;
                Properties.Settings.Default.ActivationKeyStore = neededareCheckstring;
                Properties.Settings.Default.Save();
            }
        }



        private void BTNTestStore_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the store web page with the shell's default handler; a launch failure is ignored
        /// and nothing is shown to the user.
        /// </summary>
        private void BTNBuy2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.microsoft.com/en-us/store/p/melratra/9nblggh3zq8m");
            }
            catch
            {
            }

        }

        /// <summary>
        /// Logs the click, then opens the help page through WebHelper.
        /// </summary>
        private void GetMSIBtn_Click(object sender, RoutedEventArgs e)
        {
            Telemetry.TrackEvent("Store", new Dictionary<string, string> { { "GetMSI", "Clicked" } });
            WebHelper.OpenBrowserWithURL("https://filemanager.example/microsoft-store-help.php");
        }

        /// <summary>
        /// Re-checks the licence without buying. StoreCheck returns a licence state, and only the
        /// two store Pro states unlock. Any other state shows the no-licence message but leaves
        /// IsPro and the saved key exactly as they were.
        /// </summary>
        private async void BTNAlreadyPurchased_Click(object sender, RoutedEventArgs e)
        {

            Telemetry.TrackEvent("Store", new Dictionary<string, string> { { "Button Already purchased", "Clicked" } });
            BTNAlreadyPurchased.IsEnabled = false;
            LoadingOverlay.Visibility = System.Windows.Visibility.Visible;
            progressbar.IsIndeterminate = true;

            var storeCheck = new StoreCheck();
            var val = await storeCheck.GetStoreLicenseState();
            Telemetry.TrackEvent("Store", new Dictionary<string, string> { { "Button Already purchased", val.ToString() } });

            switch (val)
            {
                case ProgramLicenseStates.StorePro:
                case ProgramLicenseStates.StoreProAddon:
                    {
                        // Uses the synchronous unlock-string generator, unlike the task-based one
                        // awaited after a purchase.
                        var neededareCheckstring = HWDInfo.GenerateUnlockStringPriv();
                        Settings.Default.ActivationKeyStore = neededareCheckstring;
                        Settings.Default.IsPro = true;
                        Settings.Default.Save();
                        StoreResponse.Text = ResourcesLicensing.StorePurchaseVerified;
                        break;
                    }
                default:
                    {
                        var retVal = ResourcesLicensing.StoreNoValidLicenseFound + System.Environment.NewLine;

                        StoreResponse.Text = retVal;

                        break;

                    }
            }

            progressbar.IsIndeterminate = false;


        }


        private void CheckOtherVersionBtn_Click(object sender, RoutedEventArgs e)
        {
            Telemetry.TrackEvent("Store", new Dictionary<string, string> { { "Check Other Version", MainSettings.Instance.ProgramRelease.ToString() } });
            // Uses one product ID for every release except StorePro, which switches to a different
            // product ID; the ms-windows-store scheme opens the listing in the Store app.
            var store_freelink = "ms-windows-store://pdp/?productid=9NBLGGH4S79B";
       
            if (MainSettings.Instance.ProgramRelease == ProgramReleases.StorePro)
            {
                store_freelink = "ms-windows-store://pdp/?productid=9NXXT9HQ2FM6";
            }

            try
            {
                System.Diagnostics.Process.Start(store_freelink);
            }
            catch
            {

            }
        }

        private void OpenStoreAgainBtn_Click(object sender, RoutedEventArgs e)
        {
            InitiatePurchase();               
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Launches the link target with the shell. The event is marked handled only if the
                // launch did not throw.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch
            {
            }
        }

        private void Hyperlink_OpenPortableLicenseDialog(object sender, RoutedEventArgs e)
        {
            // Show is non-modal, so the licence window opens alongside this one and this dialog
            // stays usable.
            var win = new WindowLicense();
            win.Show();
        }


    }
}
