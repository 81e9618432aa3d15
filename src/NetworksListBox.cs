/*
 * Lists computers found on the network in a sidebar and opens the one the user clicks. Two scans
 * fill one bound collection: the quick scan walks the shell's Network folder on a worker thread
 * and resolves each entry by DNS, and the deep scan awaits a list of IPs from NetworkHelper2. Both
 * share isSearching so that one scan runs at a time, and both clear it and IsBusy on the UI
 * thread. Clicks become a path change, a pane open or a new tab, and CreateMenu builds the context
 * menu that starts either scan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Vanara.PInvoke;
using Vanara.Windows.Shell;

namespace Melratra
{
    public class NetworksListBox : FilesListBoxBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first scan and then reused; later scans clear it instead of replacing it,
        /// so the ItemsSource binding made with it stays valid.
        /// </summary>
        private RangeObservableCollection<object> associtatedCollection;
        private RangeObservableCollection<object> AssocitatedCollection
        {
            get { return associtatedCollection; }
            set
            {
                associtatedCollection = value;
                OnPropertyChanged(nameof(AssocitatedCollection));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                //updating everytime causes refresh and graphical jitteriness...call carefully!
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public NetworksListBox()
        {
            // Pixel scroll units make the virtualizing panel scroll smoothly by pixels instead of
            // jumping a whole item at a time.
            SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel);
        }

        /// <summary>
        /// Set on the UI thread when a scan starts and reset on the UI thread when it ends or
        /// fails; a second request while it is true returns at once.
        /// </summary>
        bool isSearching = false;

        private void GetNetworkComputers()
        {
            if (isSearching)
                return;

            isSearching = true;
            IsBusy = true;

            // The collection and its binding are created once; on later scans the old results are
            // cleared here, on the UI thread, before the worker starts.
            if (AssocitatedCollection == null)
            {
                AssocitatedCollection = new RangeObservableCollection<object>();
                SetBinding(ItemsSourceProperty, new Binding() { Source = AssocitatedCollection });
            }
            else
            {
                AssocitatedCollection?.Clear();
            }

            // Shell enumeration and DNS lookups block, so they run on a thread-pool thread; every
            // change to the bound collection and to IsBusy goes back through the Dispatcher.
            Task.Run(() =>
            {
                try
                {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'ShellFolder' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                    using (var myNetwork = new ShellFolder(Shell32.KNOWNFOLDERID.FOLDERID_NetworkFolder))
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'ShellFolder' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                    {
                        foreach (var item in myNetwork)
                        {
                            if (item.IsFolder)
                            {
                                try
                                {
                                    Serilog.Log.Information("Attempting to resolve DNS for: " + item.Name);
                                    ComputerData cd = new(item.Name);

                                    // A failed lookup does not drop the entry: the computer is
                                    // still listed by name, and for one specific HResult the
                                    // exception message is stored as its IP text.
                                    try
                                    {
                                        IPHostEntry host = Dns.GetHostEntry(item.Name);
                                        cd.Update(host);
                                        Serilog.Log.Information("Successfully resolved DNS for: " + item.Name);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex.HResult == -2147467259)
                                        {
                                            cd.IP = ex.Message;
                                        }

                                        Serilog.Log.Information("Error resolving host entry for: " + item.Name + ". " + ex.Message);
                                    }

                                    Dispatcher?.BeginInvoke(() =>
                                {
                                    AssocitatedCollection.Add(cd);
                                });
                                }
                                catch (Exception ex)
                                {
                                    Serilog.Log.Error(ex, "Error resolving DNS for: " + item.Name);
                                    Serilog.Log.Error(item.Name + " | " + ex.Message);
                                }
                            }
                        }
                    }

                    // Queued after all the per-computer adds, so when it runs on the UI thread the
                    // Count check below sees the full result.
                    Dispatcher?.BeginInvoke(() =>
                    {
                        isSearching = false;
                        IsBusy = false;
                        try
                        {
                            // With fewer than two computers found and no private network
                            // interface, the user is told the network may be Public; any exception
                            // from this check is ignored.
                            if (AssocitatedCollection.Count < 2 && !NetworkHelper2.IsNetworkInterfacePrivate())
                            {
                                MyEventAggregator.LogError2("Network may be set to Public. Make current network Private to show all computers.");
                            }
                        }
                        catch { }
                    });

                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                    Serilog.Log.Error(ex.Message);
                    // A failure opening or walking the Network folder is sent to telemetry and the
                    // log, and the busy state is reset so that a new scan can start.
                    Dispatcher?.BeginInvoke(() =>
                    {
                        isSearching = false;
                        IsBusy = false;
                    });
                }
            });
        }
        /// <summary>
        /// Unlike the quick scan, this waits for NetworkHelper2 to return the whole list of IP
        /// strings before showing anything, then adds one entry per address in a single UI pass.
        /// </summary>
        async Task GetNetworkComputersDeep()
        {
            var listOfIPs = new List<string>();
            if (isSearching)
                return;

            isSearching = true;
            IsBusy = true;

            if (AssocitatedCollection == null)
            {
                AssocitatedCollection = new RangeObservableCollection<object>();
                SetBinding(ItemsSourceProperty, new Binding() { Source = AssocitatedCollection });
            }
            else
            {
                AssocitatedCollection?.Clear();
            }

            try
            {
                NetworkHelper2 networkHelper2 = new();
                listOfIPs = await networkHelper2.GetListOfIPs();

                // isSearching and IsBusy are cleared before the entries are added; each
                // ComputerData starts with the IP as its name, and TryResolveName is then called
                // on it with the same address.
                Dispatcher?.BeginInvoke(() =>
                {
                    isSearching = false;
                    IsBusy = false;

                    foreach (var ip in listOfIPs)
                    {
                        ComputerData cd = new(ip);
                        AssocitatedCollection.Add(cd);
                        cd.TryResolveName(ip);
                    }
                });
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);

                Serilog.Log.Error(ex.Message);
                Dispatcher?.BeginInvoke(() =>
                {
                    isSearching = false;
                    IsBusy = false;
                });
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Init();
        }

        private void Init()
        {
        }

        private RelayCommand refreshNetworksCommand;
        public ICommand RefreshNetworksCommand
        {
            get
            {
                // Built on first read and cached, so every binding shares one command whose
                // CanExecute is always true.
                if (refreshNetworksCommand == null)
                {
                    refreshNetworksCommand = new RelayCommand(
                         param => this.RefreshNetworksCommand_Execute(param),
                         param => this.RefreshNetworksCommand_CanExecute
                        );
                }
                return refreshNetworksCommand;
            }
        }

        public bool RefreshNetworksCommand_CanExecute => true;

        /// <summary>
        /// Starts the quick shell-and-DNS scan; a request made while a scan is running is ignored
        /// by the isSearching check.
        /// </summary>
        private void RefreshNetworksCommand_Execute(object param)
        {
            GetNetworkComputers();
        }

        private RelayCommand refreshNetworks2Command;
        public ICommand RefreshNetworks2Command
        {
            get
            {
                if (refreshNetworks2Command == null)
                {
                    refreshNetworks2Command = new RelayCommand(
                         param => this.RefreshNetworks2Command_Execute(param),
                         param => this.RefreshNetworks2Command_CanExecute
                        );
                }
                return refreshNetworks2Command;
            }
        }

        public bool RefreshNetworks2Command_CanExecute => true;

        /// <summary>
        /// Starts the deep IP scan without awaiting it; errors from the IP lookup are caught and
        /// logged inside it.
        /// </summary>
        private void RefreshNetworks2Command_Execute(object param)
        {
            GetNetworkComputersDeep();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Maps the clicked element back to its ListBoxItem container; clicks outside any item,
            // such as on empty space, are ignored.
            if ((ContainerFromElement(this, e.OriginalSource as DependencyObject) is not ListBoxItem lbi))
                return;

            //left click
            if (e.ChangedButton == MouseButton.Left)
            {
                if (lbi.Content is ComputerData comp)
                {
                    // A left click navigates by setting the CurrentPath dependency property to the
                    // computer's network path.
                    CurrentPath = new SharedPath(comp.NetworkPath, false);
                }
            }
            else if (e.ChangedButton == MouseButton.Middle)
            {
                // The window supplies the browser panes and the tab command; if it is not an
                // OCWinBase, win is null and the calls below do nothing.
                var win = Window.GetWindow(this) as OCWinBase;
                if (lbi.Content is ComputerData comp)
                {
                    //open in new tab in current pane

                    System.Windows.Controls.Button btn = cHelper.FindAncestor<System.Windows.Controls.Button>((DependencyObject)e.OriginalSource);
                    // A middle click on a button inside the item opens the path in pane 1 or 2
                    // when the button's Tag is the string OpenIn1 or OpenIn2.
                    if (btn != null)
                    {
                        if (btn.Tag != null)
                        {
                            var tag = btn.Tag as string;
                            if (tag != null)
                            {
                                if (tag == "OpenIn1")
                                {
                                    win?._browsers?.OpenInPane(1, comp.NetworkPath);
                                    return;
                                }
                                else if (tag == "OpenIn2")
                                {
                                    win?._browsers?.OpenInPane(2, comp.NetworkPath);
                                    return;
                                }
                            }
                        }
                    }
                    // Any other middle click, including one on a button with another Tag, opens
                    // the computer's network path in a new tab.
                    win?.newTabCommand?.Execute(comp.NetworkPath, this);
                    return;
                }
            }
        }

        public SharedPath CurrentPath
        {
            get => (SharedPath)GetValue(CurrentPathProperty);
            set => SetValue(CurrentPathProperty, value);
        }
        public static readonly DependencyProperty CurrentPathProperty =
            DependencyProperty.Register(nameof(CurrentPath), typeof(SharedPath), typeof(NetworksListBox), new PropertyMetadata(null));

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(NetworksListBox), new PropertyMetadata(false));

        /// <summary>
        /// Places a menu to the right of caller with three entries: the quick scan and the
        /// experimental deep scan, both bound to nlb's commands, and an item that hides the
        /// networks group.
        /// </summary>
        public static void CreateMenu(object caller, NetworksListBox nlb, Window win)
        {
            AcrylicContextMenu contextMenu = new()
            {
                //get the element clicked by the user
                PlacementTarget = (FrameworkElement)caller
            };

            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            contextMenu.FixMenuAlignment();

            MenuItem mnuReload = new()
            {
                Header = Properties.Resources.Menu_ScanNetwork,
                Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE721"),
                Command = nlb.RefreshNetworksCommand,
                CommandTarget = nlb,
                IsEnabled = true
            };
            contextMenu.Items.Add(mnuReload);

            MenuItem mnuReload2 = new()
            {
                Header = Properties.Resources.Menu_ScanNetworkDeep + " [" + Properties.ResourcesSettings.HeaderExperimental + "]",
                Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE721"),
                Command = nlb.RefreshNetworks2Command,
                CommandTarget = nlb,
                IsEnabled = true
            };
            contextMenu.Items.Add(mnuReload2);
            MenuItem mnuHideThis = new()
            {
                Header = Properties.Resources.Menu_SidebarNetworksHide,
                Icon = IconsManager.GetUnicodeSymbolAsTextBlock("\uE7B3"),
            };
            // Hiding only clears the ShowNetworksInSidebar setting and tells the user how to show
            // the group again; the menu does not remove the list itself.
            mnuHideThis.Click += (s, ea) =>
            {
                Properties.Settings.Default.ShowNetworksInSidebar = false;
                MyEventAggregator.LogMessage2(Properties.ResourcesSettings.MSG_I_HowToShowNetworksGroup);
            };
            contextMenu.Items.Add(mnuHideThis);

            contextMenu.ShowMenu();
        }
    }
}
