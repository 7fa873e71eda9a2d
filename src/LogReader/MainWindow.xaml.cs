/*
 * Runs the main window: it switches between pages, talks to one device over a USB CDC or BLE link,
 * and exports the device's temperature log to CSV. UI handlers build packets with
 * GeneralProtocolModel and add them to SendDataFormatList. A background loop sends that queue,
 * collects replies (USB by polling readData, BLE from frames queued by the receive event), and
 * hands them to recvDataProcess on the UI thread. An export sends a time range; the device answers
 * with a record count, and startLoadData then requests records chunk by chunk, resending on a
 * timer, until ReadLogDataIndex reaches ReadLogDataSize. The two queues are each guarded by their
 * own static mutex, and flags such as IsReadLog, GetDevInfo and CommDataProcTaskRunning are shared
 * between the UI thread and the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LogReader.Models;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace LogReader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Cleared on each connect confirm and on each serial-number reply, and set only when the
        /// reply is non-empty; startLoadData hands it to the CSV writer.
        /// </summary>
        private String SerialNumber = "";
        // viewmdel
        private ViewModels.PageSelectViewModel BasePageSelect;
        // pages
        Views.MainPage BaseMainPage;
        Views.RecordTimeSettingPage BaseRecordTimeSettingPage;
        Views.RecordDeletePage BaseRecordDeletePage;
        Views.ResettingPage BaseResettingPage;
        Views.PasswordResettingPage BasePasswordResettingPage;
        Views.ConnectModePage BaseConnectModePage;
        /// <summary>
        /// CSV writer; a fresh one is created on each connect confirm so version replies have
        /// somewhere to go, and it is closed on every end path of a log read.
        /// </summary>
        ViewModels.SaveToCSVViewModel Save2CSV;

        /// <summary>
        /// Bitmask for fetching device info after connect: bit 0 means a fetch is pending, bit 1
        /// means the version arrived, bit 2 the serial number, and bit 3 the log time range. The
        /// loop keeps requesting the missing items until bits 1 to 3 are all set, then resets the
        /// mask to 0.
        /// </summary>
        byte GetDevInfo = 0;
        /// <summary>
        /// Earliest time the loop may send the next device-info request; it is set 2 seconds ahead
        /// on each send.
        /// </summary>
        DateTime GetDevInfoTime;

        // Times
        DateTime[] TimesInside; //0 : start 1 : end

        /// <summary>
        /// Time the current chunk was last requested; the loop resends the request once this is
        /// older than the resend span.
        /// </summary>
        DateTime ResendDateTime;

        // the timecoff for resend
        int ReSendCoff = 1;
        /// <summary>
        /// Holds the packets of the chunk now being received, at most one per PackIndex, until all
        /// PackNum packets are present.
        /// </summary>
        List<Models.GeneralProtocolModel.LogData> LogDatasBuf;
        int ErrRecCount;

        // recv and sednd threads Mutex
        private static Mutex RecvDataProcMutex = new Mutex();
        /// <summary>
        /// Static, so every instance shares it; it guards SendDataFormatList.
        /// System.Threading.Mutex can be re-entered by the thread that owns it, which the loop
        /// relies on when it calls getNextLogData while already holding this mutex; each WaitOne
        /// still needs its own ReleaseMutex.
        /// </summary>
        private static Mutex SendDataProcMutex = new Mutex();
        // task
        List<RecvDataFormat> RecvDataFormatList;
        /// <summary>
        /// Outgoing packets, each tagged with the link to send it on; the loop sends the whole list
        /// and then empties it.
        /// </summary>
        List<SendDataFormat> SendDataFormatList;
        /// <summary>
        /// Started once in paramInit; its loop never exits.
        /// </summary>
        Task CommDataProcTask;
        /// <summary>
        /// Lets the loop do send and receive work; the connect confirm handler sets it and
        /// commClose clears it.
        /// </summary>
        Boolean CommDataProcTaskRunning;

        Task CheckUSBGetInfoTask;
        /// <summary>
        /// Set when a log time range reply arrives; USBRecvInfoCheck stops re-requesting device
        /// info once it is true.
        /// </summary>
        Boolean CheckUSBGetInfoOk;
        Task CheckGetLogTask;
        /// <summary>
        /// Set by log data replies and by startLoadData; the watchdog tasks clear it, wait 5
        /// seconds, and treat it still being false as a failed read.
        /// </summary>
        Boolean CheckGetLogOk;

        /// <summary>
        /// True while a chunked log read is running; while it is set, page switching and a new
        /// export are refused.
        /// </summary>
        Boolean IsReadLog;
        /// <summary>
        /// Index of the next record to request; it grows by each completed packet's Num.
        /// </summary>
        uint ReadLogDataIndex;
        /// <summary>
        /// Total record count reported by the device; 0 means no read is known.
        /// </summary>
        uint ReadLogDataSize;
        /// <summary>
        /// Loop passes since the last completed chunk; the timeout logic compares it against
        /// ReadLogTimeoutMaximum.
        /// </summary>
        ushort ReadLogTimeoutCount;
        /// <summary>
        /// Set when a real device name is bound; the USB disconnect handler shows its message only
        /// when this is set.
        /// </summary>
        Boolean IsConnecting;
        private static class Constants
        {
            /// <summary>
            /// Counted in loop passes, not milliseconds. Each USB pass sleeps at least 10 ms, so
            /// 600 passes is at least 6 seconds; each BLE pass sleeps at least 50 ms, so it is at
            /// least 30 seconds.
            /// </summary>
            public const ushort ReadLogTimeoutMaximum = 600;
        }

        /// <summary>
        /// measure  the spend time of read file.
        /// </summary>
        private System.Diagnostics.Stopwatch TimeSpentWatch = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// InitializeComponent must run before paramInit, because paramInit sets
        /// displayFrame.Content; bindingInit runs after the pages exist so they can receive the
        /// device name.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // param important
            paramInit();
            // binding
            bindingInit();
        }
        /// <summary>
        /// turn to another view.
        /// </summary>
        /// <param name="_pageindex">
        /// Page of dest.
        /// </param>
        private void gotoPageEvnet(Models.PageSwitchModel.PageType _pageindex)
        {
            // Blocks navigation during a log read and re-enables the start button that the caller
            // pressed.
            if (IsReadLog)
            {
                System.Windows.MessageBox.Show("温度ログデータを出力中です。少々お待ちください。", "LogReader");
                BaseMainPage?.setStartButtonEnabled(true);
                return;
            }
            // CurrencePage is filled by setPageIndex in paramInit; until then navigation is
            // ignored.
            if (BasePageSelect != null && BasePageSelect.CurrencePage != null)
            {
                BasePageSelect.setPageIndex(_pageindex);
                displayFrame.Content = BasePageSelect.CurrencePage;
                // On entering the connect page the device list is refreshed and the status line is
                // cleared.
                if (_pageindex == Models.PageSwitchModel.PageType.ConnectModePage)
                {
                    BaseConnectModePage?.updateDevList();
                    BaseMainPage?.setStateContent("");
                }
            }
        }
        /// <summary>
        /// init all parames
        /// 1. view model intial
        /// 2. page intial
        ///
        /// </summary>
        private void paramInit()
        {
            // view models init.
            BasePageSelect = new ViewModels.PageSelectViewModel();
            // Cleared before setPageIndex below fills it.
            BasePageSelect.CurrencePage = null;
            // init all pages.
            BaseMainPage = new Views.MainPage();
            BaseRecordTimeSettingPage = new Views.RecordTimeSettingPage();
            BaseRecordDeletePage = new Views.RecordDeletePage();
            BaseResettingPage = new Views.ResettingPage();
            BasePasswordResettingPage = new Views.PasswordResettingPage();
            BaseConnectModePage = new Views.ConnectModePage();
            // linking
            BasePageSelect.MainPage = BaseMainPage;
            BasePageSelect.RecordTimeSettingPage = BaseRecordTimeSettingPage;
            BasePageSelect.RecordDeletePage = BaseRecordDeletePage;
            BasePageSelect.ResettingPage = BaseResettingPage;
            BasePageSelect.PasswordResettingPage = BasePasswordResettingPage;
            BasePageSelect.ConnectModePage = BaseConnectModePage;
            // init page.
            BasePageSelect.setPageIndex(Models.PageSwitchModel.PageType.MianPage);
            // event binding
            BaseMainPage.gotoPageEvnet += gotoPageEvnet;
            // Each page raises gotoPageEvnet to navigate, plus its own action event that sends a
            // command.
            BaseMainPage.exportToCSVEvent += BaseMainPage_exportToCSVEvent;
            BaseRecordTimeSettingPage.gotoPageEvnet += gotoPageEvnet;
            BaseRecordTimeSettingPage.settingOkEvnet += BaseRecordTimeSettingPage_settingOkEvnet;
            BaseRecordDeletePage.gotoPageEvnet += gotoPageEvnet;
            BaseRecordDeletePage.deleteRecordEvent += BaseRecordDeletePage_deleteRecordEvent;
            BaseResettingPage.gotoPageEvnet += gotoPageEvnet;
            BaseResettingPage.resetEvent += BaseResettingPage_resetEvent;
            BasePasswordResettingPage.gotoPageEvnet += gotoPageEvnet;
            BasePasswordResettingPage.resPasswordEvnet += BasePasswordResettingPage_resPasswordEvnet;
            BaseConnectModePage.gotoPageEvnet += gotoPageEvnet;
            BaseConnectModePage.confirmButtonEvnet += BaseConnectModePage_confirmButtonEvnet;

            // BLE data arrives through events and is queued. The USB receive handler below is
            // empty, because USB data is polled in recvData instead.
            GlobalSettingDataModel.BaseBLEDevie.RecvDataEvent += BaseBLEDevie_RecvDataEvent;
            GlobalSettingDataModel.BaseBLEDevie.DisconnectedEvent += BaseBLEDevie_DisconnectedEvent;

            GlobalSettingDataModel.BaseUSBCDCDevice.RecvDataEvent += BaseUSBCDCDevice_RecvDataEvent;
            GlobalSettingDataModel.BaseUSBCDCDevice.DisconnectedEvent += BaseUSBCDCDevice_DisconnectedEvent;

            // Both lists must exist before the loop task starts, because it reads them.
            RecvDataFormatList = new List<RecvDataFormat>();
            SendDataFormatList = new List<SendDataFormat>();
            // The task starts at once but only sleeps in 1-second steps until a connect confirm
            // sets CommDataProcTaskRunning.
            CommDataProcTask = new Task(commDataProcEventTask);
            CommDataProcTask.Start();
            // show MainPage.
            displayFrame.Content = BasePageSelect.CurrencePage;
            // On close the window disconnects BLE and stops the loop's work.
            this.Closing += MainWindow_Closing;
        }

        /// <summary>
        /// Sent straight to the USB device instead of through the send queue, whatever link is
        /// selected; the reply is handled as ResponeResetPassword.
        /// </summary>
        private void BasePasswordResettingPage_resPasswordEvnet()
        {
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();

            generalProtocolModel.resetPassword();
            GlobalSettingDataModel.BaseUSBCDCDevice.sendData(generalProtocolModel.getPackResult());
        }

        /// <summary>
        /// Sends the factory-initialize command straight over USB; the ResponeIntial reply shows
        /// the completion message.
        /// </summary>
        private void BaseResettingPage_resetEvent()
        {
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            generalProtocolModel.initialSystem();
            GlobalSettingDataModel.BaseUSBCDCDevice.sendData(generalProtocolModel.getPackResult());
        }

        /// <summary>
        /// Sends the delete-log command straight over USB; the result arrives as
        /// ResponeDeleteLogData.
        /// </summary>
        private void BaseRecordDeletePage_deleteRecordEvent()
        {
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            generalProtocolModel.deleteLogData();
            GlobalSettingDataModel.BaseUSBCDCDevice.sendData(generalProtocolModel.getPackResult());
        }
        /// <summary>
        /// deal with the USB CDC device's disconnection.
        /// </summary>
        /// <param name="_flag"></param>
        private void BaseUSBCDCDevice_DisconnectedEvent(int _flag)
        {
            // The disconnect can be raised off the UI thread, so Dispatcher.Invoke runs the
            // cleanup and page updates on the UI thread and waits for them to finish.
            base.Dispatcher.Invoke(() => {
                commClose();
                BaseMainPage?.setProcessBarVisibility(false);
                BaseMainPage?.setProcessBarValue(0);
                // Shows the disconnect message only if a device name had been bound, then clears
                // the flag so the message appears once.
                if (IsConnecting)
                {
                    BaseMainPage?.setStateContent("EVRAVAN-ONEとのUSB接続が切断されました。");
                    IsConnecting = false;
                }
            });
            resetDisplayInfo();
        }
        /// <summary>
        /// for the USB CDC device.
        /// <param name="_data">
        /// recv data from the USB CDC device.
        /// </param>
        /// </summary>
        private void BaseUSBCDCDevice_RecvDataEvent(List<byte[]> _data)
        {
        }

        /// <summary>
        /// Unlike the USB handler, this one always shows its message.
        /// </summary>
        private void BaseBLEDevie_DisconnectedEvent()
        {
            base.Dispatcher.Invoke(() => {
                commClose();
                BaseMainPage?.setProcessBarVisibility(false);
                BaseMainPage?.setProcessBarValue(0);
                BaseMainPage?.setStateContent("EVRAVAN-ONEとのBLE接続が切断されました。");
                IsConnecting = false;
            });
            resetDisplayInfo();
        }

        /// <summary>
        /// Each BLE notification is parsed as it arrives; parsed frames are queued with the
        /// BLE_Model tag so replies go back over BLE, and data that does not parse is dropped.
        /// </summary>
        private void BaseBLEDevie_RecvDataEvent(byte[] _data)
        {
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            // Taken before parsing, so recvData and commClose never see the list mid-update.
            RecvDataProcMutex.WaitOne();
            if (generalProtocolModel.analysisData(_data))
            {
                List<Models.GeneralProtocolModel.SmallUnitFrame> resultData = generalProtocolModel.getAnalysisResult();
                RecvDataFormatList.Add(new RecvDataFormat(resultData, GlobalSettingDataModel.ConnectModelType.BLE_Model));
            }
            RecvDataProcMutex.ReleaseMutex();
        }

        private void checkBLESendState()
        {

        }

        /// <summary>
        /// Returns one batch of frames, or null when there is nothing to read, which ends the drain
        /// loop. USB is polled first and its frames are tagged None; only when readData returns
        /// null is the oldest queued BLE batch taken.
        /// </summary>
        private RecvDataFormat? recvData()
        {
            RecvDataFormat? ret = null;
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            byte[] data = Models.GlobalSettingDataModel.BaseUSBCDCDevice.readData();
            if (data != null)
            {
                if (generalProtocolModel.analysisData(data))
                {
                    List<Models.GeneralProtocolModel.SmallUnitFrame> resultData = generalProtocolModel.getAnalysisResult();
                    ret = new RecvDataFormat(resultData, GlobalSettingDataModel.ConnectModelType.None);
                }
            }
            else
            {
                if (RecvDataFormatList.Count > 0)
                {
                    RecvDataProcMutex.WaitOne();
                    // Takes the oldest entry and removes it from the front under the mutex.
                    ret = RecvDataFormatList.FirstOrDefault();
                    RecvDataFormatList.RemoveAt(0);
                    RecvDataProcMutex.ReleaseMutex();
                }
            }
            return ret;
        }

        /// <summary>
        /// Pairs parsed frames with the link they came on, so recvDataProcess can send follow-up
        /// requests back on the same link.
        /// </summary>
        private struct RecvDataFormat
        {
            public List<GeneralProtocolModel.SmallUnitFrame> Datas;
            public GlobalSettingDataModel.ConnectModelType Model;

            /// <summary>
            /// a struct data for recv
            /// </summary>
            /// <param name="_data">
            /// raw data recv from com.
            /// </param>
            /// <param name="_model">
            /// the model of connect.
            /// </param>
            public RecvDataFormat(List<GeneralProtocolModel.SmallUnitFrame> _data, GlobalSettingDataModel.ConnectModelType _model)
            {
                this.Datas = _data;
                this.Model = _model;
            }
        }

        /// <summary>
        /// A packet plus the link the loop should send it over.
        /// </summary>
        private struct SendDataFormat
        {
            public byte[] Data;
            public GlobalSettingDataModel.ConnectModelType Model;
            public SendDataFormat(byte[] _data, GlobalSettingDataModel.ConnectModelType _model)
            {
                this.Data = _data;
                this.Model = _model;
            }
        }

        /// <summary>
        /// for send data to device
        /// </summary>
        /// <param name="_index"></param>
        private void getNextLogData(uint _index, GlobalSettingDataModel.ConnectModelType _model)
        {
            // Builds a request for the chunk starting at _index. The last byte passed depends on
            // the link: 0b11111100 for USB (None), 0b00111000 for BLE, and 0b00000001 for any
            // other value.
            byte needRespone = 0b00000001;
            switch (_model)
            {
                case GlobalSettingDataModel.ConnectModelType.None:
                    needRespone = 0b11111100;
                    break;
                case GlobalSettingDataModel.ConnectModelType.BLE_Model:
                    needRespone = 0b00111000;
                    break;
            }
            // Callers such as the loop may already hold this mutex; re-entering it works because
            // the owning thread can acquire it again.
            SendDataProcMutex.WaitOne();
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            generalProtocolModel.getNextLogDataAdd2Pack(_index, needRespone);
            SendDataFormatList.Add(new SendDataFormat(generalProtocolModel.getPackResult(), _model));
            SendDataProcMutex.ReleaseMutex();
        }

        /// <summary>
        /// Stops the read and the loop's send and receive work, empties both queues under their
        /// mutexes, and closes any open CSV. It runs on disconnect, on window close, and at the
        /// start of each connect confirm.
        /// </summary>
        private void commClose()
        {
            IsReadLog = false;
            CommDataProcTaskRunning = false;
            SendDataProcMutex.WaitOne();
            SendDataFormatList.Clear();
            SendDataProcMutex.ReleaseMutex();
            RecvDataProcMutex.WaitOne();
            RecvDataFormatList.Clear();
            RecvDataProcMutex.ReleaseMutex();
            Save2CSV?.close();
        }

        /// <summary>
        /// Endless worker loop. While running, each pass sends the queue, waits a little, drains
        /// received frames on the UI thread, and handles resend and timeout for a log read. On
        /// every pass, running or idle, it also retries the device-info fetch.
        /// </summary>
        private void commDataProcEventTask()
        {
            int reSendCount = 0;    // record the resend count
            int reSendTimeSpan = 200;    //ms
            while (true)
            {
                // When stopped it sleeps for 1 second, then still falls through to the device-info
                // check below.
                if (CommDataProcTaskRunning == false)
                {
                    Thread.Sleep(1000);
                }
                else
                {
                    // send proc
                    if (SendDataFormatList.Count != 0)
                    {
                        // The whole queue is sent and cleared under the lock, so producers block
                        // until sending ends.
                        SendDataProcMutex.WaitOne();
                        foreach (SendDataFormat tempSendDataFormat in SendDataFormatList)
                        {
                            // try 10 times to send. if recv ok. continue to send next data.
                            reSendCount = 0;
                            switch (tempSendDataFormat.Model)
                            {
                                case Models.GlobalSettingDataModel.ConnectModelType.None:
                                    while (Models.GlobalSettingDataModel.BaseUSBCDCDevice.sendData(tempSendDataFormat.Data) == false)
                                    {
                                        reSendCount++;
                                        if (reSendCount > 10)  // if overflow drop this data.
                                        {
                                            break;
                                        }
                                        Thread.Sleep(100);
                                    }
                                    break;
                                case Models.GlobalSettingDataModel.ConnectModelType.BLE_Model:
                                    // BLE gets a single send attempt, and its result is not
                                    // checked.
                                    Models.GlobalSettingDataModel.BaseBLEDevie.sendData(tempSendDataFormat.Data);
                                    break;
                            }
                        }
                        SendDataFormatList.Clear();
                        SendDataProcMutex.ReleaseMutex();
                    }
                    // set the time for resend data
                    switch (Models.GlobalSettingDataModel.ConnectModel)
                    {
                        // Timing follows the global link setting, not the link tag on each packet.
                        case Models.GlobalSettingDataModel.ConnectModelType.None:
                            {
                                Thread.Sleep(10);   // reduce CPU ocuupy.
                                reSendTimeSpan = 200;
                            }
                            break;
                        case Models.GlobalSettingDataModel.ConnectModelType.BLE_Model:
                            {
                                Thread.Sleep(50);   // reduce CPU ocuupy.
                                // For BLE the span is scaled by ReSendCoff; a coefficient of 6,
                                // for example, gives a 1200 ms resend interval.
                                reSendTimeSpan = 200 * ReSendCoff;
                            }
                            break;
                    }
                    // recv proc
                    base.Dispatcher.Invoke(() => {
                        // Any exception from parsing or processing is discarded, so the loop keeps
                        // running.
                        try
                        {
                            RecvDataFormat? tempRecvDataFormat = null;
                            // Drains every batch available right now, USB first and then queued
                            // BLE frames.
                            while ((tempRecvDataFormat = recvData()) != null)
                            {
                                recvDataProcess(tempRecvDataFormat.Value.Datas, tempRecvDataFormat.Value.Model);
                            }
                        }
                        catch { }
                    });
                    // Resend and timeout apply only while a chunked read is running.
                    if (IsReadLog)
                    {
                        // resend
                        if (DateTime.Now.Subtract(ResendDateTime).TotalMilliseconds > reSendTimeSpan)
                        {
                            // This outer lock is re-entered by getNextLogData; it keeps the queue
                            // locked for both of them.
                            SendDataProcMutex.WaitOne();
                            getNextLogData(ReadLogDataIndex, Models.GlobalSettingDataModel.ConnectModel);
                            SendDataProcMutex.ReleaseMutex();
                            ResendDateTime = DateTime.Now;
                        }
                        // TimingOut
                        if (ReadLogTimeoutCount < Constants.ReadLogTimeoutMaximum)
                        {
                            // Counts passes up to 600. On pass 601 the count jumps once to 800 and
                            // the queued BLE frames are flushed; on pass 602 the read fails,
                            // unless a completed chunk has reset the count to 0 in the meantime.
                            ReadLogTimeoutCount++;
                        }
                        else if (ReadLogTimeoutCount < (Constants.ReadLogTimeoutMaximum + 200))
                        {
                            // Because the count is now above the maximum, recvDataProcess calls
                            // dataLoadFailed for any flushed batch while IsReadLog is still set.
                            ReadLogTimeoutCount = Constants.ReadLogTimeoutMaximum + 200;
                            base.Dispatcher.Invoke(() => {
                                RecvDataProcMutex.WaitOne();
                                foreach (RecvDataFormat tempRecvDataFormat in RecvDataFormatList)
                                {
                                    recvDataProcess(tempRecvDataFormat.Datas, tempRecvDataFormat.Model);
                                }
                                RecvDataFormatList.Clear();
                                RecvDataProcMutex.ReleaseMutex();
                            });
                        }
                        else
                        {
                            // dataLoadFailed clears IsReadLog, so this failure is reported once.
                            base.Dispatcher.Invoke(() => dataLoadFailed(Models.GlobalSettingDataModel.ConnectModel));
                        }
                    }
                }
                // connect get device info
                if ((GetDevInfo & 0b00000001) != 0)
                {
                    // Waits until GetDevInfoTime has passed, then asks only for the items whose
                    // bits are still clear. For example, with mask 0b0101 (pending, serial
                    // received), the packet asks for the version and the log time range.
                    if (DateTime.Now.Subtract(GetDevInfoTime).TotalMilliseconds > 0)
                    {
                        if ((GetDevInfo & 0b00001110) != 0b00001110)
                        {
                            byte[] dataForSend = null;
                            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
                            if ((GetDevInfo & 0b00000010) == 0)
                            {
                                generalProtocolModel.getVersion();
                            }
                            if ((GetDevInfo & 0b00000100) == 0)
                            {
                                generalProtocolModel.getSerialNumberAdd2Pack();
                            }
                            if ((GetDevInfo & 0b00001000) == 0)
                            {
                                generalProtocolModel.getLogTimeRangeAdd2Pack();
                            }
                            dataForSend = generalProtocolModel.getPackResult();
                            SendDataProcMutex.WaitOne();
                            // Sent on the link selected now; the next try comes 2 seconds later at
                            // the earliest.
                            SendDataFormatList.Add(new SendDataFormat(dataForSend, Models.GlobalSettingDataModel.ConnectModel));
                            SendDataProcMutex.ReleaseMutex();
                            GetDevInfoTime = DateTime.Now.AddSeconds(2);
                        }
                        else
                        {
                            // All three items have arrived, so pending is cleared and this block
                            // goes quiet.
                            GetDevInfo = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke and acts on each frame by its Code. Some
        /// replies set GetDevInfo bits or device state; log size and log data replies drive the
        /// chunked CSV export.
        /// </summary>
        private void recvDataProcess(List<Models.GeneralProtocolModel.SmallUnitFrame> _datas, Models.GlobalSettingDataModel.ConnectModelType _model)
        {
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            // If a read has already passed its timeout, the batch is discarded and the read is
            // failed.
            if (IsReadLog)
            {
                if (ReadLogTimeoutCount > Constants.ReadLogTimeoutMaximum)
                {
                    dataLoadFailed(_model);
                    return;
                }
            }
            foreach (Models.GeneralProtocolModel.SmallUnitFrame tempData in _datas)
            {
                switch (tempData.Code)
                {
                    case Data.GeneralProtocolData.Code.ResponeIntial:
                        System.Windows.MessageBox.Show("出荷状態への初期化が完了しました。\nEVRAVAN-ONEを再起動します。", "設定初期化");
                        break;
                    case Data.GeneralProtocolData.Code.ReturnDeviceName:
                        // Sets the global name and device info together, then bindingInit pushes
                        // the name to every page and marks the device as connected.
                        String devName = generalProtocolModel.returnDeviceName(tempData.Data);
                        (Models.GlobalSettingDataModel.DevName, Models.GlobalSettingDataModel.DeviceInfo) = (devName, new Models.DevInfoModel(devName));
                        bindingInit();
                        break;
                    case Data.GeneralProtocolData.Code.ResponeResetPassword:
                        if (generalProtocolModel.responeResetPasswordFDA(tempData.Data))
                        {
                            System.Windows.MessageBox.Show("パスワードを初期化しました。", "Password Reset");
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("パスワードの初期化に失敗しました。", "Password Reset");
                        }
                        break;
                    case Data.GeneralProtocolData.Code.ResponeDeleteLogData:
                        if (generalProtocolModel.responeDeleteLogDataFDA(tempData.Data))
                        {
                            System.Windows.MessageBox.Show("温度ログデータの削除が完了しました。", "記録削除");
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("温度ログデータの削除に失敗しました。", "記録削除");
                        }
                        break;
                    case Data.GeneralProtocolData.Code.ReturnSerialNumber:
                        {
                            // Only a non-empty serial marks bit 2; an empty one leaves
                            // SerialNumber empty and the bit clear, so the loop asks again.
                            String _devSN = "";
                            SerialNumber = "";
                            _devSN = generalProtocolModel.returnSerialNumberFDA(tempData.Data);
                            if (_devSN != "")
                            {
                                SerialNumber = _devSN;
                                GetDevInfo |= 0b00000100;   //mask.
                            }
                        }
                        break;
                    case Data.GeneralProtocolData.Code.ReturnVersion:
                        {
                            String[] versionInfo = generalProtocolModel.returnVersion(tempData.Data);
                            // Only a two-part version sets both CSV fields and bit 1; other
                            // replies leave the bit clear, so the version is requested again.
                            if(versionInfo != null)
                            {
                                if(versionInfo.Length == 2)
                                {
                                    Save2CSV.MainVersion = versionInfo[0];
                                    Save2CSV.TFTVersion = versionInfo[1];
                                    GetDevInfo |= 0b00000010;
                                }
                            }
                        }
                        break;
                    case Data.GeneralProtocolData.Code.ReturnLogTimeRange:
                        // A one-byte-or-shorter payload is ignored. A valid range updates the
                        // time-setting page, stops the USB retry task, and marks bit 3.
                        if (tempData.Data.Length > 1)
                        {
                            DateTime[] data = generalProtocolModel.returnLogTimeRangeFDA(tempData.Data);
                            BaseRecordTimeSettingPage?.setLogTimeRange(data);
                            CheckUSBGetInfoOk = true;
                            GetDevInfo |= 0b00001000;
                        }
                        break;
                    case Data.GeneralProtocolData.Code.ReturnLogDataSize:
                        // A count of 0 ends here with the no-data message. Any other count sizes
                        // the progress bar and starts the read on the link the reply came from.
                        ReadLogDataSize = generalProtocolModel.returnLogDataSizeFDA(tempData.Data);
                        if (ReadLogDataSize == 0)
                        {
                            System.Windows.MessageBox.Show("温度ログデータがありません。", "時刻設定");
                        }
                        else
                        {
                            if (TimesInside != null)
                            {
                                // Records per day set the BLE resend coefficient. For example, 30
                                // records over 10 days gives 3, so ReSendCoff is 8; 10 or more per
                                // day gives 1. A span under one day counts as 1, and with no range
                                // set the coefficient stays as it was.
                                int dayNum = TimesInside[1].Subtract(TimesInside[0]).Days;
                                if (dayNum <= 0)
                                {
                                    dayNum = 1;
                                }
                                int index = (int)(ReadLogDataSize / dayNum);
                                if (index < 10)
                                {
                                    ReSendCoff = 11 - index;
                                }
                                else
                                {
                                    ReSendCoff = 1;
                                }
                            }
                            // record num /day
                            BaseMainPage?.setProcessBarVisibility(true);
                            BaseMainPage?.setProcessBarValue(0);
                            BaseMainPage?.setProcessBarMaxValue(ReadLogDataSize);
                            startLoadData(_model);
                        }
                        break;
                    case Data.GeneralProtocolData.Code.ReturnLogData:
                        // Data frames are ignored until a log size is known.
                        if (ReadLogDataSize != 0)
                        {
                            CheckGetLogOk = true;
                            if (LogDatasBuf == null)
                            {
                                LogDatasBuf = new List<Models.GeneralProtocolModel.LogData>();
                            }
                            Models.GeneralProtocolModel.LogData logData = generalProtocolModel.returnLogDataFDA(tempData.Data);
                            // Only packets for the chunk now requested are collected; a packet
                            // that repeats a PackIndex replaces the earlier one.
                            if (logData.Index == ReadLogDataIndex)
                            {
                                LogDatasBuf.RemoveAll(item => item.PackIndex == logData.PackIndex);
                                LogDatasBuf.Add(logData);
                                // The chunk is complete when the count of distinct packets equals
                                // PackNum and Num is non-zero. For example, with PackNum 3,
                                // packets 0, 2, 1 make the count 3 and are then sorted back to 0,
                                // 1, 2.
                                if ((logData.PackNum == LogDatasBuf.Count) && (logData.Num != 0))
                                {
                                    // !!Must be ordered by index.
                                    LogDatasBuf.Sort(delegate (Models.GeneralProtocolModel.LogData left, Models.GeneralProtocolModel.LogData right)
                                    {
                                        return left.PackIndex.CompareTo(right.PackIndex);
                                    });
                                    uint totoalData = 0;
                                    uint totalLength = 0;
                                    // CheckExcute is called before the packets are added and
                                    // ExcuteSave after. The index grows by each packet's Num; for
                                    // example, index 0 with packets of 10, 10 and 5 becomes 25.
                                    Save2CSV.CheckExcute();
                                    foreach (Models.GeneralProtocolModel.LogData data in LogDatasBuf)
                                    {
                                        totoalData += (uint)(Save2CSV.add(data.Data));
                                        totalLength += (data.Num);
                                        ReadLogDataIndex += data.Num;
                                    }
                                    Save2CSV.ExcuteSave();
                                    BaseMainPage?.setProcessBarValue(ReadLogDataIndex);
                                    BaseMainPage?.setStateContent(
                                        "Transport : " +
                                        ReadLogDataIndex.ToString() + " / " + ReadLogDataSize.ToString() + "  出力が完了するまでcsvを開かないでください。"
                                        );
                                    LogDatasBuf.Clear();
                                    // A completed chunk resets the timeout count.
                                    ReadLogTimeoutCount = 0;
                                    if (ReadLogDataIndex < ReadLogDataSize)
                                    {
                                        // Resetting ResendDateTime keeps the resend timer from
                                        // firing again at once after this request.
                                        ResendDateTime = DateTime.Now;
                                        getNextLogData(ReadLogDataIndex, _model);
                                    }
                                    else
                                    {
                                        dataLoadFinished(_model);
                                    }
                                }
                            }
                            else if (logData.PackIndex == 0 && logData.PackNum == 1 && logData.Num == 0)
                            {
                                getNextLogData(ReadLogDataIndex, _model);
                            }
                        }
                        break;
                    case Data.GeneralProtocolData.Code.ResponeELDG:
                        // finish
                        if (ReadLogDataIndex != 0 && ReadLogDataSize != 0 && IsReadLog)
                        {
                            IsReadLog = false;
                            ReadLogDataIndex = 0;
                            ReadLogDataSize = 0;
                            Save2CSV.close();
                            System.Windows.MessageBox.Show("温度ログデータのファイル出力が完了しました。", "EVRAVAN-ONE LogReader");
                            TimeSpentWatch.Stop();
                            BaseMainPage?.setStateContent(("Complete.Time:" + TimeSpentWatch.Elapsed.TotalSeconds) + " sec");
                            BaseMainPage?.setProcessBarVisibility(false);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on a task thread for five rounds 3 seconds apart, about 15 seconds in all. In each
        /// round where no log time range has arrived yet, it queues all three info requests.
        /// </summary>
        private void USBRecvInfoCheck()
        {
            int retryCount = 5;
            while (retryCount > 0)
            {
                Thread.Sleep(3000);
                if (CheckUSBGetInfoOk == false)
                {
                    Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
                    generalProtocolModel.getSerialNumberAdd2Pack();
                    generalProtocolModel.getVersion();
                    generalProtocolModel.getLogTimeRangeAdd2Pack();
                    byte[] getInfo = generalProtocolModel.getPackResult();
                    SendDataProcMutex.WaitOne();
                    SendDataFormatList.Add(new SendDataFormat(getInfo, GlobalSettingDataModel.ConnectModel));
                    SendDataProcMutex.ReleaseMutex();
                }
                retryCount--;
            }
        }

        /// <summary>
        /// A second call during a read does nothing. It reads TimesInside directly, so a range must
        /// already be set; the export handler requires this before it sends the range.
        /// </summary>
        private void startLoadData(Models.GlobalSettingDataModel.ConnectModelType _model = GlobalSettingDataModel.ConnectModelType.None)
        {
            if (IsReadLog == true)
            {
                return;
            }
            if (LogDatasBuf == null)
            {
                LogDatasBuf = new List<Models.GeneralProtocolModel.LogData>();
            }
            LogDatasBuf.Clear();
            // An existing writer is closed and given the new range; otherwise one is created with
            // that range.
            if (Save2CSV != null)
            {
                Save2CSV.close();
                Save2CSV.setTimeRange(TimesInside[0], TimesInside[1]);
            }
            else
            {
                Save2CSV = new ViewModels.SaveToCSVViewModel(TimesInside[0], TimesInside[1]);
            }
            Save2CSV.setConnectdMode(_model);
            Save2CSV.setSerialNumber(SerialNumber);
            Save2CSV.setDevName(Models.GlobalSettingDataModel.DevName);
            // Counts as activity for the watchdogs even before the first data frame arrives.
            CheckGetLogOk = true;
            // If the CSV file cannot be created, the read is not started and the progress bar is
            // hidden.
            if(Save2CSV.create())
            {
                ReadLogDataIndex = 0;
                ReadLogTimeoutCount = 0;
                IsReadLog = true;
                BaseMainPage?.setStateContent("温度ログデータを取得中です...");
                switch (_model)
                {
                    case Models.GlobalSettingDataModel.ConnectModelType.None:
                        // Both links start from record 0; any other link value sends nothing.
                        getNextLogData(0, _model);
                        break;
                    case Models.GlobalSettingDataModel.ConnectModelType.BLE_Model:
                        getNextLogData(0, _model);
                        break;
                    default:
                        break;
                }
                // Pushes the first resend 5 seconds into the future, giving the first request time
                // to be answered.
                ResendDateTime = DateTime.Now.AddSeconds(5);
            }
            else
            {
                BaseMainPage?.setStateContent("温度ログデータの取得を中止しました。");
                BaseMainPage?.setProcessBarVisibility(false);
            }
            BaseMainPage?.setStartButtonEnabled(true);
            // The new watchdog waits for any earlier watchdog, clears CheckGetLogOk, waits 5
            // seconds, and fails the read if no data frame has set the flag again.
            Task lastCheckGetLogTask = CheckGetLogTask;
            CheckGetLogTask = new Task(() => {
                lastCheckGetLogTask?.Wait();
                CheckGetLogOk = false;
                Thread.Sleep(5000);
                if (!CheckGetLogOk)
                {
                    dataLoadFailed(GlobalSettingDataModel.ConnectModel);
                }
            });
            // Times the whole read for the completion message.
            TimeSpentWatch.Reset();
            TimeSpentWatch.Start();
        }

        /// <summary>
        /// Ends a successful read: it queues the end-of-read packet on the read's link, resets the
        /// read state, closes the CSV, and reports the elapsed seconds.
        /// </summary>
        private void dataLoadFinished(Models.GlobalSettingDataModel.ConnectModelType _model = GlobalSettingDataModel.ConnectModelType.None)
        {
            BaseMainPage?.setProcessBarVisibility(false);
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            // Clears the packet buffer first, so the packet carries only the end command.
            generalProtocolModel.clearPak();
            generalProtocolModel.setEndLogDataReadAdd2Pack();
            SendDataProcMutex.WaitOne();
            SendDataFormatList.Add(new SendDataFormat(generalProtocolModel.getPackResult(), _model));
            SendDataProcMutex.ReleaseMutex();
            ReadLogDataIndex = 0;
            ReadLogDataSize = 0;
            IsReadLog = false;
            Save2CSV?.close();
            TimeSpentWatch.Stop();
            BaseMainPage?.setStateContent(("Complete.Time:" + TimeSpentWatch.Elapsed.TotalSeconds) + " sec");
            BaseMainPage?.setProcessBarVisibility(false);
            System.Windows.MessageBox.Show("温度ログデータのファイル出力が完了しました。", "EVRAVAN-ONE LogReader");
        }

        /// <summary>
        /// Ends a failed read the same way as dataLoadFinished, also clearing the partial chunk
        /// buffer and the timeout count. It calls Save2CSV.close without a null check, so a writer
        /// must exist.
        /// </summary>
        private void dataLoadFailed(Models.GlobalSettingDataModel.ConnectModelType _model = GlobalSettingDataModel.ConnectModelType.None)
        {
            BaseMainPage?.setProcessBarVisibility(false);
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            Save2CSV.close();
            generalProtocolModel.clearPak();
            generalProtocolModel.setEndLogDataReadAdd2Pack();
            SendDataProcMutex.WaitOne();
            SendDataFormatList.Add(new SendDataFormat(generalProtocolModel.getPackResult(), _model));
            SendDataProcMutex.ReleaseMutex();
            LogDatasBuf.Clear();
            ReadLogDataIndex = 0;
            ReadLogDataSize = 0;
            ReadLogTimeoutCount = 0;
            IsReadLog = false;
            BaseMainPage?.setStateContent("温度ログデータの取得に失敗しました。");
            BaseMainPage?.setProcessBarVisibility(false);
            System.Windows.MessageBox.Show("温度ログデータのファイル出力に失敗しました。", "EVRAVAN-ONE LogReader");
        }

        /// <summary>
        /// BLE is disconnected explicitly, and for USB only the progress bar is reset; commClose
        /// then stops the loop's work for both.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            switch (Models.GlobalSettingDataModel.ConnectModel)
            {
                case Models.GlobalSettingDataModel.ConnectModelType.None:
                    BaseMainPage?.setProcessBarValue(0);
                    BaseMainPage?.setProcessBarVisibility(false);
                    break;
                case Models.GlobalSettingDataModel.ConnectModelType.BLE_Model:
                    {
                        Models.GlobalSettingDataModel.BaseBLEDevie.disconnect();
                    }
                    break;
            }
            commClose();
        }

        /// <summary>
        /// Starts a session on the selected link. It queues the version, serial and time-range
        /// requests, and sets GetDevInfo so the loop re-asks for any that are missing 2 seconds
        /// later. An unknown link returns before the loop is enabled.
        /// </summary>
        private void BaseConnectModePage_confirmButtonEvnet()
        {
            BaseMainPage?.setStateContent("");
            byte[] getInfo = null;
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            SerialNumber = "";
            generalProtocolModel.getVersion();
            generalProtocolModel.getSerialNumberAdd2Pack();
            generalProtocolModel.getLogTimeRangeAdd2Pack();
            GetDevInfo = 0b00000001;
            GetDevInfoTime = DateTime.Now.AddSeconds(2);
            // Clears the previous session's queues and state before the new requests are queued.
            commClose();
            switch (Models.GlobalSettingDataModel.ConnectModel)
            {
                case Models.GlobalSettingDataModel.ConnectModelType.None:
                    // For USB, an extra task also repeats the info requests until a time-range
                    // reply arrives.
                    CheckUSBGetInfoTask = new Task(USBRecvInfoCheck);
                    CheckUSBGetInfoOk = false;
                    CheckUSBGetInfoTask.Start();
                    break;
                case Models.GlobalSettingDataModel.ConnectModelType.BLE_Model:
                    {
                    }
                    break;
                default:
                    return;
            }
            getInfo = generalProtocolModel.getPackResult();
            // A fresh writer is created so version replies can be stored before any export.
            Save2CSV = new ViewModels.SaveToCSVViewModel();
            bindingInit();
            if (!CommDataProcTaskRunning)
            {
                CommDataProcTaskRunning = true;
            }
            // Both mutexes are held, send then receive, while the queues are cleared, so the
            // initial request is the only packet queued.
            SendDataProcMutex.WaitOne();
            SendDataFormatList.Clear();
            RecvDataProcMutex.WaitOne();
            RecvDataFormatList.Clear();
            RecvDataProcMutex.ReleaseMutex();
            SendDataFormatList.Add(new SendDataFormat(getInfo, GlobalSettingDataModel.ConnectModel));
            SendDataProcMutex.ReleaseMutex();
        }

        /// <summary>
        /// Starts an export. It refuses if a read is running, if no range is set, or if the range
        /// is reversed or longer than 120 days. TimeSpan.Days drops partial days, so 120 days and
        /// some hours still passes.
        /// </summary>
        private void BaseMainPage_exportToCSVEvent()
        {
            if (IsReadLog)
            {
                System.Windows.MessageBox.Show("温度ログデータを出力中です。少々お待ちください。", "LogReader");
                BaseMainPage?.setStartButtonEnabled(true);
                return;
            }
            if (TimesInside == null)
            {
                System.Windows.MessageBox.Show("温度ログデータがありません。", "LogReader");
                BaseMainPage?.setStartButtonEnabled(true);
                return;
            }
            if ((TimesInside[0] > TimesInside[1]) || (TimesInside[1].Subtract(TimesInside[0]).Days > 120))
            {
                System.Windows.MessageBox.Show("設定時刻が最大日数を超えています。\r\n範囲が120日以内になるように時刻設定してください。", "LogReader");
                BaseMainPage?.setStartButtonEnabled(true);
                return;
            }
            // Closes any file left open by a previous export.
            Save2CSV?.close();
            Models.GeneralProtocolModel generalProtocolModel = new Models.GeneralProtocolModel();
            // Sends only the range; the device's log size reply then starts the read in
            // recvDataProcess.
            generalProtocolModel.setTimeRangeForLogDataAdd2Pack(TimesInside[0], TimesInside[1]);
            byte[] packData = generalProtocolModel.getPackResult();
            switch (Models.GlobalSettingDataModel.ConnectModel)
            {
                case Models.GlobalSettingDataModel.ConnectModelType.None:
                    {
                    }
                    break;
                case Models.GlobalSettingDataModel.ConnectModelType.BLE_Model:
                    checkBLESendState();
                    break;
            }
            SendDataProcMutex.WaitOne();
            SendDataFormatList.Add(new SendDataFormat(packData, GlobalSettingDataModel.ConnectModel));
            SendDataProcMutex.ReleaseMutex();
            // If neither a log data frame nor startLoadData sets the flag within 5 seconds, the
            // start button is re-enabled and a failure is shown.
            CheckGetLogOk = false;
            CheckGetLogTask = new Task(() =>
            {
                Thread.Sleep(5000);
                if (!CheckGetLogOk)
                {
                    base.Dispatcher.Invoke(() => {
                        BaseMainPage?.setStartButtonEnabled(true);
                        BaseMainPage?.setStateContent("温度ログデータの取得に失敗しました。");
                    });
                }
            });
            CheckGetLogTask.Start();
        }

        /// <summary>
        /// The page may raise this off the UI thread. The range is shown on the main page and
        /// stored by reference; a null array is ignored.
        /// </summary>
        private void BaseRecordTimeSettingPage_settingOkEvnet(DateTime[] _times)
        {
            base.Dispatcher.Invoke(() => {
                if (BaseMainPage != null && _times != null)
                {
                    BaseMainPage?.setTimeRange(_times[0], _times[1]);
                    TimesInside = _times;
                }
            });
        }
        /// <summary>
        /// the binging for Device name
        /// </summary>
        private void bindingInit()
        {
            // Runs only once all five pages exist.
            if (BaseMainPage != null && BaseRecordTimeSettingPage != null && BaseRecordDeletePage != null && BaseResettingPage != null && BasePasswordResettingPage != null)
            {
                base.Dispatcher.Invoke(() => {
                    BaseMainPage.setDevName(Models.GlobalSettingDataModel.DevName);
                    BaseRecordTimeSettingPage.setDevName(Models.GlobalSettingDataModel.DevName);
                    BaseRecordDeletePage.setDevName(Models.GlobalSettingDataModel.DevName);
                    BaseResettingPage.setDevName(Models.GlobalSettingDataModel.DevName);
                    BasePasswordResettingPage.setDevName(Models.GlobalSettingDataModel.DevName);
                    // "-" stands for no device name, so any other name marks the device as
                    // connected.
                    if (Models.GlobalSettingDataModel.DevName != "-")
                    {
                        IsConnecting = true;
                    }
                });
            }
        }

        /// <summary>
        /// Blanks the device name on every page and sets the main page back to a fixed default time
        /// range.
        /// </summary>
        private void resetDisplayInfo()
        {
            if (BaseMainPage != null && BaseRecordTimeSettingPage != null && BaseRecordDeletePage != null && BaseResettingPage != null && BasePasswordResettingPage != null)
            {
                base.Dispatcher.Invoke(() => {
                    BaseMainPage.setDevName(" - ");
                    BaseMainPage?.setProcessBarVisibility(false);
                    BaseRecordTimeSettingPage.setDevName(" - ");
                    BaseRecordDeletePage.setDevName(" - ");
                    BaseResettingPage.setDevName(" - ");
                    BasePasswordResettingPage.setDevName(" - ");
                });
            }
            BaseMainPage?.setTimeRange(new DateTime(2021, 1, 1), new DateTime(2021, 12, 31));
        }

        /// <summary>
        /// The window handle exists only from this point, so the hook is added here; it passes this
        /// window's messages to the USB CDC device's handler.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;

            if (source != null)
            {
                //ウィンドウプロシージャを登録?
                source.AddHook(new System.Windows.Interop.HwndSourceHook(Models.GlobalSettingDataModel.BaseUSBCDCDevice.usbDeviceEvent));
            }
        }
    }
}
