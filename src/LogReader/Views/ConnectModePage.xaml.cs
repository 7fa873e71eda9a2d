/*
 * Code-behind for a WPF page that lists devices, connects to one over USB CDC or BLE, and reports
 * the result to the rest of the program. Device-list and connection-state events from the shared
 * USB and BLE device objects in GlobalSettingDataModel add or remove ListView rows, or tear down
 * the connection state. ConnectModelType.None is the mode in which every USB path runs, and
 * BLE_Model is the mode for BLE. Connection attempts freeze the controls. The outcome is written
 * into the shared GlobalSettingDataModel fields (IsDeviceOn, DevName, DeviceInfo) and announced
 * through the connect events.
 */
using LogReader.DeviceCommunication;
using LogReader.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LogReader.Views;
public partial class ConnectModePage : Page
{
    /// <summary>
    /// One ListView row. USB rows keep the address string in Info, which ConnectButton_Click passes
    /// to connect, and leave Address at 0. BLE rows keep manufacturer data in Info and the numeric
    /// address in Address, which BLEConnection uses.
    /// </summary>
    class DevInfo
    {
        public string Name
        {
            get;
            set;
        }
        public string Info
        {
            get;
            set;
        }
        public ulong Address
        {
            get;
            set;
        }
        public DevInfo(string _name, string _info, ulong _addr = 0)
        {
            Name = _name;
            Info = _info;
            Address = _addr;
        }
    }

    public delegate void gotoPage(PageSwitchModel.PageType _pageindex);
    /// <summary>
    /// Raised by ConfirmButton_Click with MianPage to ask the host to switch pages.
    /// </summary>
    public event gotoPage? gotoPageEvnet;

    /// <summary>
    /// Keeps the USB and BLE disconnect handlers from running their teardown at the same time. A
    /// Mutex is owned by the thread that acquires it, so each handler waits and releases on its own
    /// thread.
    /// </summary>
    private Mutex ConnectionMutex;

    /// <summary>
    /// True from the Connect click until the result is applied. While it is set, deviceDisconnect
    /// leaves the controls and the status label alone.
    /// </summary>
    private bool ExecuteConnection;
    /// <summary>
    /// Set when a BLE connection shows up with an empty list. It keeps deviceDisconnect from
    /// showing its message box or restoring controls. NewDeviceEvent also needs it, together with
    /// ReconnDevInfo, to start the automatic reconnect.
    /// </summary>
    private bool Reconnection;
    private DevInfo? ReconnDevInfo;

    public delegate void connectOk();
    /// <summary>
    /// Raised once a USB or BLE connection has succeeded and the shared state has been filled in.
    /// </summary>
    public event connectOk? connectUSBOkEvnet;
    public event connectOk? connectBLEOkEvnet;

    public delegate void ConfirmDelegate();
    public event ConfirmDelegate? confirmButtonEvnet;



    public ConnectModePage()
    {
        InitializeComponent();
        ConnectionMutex = new Mutex();

        ConfirmButton.Click += ConfirmButton_Click;

        USBModelRadioButton.Click += USBModelRadioButton_Click;
        BLEModelRadioButton.Click += BLEModelRadioButton_Click;

        ConnectButton.Click += ConnectButton_Click;
        DisconnectButton.Click += DisconnectButton_Click;

        DisconnectButton.IsEnabled = false;
        ConnectButton.IsEnabled = true;


        // The handlers are attached before the USB open call, so device reports raised during open
        // reach them.
        GlobalSettingDataModel.BaseBLEDevie.NewDeviceEvent += BaseBLEDevie_NewDeviceEvent;
        GlobalSettingDataModel.BaseBLEDevie.DisconnectedEvent += BaseBLEDevie_DisconnectedEvent;
        GlobalSettingDataModel.BaseBLEDevie.ConnectedEvent += BaseBLEDevie_ConnectedEvent;

        GlobalSettingDataModel.BaseUSBCDCDevice.NewDeviceEvent += BaseUSBCDCDevice_NewDeviceEvent;
        GlobalSettingDataModel.BaseUSBCDCDevice.RemoveDeviceEvent += BaseUSBCDCDevice_RemoveDeviceEvent;
        GlobalSettingDataModel.BaseUSBCDCDevice.DisconnectedEvent += BaseUSBCDCDevice_DisconnectedEvent;
        GlobalSettingDataModel.BaseUSBCDCDevice.open();

        // Picks the starting status text from whichever mode radio button is enabled.
        if( USBModelRadioButton.IsEnabled)
        {
            StateLabel.Content = "Select USB Model";
        }
        else if (BLEModelRadioButton.IsEnabled )
        {
            StateLabel.Content = "Select BLE Model";
        }
        else
        {
            StateLabel.Content = "";
        }
    }

    /// <summary>
    /// Ignored unless the page is in USB mode. Entries are paired by index, so _names must be at
    /// least as long as _addrs. Dispatcher.Invoke adds the rows on the UI thread and blocks the
    /// caller until they are added.
    /// </summary>
    private void BaseUSBCDCDevice_NewDeviceEvent(string[]? _names, string[]? _addrs)
    {
        if (_names is null || _addrs is null || GlobalSettingDataModel.ConnectModel != GlobalSettingDataModel.ConnectModelType.None)
        {
            return;
        }
        Dispatcher.Invoke(() =>
        {
            for (int i = 0; i < _addrs.Length; i++)
            {
                DevListView.Items.Add(new DevInfo(_names[i], _addrs[i]));
            }
        });
    }

    private void BaseUSBCDCDevice_RemoveDeviceEvent(string[]? _names, string[]? _addrs)
    {
        if (_names is null || _addrs is null || GlobalSettingDataModel.ConnectModel != GlobalSettingDataModel.ConnectModelType.None)
        {
            return;
        }
        Dispatcher.Invoke(() =>
        {
            // Rows are matched on Info, which holds the address string for USB rows.
            foreach (var addr in _addrs)
            {
                foreach (DevInfo item in DevListView.Items)
                {
                    if (item.Info == addr)
                    {
                        DevListView.Items.Remove(item);
                        // The break ends the enumeration of Items right after Remove, before it
                        // can go on over the changed collection. Only the first matching row is
                        // removed for each address.
                        break;
                    }
                }
            }
        });
    }

    /// <summary>
    /// Teardown happens under the mutex. A _flag of 1 also empties the device list, and any other
    /// value keeps the rows.
    /// </summary>
    private void BaseUSBCDCDevice_DisconnectedEvent(int _flag)
    {
        ConnectionMutex.WaitOne();

        deviceDisconnect();

        if (_flag == 1)
        {
            DevListView.Items.Clear();
        }
        ConnectionMutex.ReleaseMutex();

    }

    private void USBModelRadioButton_Click(object sender, RoutedEventArgs e)
    {
        // Switching to USB closes an active BLE scan and resets the shared device state. It then
        // reopens the USB device so the list fills again.
        DevListView.Items.Clear();
        switch (GlobalSettingDataModel.ConnectModel)
        {
            case GlobalSettingDataModel.ConnectModelType.None:
                
                break;
            case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                GlobalSettingDataModel.BaseBLEDevie.closeBLEScan();
                break;
            default:
                break;
        }
        GlobalSettingDataModel.ConnectModel = GlobalSettingDataModel.ConnectModelType.None;
        GlobalSettingDataModel.IsDeviceOn = false;
        GlobalSettingDataModel.DevName = "-";
        GlobalSettingDataModel.DeviceInfo = null;
        GlobalSettingDataModel.BaseUSBCDCDevice.open();
        StateLabel.Content = "Select USB Model";
    }

    /// <summary>
    /// A connection that arrives while the list is empty is dropped on purpose. Its name and
    /// address are stored so that NewDeviceEvent can reconnect once that device is listed again.
    /// </summary>
    private void BaseBLEDevie_ConnectedEvent(TexBLEDevice.TexBLEDeviceInfo _args)
    {
        if (DevListView.Items.Count == 0)
        {
            Reconnection = true;
            GlobalSettingDataModel.BaseBLEDevie.disconnect();
            ReconnDevInfo = new DevInfo(_args.Name, "", _args.Address);
        }
    }

    private void BaseBLEDevie_DisconnectedEvent()
    {
        ConnectionMutex.WaitOne();
        try
        {
            // The teardown and list clear run on the UI thread. The catch below drops any
            // exception from that call, so ReleaseMutex is still reached.
            Dispatcher?.Invoke(() =>
            {
                deviceDisconnect();
                DevListView.Items.Clear();
            });
        }
        catch { }
        ConnectionMutex.ReleaseMutex();
    }

    private void BLEModelRadioButton_Click(object sender, RoutedEventArgs e)
    {
        // Leaving USB mode closes the USB device. The mode is set to BLE_Model before openBLE, so
        // the NewDeviceEvent filter accepts the devices the scan reports.
        switch (GlobalSettingDataModel.ConnectModel)
        {
            case GlobalSettingDataModel.ConnectModelType.None:
                GlobalSettingDataModel.BaseUSBCDCDevice.close();
                break;
            case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                break;
            default:
                break;
        }

        DevListView.Items.Clear();
        GlobalSettingDataModel.IsDeviceOn = false;
        GlobalSettingDataModel.DevName = "-";
        GlobalSettingDataModel.DeviceInfo = null;
        GlobalSettingDataModel.ConnectModel = GlobalSettingDataModel.ConnectModelType.BLE_Model;
        GlobalSettingDataModel.BaseBLEDevie.openBLE();
        StateLabel.Content = "Select BLE Model";
    }
    private void BaseBLEDevie_NewDeviceEvent(TexBLEDevice.TexBLEDeviceInfo _args)
    {
        // Reports with an empty name are skipped, as are reports that arrive outside BLE mode.
        if (_args.Name == "" || GlobalSettingDataModel.ConnectModel != GlobalSettingDataModel.ConnectModelType.BLE_Model)
        {
            return;
        }
        Dispatcher.Invoke(() =>
        {
            DevListView.Items.Add(new DevInfo(_args.Name, _args.ManufacturerData, _args.Address));
        });
        // A reconnect starts only while Reconnection is still set and both the name and the
        // address match the stored device. The flag is then cleared so that later reports don't
        // connect again.
        if (Reconnection && ReconnDevInfo is not null)
        {
            if (ReconnDevInfo.Name == _args.Name && ReconnDevInfo.Address == _args.Address)
            {
                Dispatcher.Invoke(() => BLEConnection(ReconnDevInfo));
                Reconnection = false;
            }
        }
    }

    /// <summary>
    /// The status text is set on the UI thread. The connect loop runs on the thread pool, and the
    /// final UI update is marshalled back through the Dispatcher.
    /// </summary>
    private void BLEConnection(DevInfo devInfo)
    {
        StateLabel.Content = "Connectting BLE Device.(Estimated remaining 10 seconds.)";
        Task.Run(() =>
        {
            var connectcount = 0;
            var isconnet = true;

            // connectAsync returns a bool here, and the loop repeats while it returns false.
            while (!GlobalSettingDataModel.BaseBLEDevie.connectAsync(devInfo.Name, devInfo.Address))
            {
                connectcount++;
                Dispatcher.Invoke(() =>
                {
                    // The countdown counts failures. The first failure shows 5. The sixth makes
                    // connectcount 6, which shows 0, takes the break below and marks the attempt
                    // as failed.
                    StateLabel.Content = $"Connection failed and Try again.({6 - connectcount})";
                });


                if (connectcount > 5)
                {
                    isconnet = false;
                    break;
                }
                else
                {
                    // A failed call that still left a connection open is disconnected, followed by
                    // a one-second pause. connectcount then goes back to 0, so the six-failure
                    // limit starts over.
                    if (GlobalSettingDataModel.BaseBLEDevie.IsConnected)
                    {
                        GlobalSettingDataModel.BaseBLEDevie.disconnect();
                        connectcount = 0;
                        Thread.Sleep(1000);
                    }

                }
            }

            Dispatcher.Invoke(() =>
            {

                // Success needs both a finished loop and a live connection. Notifications are
                // started before the shared state is marked on and listeners are told.
                if (isconnet && GlobalSettingDataModel.BaseBLEDevie.IsConnected)
                {
                    GlobalSettingDataModel.BaseBLEDevie.startNotify();
                    GlobalSettingDataModel.DevName = devInfo.Name;
                    GlobalSettingDataModel.DeviceInfo = new DevInfoModel(devInfo.Name);
                    GlobalSettingDataModel.IsDeviceOn = true;
                    connectBLEOkEvnet?.Invoke();
                    DisconnectButton.IsEnabled = true;
                    StateLabel.Content = "Connected BLE Device Completed";
                }
                else
                {
                    GlobalSettingDataModel.IsDeviceOn = false;
                    GlobalSettingDataModel.DeviceInfo = null;
                    GlobalSettingDataModel.DevName = " - ";
                    AllCotrollerRestore();
                    DevListView.Items.Clear();
                    StateLabel.Content = "Connected BLE Device Failed";
                }
                // These run on both paths. The list and Confirm become usable again, and
                // ExecuteConnection is cleared so that later disconnects restore the controls.
                DevListView.IsEnabled = true;
                ConfirmButton.IsEnabled = true;
                ExecuteConnection = false;
            });

        });

    }

    /// <summary>
    /// Shared teardown for both transports. The message box appears only if a device was on and no
    /// reconnect is pending. The controls, label and stored reconnect target are reset only when no
    /// connection attempt is running.
    /// </summary>
    private void deviceDisconnect()
    {
        if (GlobalSettingDataModel.IsDeviceOn && !Reconnection)
        {
            MessageBox.Show("TEXY-ONEとの通信が切断されました。", "TEXY-ONE LogReader");
            GlobalSettingDataModel.IsDeviceOn = false;
        }
        if (GlobalSettingDataModel.DeviceInfo is not null)
        {
            GlobalSettingDataModel.DeviceInfo.Name = "-";
        }
        GlobalSettingDataModel.DevName = "-";
        GlobalSettingDataModel.IsDeviceOn = false;
        if (!ExecuteConnection && !Reconnection)
        {
            AllCotrollerRestore();
            StateLabel.Content = "Disconnect Device";
            ReconnDevInfo = null;
        }
        // Clearing the flag here means one pending reconnect suppresses only a single teardown.
        Reconnection = false;

    }

    /// <summary>
    /// The controls are re-enabled first. The mode then chooses which device to disconnect, and the
    /// shared state is cleared the same way for both.
    /// </summary>
    private void DisconnectButton_Click(object sender, RoutedEventArgs e)
    {
        DisconnectButton.IsEnabled = false;
        ConnectButton.IsEnabled = true;
        USBModelRadioButton.IsEnabled = true;
        BLEModelRadioButton.IsEnabled = true;
        switch (GlobalSettingDataModel.ConnectModel)
        {
            case GlobalSettingDataModel.ConnectModelType.None:
                GlobalSettingDataModel.BaseUSBCDCDevice.disconnect();
                disconnectClick("Disconnect USB Device");
                break;
            case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                GlobalSettingDataModel.BaseBLEDevie.disconnect();
                disconnectClick("Disconnect BLE Device");
                break;
            default:
                break;
        }

    }

    private void disconnectClick(string _info)
    {
        // The label is updated only if a device was on, so pressing Disconnect when nothing is
        // connected keeps the current text.
        if (GlobalSettingDataModel.IsDeviceOn)
        {
            StateLabel.Content = _info;
        }
        GlobalSettingDataModel.IsDeviceOn = false;
        if (GlobalSettingDataModel.DeviceInfo is not null)
        {
            GlobalSettingDataModel.DeviceInfo.Name = "-";
        }
        GlobalSettingDataModel.DevName = "-";
    }

    private void AllCotrollerRestore()
    {
        DevListView.IsEnabled = true;
        DisconnectButton.IsEnabled = false;
        ConnectButton.IsEnabled = true;
        USBModelRadioButton.IsEnabled = true;
        BLEModelRadioButton.IsEnabled = true;
        ConfirmButton.IsEnabled = true;
    }
    private void AllCotrollerFreeze()
    {
        DevListView.IsEnabled = false;
        DisconnectButton.IsEnabled = false;
        ConnectButton.IsEnabled = false;
        USBModelRadioButton.IsEnabled = false;
        BLEModelRadioButton.IsEnabled = false;
        ConfirmButton.IsEnabled = false;
    }

    private void ConnectButton_Click(object sender, RoutedEventArgs e)
    {
        // The controls are frozen first so that a second click can't start a parallel attempt.
        // Each early exit restores them.
        AllCotrollerFreeze();
        if (DevListView.SelectedItem == null)
        {
            AllCotrollerRestore();
            StateLabel.Content = "Not selected Device";
            return;
        }
        var devInfo = DevListView.SelectedItem as DevInfo;
        if (devInfo == null)
        {
            AllCotrollerRestore();
            StateLabel.Content = "Not selected Device";
            return;
        }
        // Marks an attempt as running so that disconnect events raised during it don't restore the
        // controls. It also cancels any pending reconnect.
        ExecuteConnection = true;
        Reconnection = false;
        switch (GlobalSettingDataModel.ConnectModel)
        {
            case GlobalSettingDataModel.ConnectModelType.None:
                StateLabel.Content = "Connectting USB Device";
                // The USB connect runs synchronously on the UI thread. A failure also empties the
                // list.
                if (GlobalSettingDataModel.BaseUSBCDCDevice.connect(devInfo.Info))
                {
                    GlobalSettingDataModel.IsDeviceOn = true;
                    GlobalSettingDataModel.DevName = devInfo.Name;
                    connectUSBOkEvnet?.Invoke();
                    DisconnectButton.IsEnabled = true;
                    StateLabel.Content = "Connected USB Device Completed";
                }
                else
                {
                    GlobalSettingDataModel.IsDeviceOn = false;
                    GlobalSettingDataModel.DeviceInfo = null;
                    GlobalSettingDataModel.DevName = " - ";
                    AllCotrollerRestore();
                    DevListView.Items.Clear();
                    StateLabel.Content = "Connected USB Device Failed";
                }
                DevListView.IsEnabled = true;
                ConfirmButton.IsEnabled = true;
                ExecuteConnection = false;
                break;
            // BLE connects return at once. BLEConnection restores the controls and clears
            // ExecuteConnection when it finishes.
            case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                BLEConnection(devInfo);
                break;
            default:
                break;
        }
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        // Leaving the page stops an active BLE scan. The confirm event fires only while a device
        // is connected, but navigation to the main page always happens if the event has a handler.
        switch (GlobalSettingDataModel.ConnectModel)
        {
            case GlobalSettingDataModel.ConnectModelType.None:

                break;
            case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                GlobalSettingDataModel.BaseBLEDevie.closeBLEScan();
                break;
            default:
                break;
        }

        if (GlobalSettingDataModel.IsDeviceOn)
        {
            confirmButtonEvnet?.Invoke();
        }

        if (gotoPageEvnet != null)
        {
            gotoPageEvnet(PageSwitchModel.PageType.MianPage);
        }
    }

    /// <summary>
    /// Does nothing while a device is connected. Otherwise it empties the list and reopens the
    /// current transport on the thread pool, so the rows come back through the new-device handlers.
    /// </summary>
    public void updateDevList()
    {
        if( GlobalSettingDataModel.IsDeviceOn)
        {
            return;
        }

        DevListView.Items.Clear();
        Task.Run(() =>
        {
            switch (GlobalSettingDataModel.ConnectModel)
            {
                case GlobalSettingDataModel.ConnectModelType.None:
                    GlobalSettingDataModel.BaseUSBCDCDevice.open();
                    break;
                case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                    GlobalSettingDataModel.BaseBLEDevie.openBLE();
                    break;
                default:
                    break;
            }
        });
    }
}
