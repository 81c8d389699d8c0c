/*
 * Drives a Bluetooth LE launch monitor through the native DorvoRixBluetooth plugin. Init registers
 * scan, connection and characteristic callbacks, and each callback posts its work to
 * UnityMainThreadDispatcher before passing results to the registered IDorvoRixBLEMessageHandler
 * objects. Outgoing commands are 8-byte frames built in reusable buffers and stamped with a
 * wrapping transaction id. Each frame is cloned into a static queue, and a coroutine started on a
 * CONNECTED event writes one frame per 16 ms tick. After connecting, the firmware-version JSON is
 * polled until it can be read; only then is IsConnected set and a 4-second status poll started,
 * and the version flags decide how later notifications are parsed.
 */
using System;
using System.IO.Ports;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Velsalio.Models;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Velsalio.Services
{
    public class SQGConnector : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Characteristic that every queued frame is written to; its string length is passed
        /// alongside it to the native call.
        /// </summary>
        private readonly string k_WriteUUID = "86602101-6b7e-439a-bdd1-489a3213e9bb";
        /// <summary>
        /// Created lazily by AddHandler; every dispatch loop checks it for null, so no events are
        /// delivered before the first handler is added.
        /// </summary>
        private List<IDorvoRixBLEMessageHandler> m_Handlers;

        /// <summary>
        /// Static, so it is shared by every SQGConnector instance; SendCommand fills it,
        /// HandleMessageQueue drains it one frame per tick, and a DISCONNECTED event clears it.
        /// </summary>
        private static Queue<byte[]> m_Queue = new Queue<byte[]>();
        /// <summary>
        /// Cached so the drain loop does not allocate a new wait object on each 16 ms tick.
        /// </summary>
        private static UnityEngine.WaitForSeconds m_WaitForSeconds = new UnityEngine.WaitForSeconds(0.016f);

        public enum LaunchMonitorType
        {
            Home = 0,
            Omni = 1
        }

        public enum ConnectionStatus
        {
            DISCONNECTED = 0,
            CONNECTING = 1,
            CONNECTED = 2,
            DISCONNECTING = 3
        }

        private bool m_bInitialized;
        private bool m_bIsScanning;
        private bool m_bIsConnected;
        private bool m_bIsDetecting;
        private bool m_bSpinAdvancedMode;
        /// <summary>
        /// Incremented by each command builder, but only its low byte goes into byte 1 of a frame,
        /// so the id wraps after 255 (for example 256 &amp; 0xFF = 0).
        /// </summary>
        private int _tx_id;
        /// <summary>
        /// Counts consecutive device-state reports with status below 3 while detecting; it is reset
        /// to 0 whenever a report breaks the run.
        /// </summary>
        private int _unmatchedStateCount;
        /// <summary>
        /// Command frames are reused between calls, so bytes that are not rewritten keep earlier
        /// values; SendCommand clones a frame before queueing it.
        /// </summary>
        byte[] _cmd_msg_detect = new byte[8];
        byte[] _cmd_msg_club = new byte[8];
        byte[] _cmd_msg_status = new byte[8];
        byte[] _cmd_msg_getclub = new byte[8];
        byte[] _cmd_msg_osversion = new byte[8];
        byte[] _cmd_msg_stick = new byte[8];
        /// <summary>
        /// Write buffer of 9 bytes: the prefix byte 0x11 followed by one 8-byte frame.
        /// </summary>
        byte[] _tx_cmd = new byte[0x9];

        UnityEngine.Coroutine m_DetectCheckCoroutine;
		/// <summary>
		/// The delegates are kept in fields so the objects handed to the native plugin stay
		/// referenced by this component.
		/// </summary>
		private DorvoRixBluetooth.ScanResultHandler m_ScanResultHandler;
		private DorvoRixBluetooth.ConnectionStateChangedHandler m_ConnectionStateChangedHandler;
        private DorvoRixBluetooth.CharacteristicValueChangedHandler m_CharacteristicValueChangedHandler;
        /// <summary>
        /// Last raw notification string; OnCharacteristicValueChanged drops any notification
        /// identical to it, so a repeated payload is ignored until a different one arrives.
        /// </summary>
        string _previousMessage = string.Empty;
        /// <summary>
        /// Null until GetFirmwareVersionCoroutine parses the version JSON; Detect writes its mode
        /// byte 3 only when this is non-null.
        /// </summary>
        FirmwareVersion m_FirmwareVersion;

        public bool IsScanning { get { return m_bIsScanning; } }
        public bool IsConnected { get { return m_bIsConnected; } }
        public bool IsDetecting { get { return m_bIsDetecting; } }
        public FirmwareVersion FirmwareVersion { get { return m_FirmwareVersion; } }

        /// <summary>
        /// Opens the native plugin and registers the three callbacks. m_bInitialized only records
        /// whether _open returned 0, and the callbacks are registered either way. An exception is
        /// logged and swallowed; if _open threw, m_bInitialized is left unchanged.
        /// </summary>
        public void Init()
        {
            try
            {
                m_bInitialized = DorvoRixBluetooth._open() == 0;
				m_ScanResultHandler = new DorvoRixBluetooth.ScanResultHandler(OnScanResult);
				m_ConnectionStateChangedHandler = new DorvoRixBluetooth.ConnectionStateChangedHandler(OnConnectionStateChanged);
                m_CharacteristicValueChangedHandler = new DorvoRixBluetooth.CharacteristicValueChangedHandler(OnCharacteristicValueChanged);
                DorvoRixBluetooth._setScanResultHandler(m_ScanResultHandler);
                DorvoRixBluetooth._setConnectionStateChangedHandler(m_ConnectionStateChangedHandler);
                DorvoRixBluetooth._setCharacteristicValueChangedHandler(m_CharacteristicValueChangedHandler);
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Runs when the component is disabled; it clears all three callbacks before closing the
        /// plugin.
        /// </summary>
        void OnDisable()
        {
            try
            {
                DorvoRixBluetooth._setScanResultHandler(null);
                DorvoRixBluetooth._setConnectionStateChangedHandler(null);
                DorvoRixBluetooth._setCharacteristicValueChangedHandler(null);
                DorvoRixBluetooth._close();
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Started on each CONNECTED event and stopped by StopAllCoroutines on DISCONNECTED; it
        /// sends at most one queued frame per 16 ms wait. A frame whose write throws is logged and
        /// dropped, not retried.
        /// </summary>
        IEnumerator HandleMessageQueue()
        {
            while (true)
            {
                if (m_Queue.Count > 0)
                {
                    var data = m_Queue.Dequeue();
                    _tx_cmd[0] = 0x11;
                    // Relies on frames being 8 bytes, so that they fill indices 1 to 8 of the
                    // 9-byte buffer behind the prefix.
                    Array.Copy(data, 0, _tx_cmd, 1, data.Length);
                    try
                    {
                        DorvoRixBluetooth._write(k_WriteUUID, k_WriteUUID.Length, _tx_cmd, _tx_cmd.Length);
                        UnityEngine.Debug.Log("SQGWrite:: " + BitConverter.ToString(_tx_cmd));
                    }
                    catch (Exception exc)
                    {
                        UnityEngine.Debug.LogException(exc);
                    }
                }
                yield return m_WaitForSeconds;
            }
        }

        /// <summary>
        /// Duplicates are not checked, so a handler added twice receives every event twice.
        /// </summary>
        public void AddHandler(IDorvoRixBLEMessageHandler handler)
        {
            if (m_Handlers == null)
            {
                m_Handlers = new List<IDorvoRixBLEMessageHandler>();
            }
            m_Handlers.Add(handler);
        }
        
        /// <summary>
        /// Removes a single occurrence; unknown handlers and a list that was never created are
        /// ignored.
        /// </summary>
        public void RemoveHandler(IDorvoRixBLEMessageHandler handler)
        {
            if (m_Handlers != null && m_Handlers.Contains(handler))
            {
                m_Handlers.Remove(handler);
            }
        }

        /// <summary>
        /// Only mode 1 means advanced, and any other value means basic. A call that does not change
        /// the mode does nothing. Otherwise, while connected and detecting, detection is stopped
        /// and restarted so that the next detect frame carries the new spin flag.
        /// </summary>
        public void SetSpinMode(int mode)
        {
            if (m_bSpinAdvancedMode == (mode == 1))
			{
                return;
			}

            m_bSpinAdvancedMode = mode == 1;
            if (m_bIsConnected && m_bIsDetecting)
			{
                Detect(0);
                Detect(1);
			}
        }

        #region API Function
        /// <summary>
        /// Initialises on first use, and a second call while scanning is ignored. m_bIsScanning is
        /// set only after _startScan returns without throwing.
        /// </summary>
        public void StartScan()
        {
            if (!m_bInitialized)
            {
                Init();
            }

            if (m_bIsScanning)
            {
                return;
            }

            try
            {
                DorvoRixBluetooth._startScan(true);
                m_bIsScanning = true;
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Does nothing before initialisation; otherwise the scanning flag is cleared once the
        /// native stop succeeds.
        /// </summary>
        public void StopScan()
        {
            if (!m_bInitialized)
            {
                return;
            }

            try
            {
                DorvoRixBluetooth._stopScan();
                m_bIsScanning = false;
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Stops an active scan first and then asks the plugin to connect to the named device. The
        /// outcome arrives later through OnConnectionStateChanged, not from this call.
        /// </summary>
        public void Connect(string name)
        {
            if (!m_bInitialized)
            {
                return;
            }

            if (m_bIsScanning)
            {
                try
                {
                    DorvoRixBluetooth._stopScan();
                    m_bIsScanning = false;
                }
                catch (Exception exc)
                {
                    UnityEngine.Debug.LogException(exc);
                }
            }

            try
            {
                DorvoRixBluetooth._connect(name, name.Length);
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Only sends the request; flags and coroutines are reset when the plugin later reports
        /// DISCONNECTING or DISCONNECTED.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                DorvoRixBluetooth._disconnect();
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Builds the detect frame: byte 0 is 0x81, byte 1 the transaction id and byte 2 the mode.
        /// Byte 3 is 0x11 when the firmware supports spin mode and advanced spin is on, otherwise
        /// 0x10. Any mode of 1 or more marks detection active, and mode 0 also cancels a pending
        /// DetectCheckCoroutine.
        /// </summary>
        public void Detect(int mode)
        {
            _cmd_msg_detect[0] = 0x80 + 0x01;
            _cmd_msg_detect[1] = (byte)(_tx_id++ & 0xFF);
            _cmd_msg_detect[2] = (byte)mode;

            // Without firmware info, byte 3 keeps whatever the reused buffer last held, which is 0
            // before the first version is read.
            if (m_FirmwareVersion != null)
            {
                _cmd_msg_detect[3] = (byte)(m_FirmwareVersion.UseSpinMode && m_bSpinAdvancedMode ? 0x10 + 0x01 : 0x10);
            }
            
            m_bIsDetecting = mode >= 1;
            SendCommand(_cmd_msg_detect);
            if (mode == 0 && m_DetectCheckCoroutine != null)
            {
                StopCoroutine(m_DetectCheckCoroutine);
                m_DetectCheckCoroutine = null;
            }
        }

        /// <summary>
        /// Byte 0 is 0x85. The angle is packed little-endian into bytes 3 to 6; for example, angle
        /// 300 (0x12C) gives 2C 01 00 00.
        /// </summary>
        public void SetStick(int confirm, int angle)
        {
            _cmd_msg_stick[0] = 0x80 + 0x05;
            _cmd_msg_stick[1] = (byte)(_tx_id++ & 0xFF);
            _cmd_msg_stick[2] = (byte)confirm;
            _cmd_msg_stick[3] = (byte)(angle & 0xFF);
            _cmd_msg_stick[4] = (byte)((angle >> 8) & 0xFF);
            _cmd_msg_stick[5] = (byte)((angle >> 16) & 0xFF);
            _cmd_msg_stick[6] = (byte)((angle >> 24) & 0xFF);
            SendCommand(_cmd_msg_stick);
        }

        /// <summary>
        /// Queues an OS-version request (0x92). The reply is handled as sub-type 0x10 in
        /// OnCharacteristicValueChanged, which stores it in m_FirmwareVersion.
        /// </summary>
        public void GetOSVersion()
        {
            _cmd_msg_osversion[0] = 0x80 + 0x12;
            _cmd_msg_osversion[1] = (byte)(_tx_id++ & 0xFF);
            SendCommand(_cmd_msg_osversion);
        }

        /// <summary>
        /// Reads in two passes. The first call passes a null buffer, and a positive return is taken
        /// as the needed length. The second call fills a buffer one byte larger, and a 0 byte is
        /// written right after the bytes it returned. The result is the second call's count; if the
        /// first call's value was not positive, that value is returned and no buffer is allocated.
        /// </summary>
        public int Read(string uuid, out byte[] data)
        {
            data = null;
            int length = 0;
            int ret = DorvoRixBluetooth._read(uuid, uuid.Length, ref data, ref length);

            if (ret > 0)
            {
                length = ret;
                data = new byte[length + 1];    // 1 for end of string '\0'
                ret = DorvoRixBluetooth._read(uuid, uuid.Length, ref data, ref length);
                data[ret] = (byte)'\0';
            }
            return ret;
        }

        /// <summary>
        /// Reads a fixed characteristic and decodes only the returned bytes, leaving out the
        /// terminator that Read appended, using the platform default encoding. A length that is not
        /// positive gives an empty string.
        /// </summary>
        public string GetDeviceUuid()
        {
            int length = Read("86602001-6b7e-439a-bdd1-489a3213e9bb", out byte[] value);
            if (length > 0)
            {
                byte[] buffer = new byte[length];
                Array.Copy(value, buffer, length);
                return System.Text.Encoding.Default.GetString(buffer);
            }
            return string.Empty;
        }
        
        /// <summary>
        /// The frame stores number, then selection, then handedness, which is not the parameter
        /// order. Unless a check is already pending, this also starts a one-shot check that turns
        /// detection on 3 seconds later if nothing else has.
        /// </summary>
        public void SetClub(int handed, int club_sel, int club_num)
        {
            _cmd_msg_club[0] = 0x80 + 0x02;
            _cmd_msg_club[1] = (byte)(_tx_id++ & 0xFF);
            _cmd_msg_club[2] = (byte)club_num;
            _cmd_msg_club[3] = (byte)club_sel;
            _cmd_msg_club[4] = (byte)handed;
            SendCommand(_cmd_msg_club);

            if (m_DetectCheckCoroutine == null)
            {
                m_DetectCheckCoroutine = StartCoroutine(DetectCheckCoroutine());
            }
        }

        /// <summary>
        /// Clears its own handle at the end so SetClub can schedule another check; Detect(0) and a
        /// disconnect also set the handle to null when they stop it.
        /// </summary>
        IEnumerator DetectCheckCoroutine()
        {
            yield return new UnityEngine.WaitForSeconds(3.0f);

            if (!m_bIsDetecting)
            {
                Detect(1);
            }

            m_DetectCheckCoroutine = null;
        }

        /// <summary>
        /// Requests club data (0x87). It is sent right after each shot, and the reply arrives as
        /// sub-type 0x07.
        /// </summary>
        void GetClubData()
        {
            _cmd_msg_getclub[0] = 0x80 + 0x07;
            _cmd_msg_getclub[1] = (byte)(_tx_id++ & 0xFF);
            SendCommand(_cmd_msg_getclub);
        }
        #endregion

        #region SendData To BLE
        /// <summary>
        /// Clones the frame because the caller's buffer is reused by the next command. Frames
        /// queued before a connection are sent once the drain coroutine starts, unless a
        /// DISCONNECTED event clears them first.
        /// </summary>
        void SendCommand(byte[] cmd)
        {
            m_Queue.Enqueue((byte[])cmd.Clone());
        }
        #endregion

        #region Connection Event Handler
		/// <summary>
		/// Posts its work to UnityMainThreadDispatcher so that handlers run on Unity's main thread.
		/// </summary>
		private void OnScanResult(string addr, int addrLength, string name, int nameLength, string manufacturerData, int manufacturerDataLength, int rssi)
		{
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                if (m_Handlers != null)
                {
                    // A device counts as Omni only when its manufacturer data contains the fixed
                    // marker string; missing or other data means Home.
                    LaunchMonitorType launchMonitorType = (manufacturerDataLength > 0 && manufacturerData.Contains("3033303041")) ? LaunchMonitorType.Omni : LaunchMonitorType.Home;
                    for (int i = 0; i < m_Handlers.Count; ++i)
                    {
                        m_Handlers[i].OnScanResult(launchMonitorType, addr, addrLength, name, nameLength, rssi);
                    }
                }
            });
		}

        /// <summary>
        /// CONNECTED notifies handlers, runs service discovery on a background Task, and starts the
        /// send-queue and firmware-version coroutines; IsConnected becomes true only later, once
        /// the version has been read. DISCONNECTED stops every coroutine, including the status poll
        /// and the detect check, empties the queue and resets the firmware info before notifying
        /// handlers. DISCONNECTING only clears the flag, which ends HomeGolfMain's loop on its next
        /// pass. CONNECTING is logged and otherwise ignored.
        /// </summary>
        void OnConnectionStateChanged(int state)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                UnityEngine.Debug.Log(string.Format("OnConnectionStateChanged:: {0}", (ConnectionStatus)state));
                switch (state)
                {
                case (int)ConnectionStatus.CONNECTED:
                    if (m_Handlers != null)
                    {
                        for (int i = 0; i < m_Handlers.Count; ++i)
                        {
                            m_Handlers[i].OnBluetoothConnected();
                        }
                    }
                    new Task(() => DorvoRixBluetooth._discoverServices()).Start();
                    StartCoroutine(HandleMessageQueue());

                    StartCoroutine(GetFirmwareVersionCoroutine());
                    break;
                case (int)ConnectionStatus.DISCONNECTED:
                    m_bIsConnected = false;
                    StopAllCoroutines();
                    m_DetectCheckCoroutine = null;
                    m_Queue.Clear();
                    if (m_FirmwareVersion != null)
                        m_FirmwareVersion.Reset();

                    if (m_Handlers != null)
                    {
                        for (int i = 0; i < m_Handlers.Count; ++i)
                        {
                            m_Handlers[i].OnBluetoothDisconnected();
                        }
                    }
                    break;
                case (int)ConnectionStatus.DISCONNECTING:
                    m_bIsConnected = false;
                    break;
                }
            });
        }

        /// <summary>
        /// The value arrives as a hex string and is decoded to bytes; only notifications from one
        /// fixed characteristic UUID are parsed, with or without braces and in any case. Byte 0
        /// selects the frame type: 0x91 is battery, 0x11 carries a sub-type in payload byte 0, and
        /// other types are ignored. message is data without byte 0, so each message offset is one
        /// less than the matching data offset.
        /// </summary>
        void OnCharacteristicValueChanged(string uuid, int uuidLength, string value, int valueLength)
        {
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                // The duplicate check runs before the UUID check, so an identical payload on any
                // characteristic suppresses the next one.
                if (value.Equals(_previousMessage))
                    return;

                _previousMessage = value;
                byte[] data = HexStringToByteArray(value);
                if ((string.Equals(uuid, "86602102-6b7e-439a-bdd1-489a3213e9bb", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(uuid, "{86602102-6b7e-439a-bdd1-489a3213e9bb}", StringComparison.OrdinalIgnoreCase)) &&
                    data.Length > 0)
                {
                    byte[] message = new byte[data.Length - 1];
                    Buffer.BlockCopy(data, 1, message, 0, data.Length - 1);
                    byte score, flags;
                    switch (data[0])
                    {
                        // Payload byte 0 is the level, and the optional byte 1 is the charging
                        // status, which defaults to 0 when absent.
                        case 0x91:    // Battery
                            flags = 0;
                            score = message[0];
                            if (message.Length >= 2)
                            {
                                flags = message[1];
                            }
                            UnityEngine.Debug.Log(string.Format("Battery::level:{0}, chargingStatus:{1}", score, flags));

                            if (m_Handlers != null)
                            {
                                for (int i = 0; i < m_Handlers.Count; ++i)
                                {
                                    m_Handlers[i].OnBatteryLevel(score, flags);
                                }
                            }
                            break;
                        case 0x11:
                            switch (message[0])
                            {
                                case 0x01:    // Ready Data
                                    int state = 0;
                                    int bfind = 0;
                                    float x = 0, y = 0, z = 0;
                                    // A value of 100 in payload byte 2 leaves state, bfind and the
                                    // coordinates at 0. Otherwise the coordinates are Int32
                                    // hundredths, so 1234 becomes 12.34. Only bfind and state
                                    // reach the handlers.
                                    if (message[2] != 100)
                                    {
                                        state = message[2];
                                        bfind = message[3];
                                        x = BitConverter.ToInt32(message, 4) / 100.0f;
                                        y = BitConverter.ToInt32(message, 8) / 100.0f;
                                        z = BitConverter.ToInt32(message, 12) / 100.0f;
                                    }
                                    UnityEngine.Debug.Log(string.Format("ReadyData:: state:{0}, bfind:{1}, x:{2}, y:{3}, z:{4}", state, bfind, x, y, z));
                                    if (m_Handlers == null)
                                        break;
                                    for (int i = 0; i < m_Handlers.Count; ++i)
                                    {
                                        m_Handlers[i].OnReadyData(bfind, state);
                                    }
                                    break;
                                case 0x02:    // Shot Data
                                    UnityEngine.Debug.Log("\n-------------------------------------------------------------------------------------------------" + DateTime.Now.ToString("ss.fff"));
                                    // Firmware reporting UseValidFlag sends a validity bit for
                                    // each value in payload byte 1; for older firmware every flag
                                    // is set true. In both cases detection is marked off and club
                                    // data is requested for the same shot.
                                    if (m_FirmwareVersion.UseValidFlag)
                                        HandleShotDataMessageNew(message);
                                    else
                                        HandleShotDataMessageOld(message);

                                    GetClubData();
                                    m_bIsDetecting = false;
                                    break;
                                case 0x03:    // Device state
                                    int sel;
                                    int num;
                                    int handed;
                                    int sensor;
                                    int status = message[2];
                                    // Club selection, number, handedness and sensor are read and
                                    // forwarded only when the firmware reports UseClubState;
                                    // otherwise only the status is logged.
                                    if (m_FirmwareVersion.UseClubState)
                                    {
                                        sel = message[4];
                                        num = message[5];
                                        handed = message[6];
                                        sensor = message[7];
                                        UnityEngine.Debug.Log(string.Format("Get Status:: status:{0}, sel:{1}, num:{2}, handed:{3}, sensor:{4}", status, sel, num, handed, sensor));

                                        if (m_Handlers != null)
                                        {
                                            for (int i = 0; i < m_Handlers.Count; ++i)
                                            {
                                                m_Handlers[i].OnDeviceState(status, sel, num, handed, sensor);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        UnityEngine.Debug.Log(string.Format("Get Status:: status:{0}", status));
                                    }

                                    // While detecting, two consecutive reports with status below 3
                                    // re-send Detect(1). The first report raises the count to 1,
                                    // and the second raises it to 2, which resets it and re-arms
                                    // detection. With the 4-second status poll this takes two
                                    // polls, and any other report resets the count.
                                    if (m_bIsDetecting && status < 3)
                                    {
                                        _unmatchedStateCount++;
                                        if (_unmatchedStateCount > 1)
                                        {
                                            _unmatchedStateCount = 0;
                                            Detect(1);
                                        }
                                    }
                                    else
                                    {
                                        _unmatchedStateCount = 0;
                                    }
                                    break;
                                // Byte 2 is the status; the angle and the three force components
                                // are Int32 hundredths at payload offsets 4, 8, 12 and 16.
                                case 0x04:    // Stick data
                                    int status1 = message[2];
                                    float angle = BitConverter.ToInt32(message, 4) / 100.0f;
                                    float fx = BitConverter.ToInt32(message, 8) / 100.0f;
                                    float fy = BitConverter.ToInt32(message, 12) / 100.0f;
                                    float fz = BitConverter.ToInt32(message, 16) / 100.0f;
                                    UnityEngine.Debug.Log(string.Format("Get Stick data:: status:{0}, angle:{1},  x:{2}, y:{3}, z:{4}", status1, angle, fx, fy, fz));
                                    if (m_Handlers == null)
                                        break;
                                    for (int i = 0; i < m_Handlers.Count; ++i)
                                    {
                                        m_Handlers[i].OnStickData(status1, angle, fx, fy, fz);
                                    }
                                    break;
                                // Each value is an Int16 in hundredths, and short.MinValue means
                                // no value and becomes 0. Payloads shorter than 18 bytes carry
                                // only the first four values; the rest become 0, and the last two
                                // flags passed to handlers report whether they were present.
                                case 0x07:    // Club data
                                    float x1, y1, z1;
                                    float x2, y2, z2, x3, y3;
                                    short s;
                                    s = BitConverter.ToInt16(message, 2);
                                    x1 = (s == short.MinValue) ? 0 : s / 100.0f;
                                    s = BitConverter.ToInt16(message, 4);
                                    y1 = (s == short.MinValue) ? 0 : s / 100.0f;
                                    s = BitConverter.ToInt16(message, 6);
                                    z1 = (s == short.MinValue) ? 0 : s / 100.0f;
                                    s = BitConverter.ToInt16(message, 8);
                                    x2 = (s == short.MinValue) ? 0 : s / 100.0f;
                                    if (message.Length >= 18)
                                    {
                                        s = BitConverter.ToInt16(message, 10);
                                        y2 = (s == short.MinValue) ? 0 : s / 100.0f;
                                        s = BitConverter.ToInt16(message, 12);
                                        z2 = (s == short.MinValue) ? 0 : s / 100.0f;
                                        s = BitConverter.ToInt16(message, 14);
                                        x3 = (s == short.MinValue) ? 0 : s / 100.0f;
                                        s = BitConverter.ToInt16(message, 16);
                                        y3 = (s == short.MinValue) ? 0 : s / 100.0f;
                                    }
                                    else
                                    {
                                        y2 = 0;
                                        z2 = 0;
                                        x3 = 0;
                                        y3 = 0;
                                    }

                                    if (m_Handlers != null)
                                    {
                                        for (int i = 0; i < m_Handlers.Count; ++i)
                                        {
                                            m_Handlers[i].OnClubData(x1, y1, z1, x2, y2, z2, x3, y3, true, true, true, true, false, false, message.Length >= 18, message.Length >= 18);
                                        }
                                    }
                                    break;
                                // Stores the version as major.minor, so bytes 2 and 5 give "2.5";
                                // GetFirmwareVersionCoroutine keeps polling until this fills OS.
                                case 0x10:
                                    // version os = integer;
                                    int major = message[2];
                                    int minor = message[3];
                                    string osVersion = string.Format("{0}.{1}", major, minor);
                                    m_FirmwareVersion.SetOSVersion(osVersion);
                                    break;
                            }
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Handles firmware without validity bits: it reads the same seven Int16 values as the new
        /// layout, but every flag is reported true. Ball speed, launch, direction and spin axis are
        /// hundredths, while spin, club head and club path are whole numbers; short.MinValue
        /// becomes 0. Parse errors, such as a short payload, are logged rather than thrown.
        /// </summary>
        private void HandleShotDataMessageOld(byte[] message)
        {
            try
            {
                bool vFlag = true;
                bool hFlag = true;
                bool cFlag = true;
                bool pFlag = true;
                bool dFlag = true;

                short s;
                float ballSpeed, launchAngle, directionAngle, spinSpeed, spinAxis, clubHead, clubPath;

                s = BitConverter.ToInt16(message, 2);
                ballSpeed = (s == short.MinValue) ? 0 : s / 100.0f;
                s = BitConverter.ToInt16(message, 4);
                launchAngle = (s == short.MinValue) ? 0 : s / 100.0f;
                s = BitConverter.ToInt16(message, 6);
                directionAngle = (s == short.MinValue) ? 0 : s / 100.0f;
                s = BitConverter.ToInt16(message, 8);
                spinSpeed = (s == short.MinValue) ? 0 : (float)s;
                s = BitConverter.ToInt16(message, 10);
                spinAxis = (s == short.MinValue) ? 0 : s / 100.0f;
                s = BitConverter.ToInt16(message, 12);
                clubHead = (s == short.MinValue) ? 0 : (float)s;
                s = BitConverter.ToInt16(message, 14);
                clubPath = (s == short.MinValue) ? 0 : (float)s;

                if (m_Handlers != null)
                {
                    for (int i = 0; i < m_Handlers.Count; ++i)
                    {
                        m_Handlers[i].OnShotData(
                            ballSpeed, launchAngle, directionAngle, spinSpeed, spinAxis, clubHead, clubPath,
                            vFlag, hFlag, cFlag, pFlag, dFlag);
                    }
                }
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.Log("OnShotDate parsing error :" + exc);
            }
        }

        /// <summary>
        /// Reads validity bits from payload byte 1: bits 0, 1, 2, 4 and 5 map to vFlag, hFlag,
        /// cFlag, pFlag and dFlag, and bit 3 is not read. For example, flags 0x17 sets v, h, c and
        /// p and clears d.
        /// </summary>
        private void HandleShotDataMessageNew(byte[] message)
        {
            try
            {
                bool vFlag = true;
                bool hFlag = true;
                bool cFlag = true;
                bool pFlag = true;
                bool dFlag = true;

                byte flags = message[1];
                vFlag = (flags & 0x01) != 0;
                hFlag = ((flags >> 1) & 0x01) != 0;
                cFlag = ((flags >> 2) & 0x01) != 0;
                pFlag = ((flags >> 4) & 0x01) != 0;
                dFlag = ((flags >> 5) & 0x01) != 0;

                short s;
                float ballSpeed, launchAngle, directionAngle, spinSpeed, spinAxis, clubHead, clubPath;

                s = BitConverter.ToInt16(message, 2);
                ballSpeed = (s == short.MinValue) ? 0 : s / 100.0f;
                s = BitConverter.ToInt16(message, 4);
                launchAngle = (s == short.MinValue) ? 0 : s / 100.0f;
                s = BitConverter.ToInt16(message, 6);
                directionAngle = (s == short.MinValue) ? 0 : s / 100.0f;
                s = BitConverter.ToInt16(message, 8);
                spinSpeed = (s == short.MinValue) ? 0 : (float)s;
                s = BitConverter.ToInt16(message, 10);
                spinAxis = (s == short.MinValue) ? 0 : s / 100.0f;
                s = BitConverter.ToInt16(message, 12);
                clubHead = (s == short.MinValue) ? 0 : (float)s;
                s = BitConverter.ToInt16(message, 14);
                clubPath = (s == short.MinValue) ? 0 : (float)s;

                if (m_Handlers != null)
                {
                    for (int i = 0; i < m_Handlers.Count; ++i)
                    {
                        m_Handlers[i].OnShotData(
                            ballSpeed, launchAngle, directionAngle, spinSpeed, spinAxis, clubHead, clubPath,
                            vFlag, hFlag, cFlag, pFlag, dFlag);
                    }
                }
            }
            catch (Exception exc)
            {
                UnityEngine.Debug.Log("OnShotDate parsing error :" + exc);
            }
        }

        /// <summary>
        /// Takes every even index and parses the two hex digits there, so "0A1F" gives {0x0A, 0x1F}
        /// and an empty string gives an empty array. An odd-length string makes the last Substring
        /// throw.
        /// </summary>
        private byte[] HexStringToByteArray(string s)
        {
            return Enumerable.Range(0, s.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(s.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// Polls the version characteristic once a second until Read returns a buffer, then parses
        /// it as a flat JSON map of strings; FirmwareVersion is built only when both the mmi and lm
        /// keys exist. Firmware with club-state support is then asked for its OS version every
        /// second until one arrives, and other firmware is given 1.0. Only after that is the
        /// connector marked connected and the status poll started, once per connection.
        /// </summary>
        IEnumerator GetFirmwareVersionCoroutine()
        {
            UnityEngine.WaitForSeconds sec = new UnityEngine.WaitForSeconds(1.0f);
            byte[] value = null;
            do
            {
                yield return sec;
                Read("86602003-6b7e-439a-bdd1-489a3213e9bb", out value);
            } while (value==null);

            Dictionary<string, string> jsondata = JsonConvert.DeserializeObject<Dictionary<string, string>>(System.Text.Encoding.Default.GetString(value));
            if (jsondata.ContainsKey("mmi") && jsondata.ContainsKey("lm"))
            {
                m_FirmwareVersion = new FirmwareVersion(jsondata["mmi"], jsondata["lm"]);
            }

            if (m_FirmwareVersion.UseClubState)
            {
                do
                {
                    yield return sec;
                    GetOSVersion();
                } while (string.IsNullOrEmpty(m_FirmwareVersion.OS));
            }
            else
            {
                m_FirmwareVersion.SetOSVersion("1.0");
            }
            UnityEngine.Debug.Log(m_FirmwareVersion.ToString());
            if (!m_bIsConnected)
            {
                m_bIsConnected = true;
                StartCoroutine(HomeGolfMain());
            }
        }

        /// <summary>
        /// Waits 4 seconds, then queues a status request (0x83) every 4 seconds while connected;
        /// the replies return as sub-type 0x03 and feed the re-detect count.
        /// </summary>
        IEnumerator HomeGolfMain()
        {
            UnityEngine.WaitForSeconds period = new UnityEngine.WaitForSeconds(4.0f);
            yield return period;
            while (m_bIsConnected)
            {
                try
                {
                    _cmd_msg_status[0] = 0x80 + 0x03;
                    _cmd_msg_status[1] = (byte)(_tx_id++ & 0xFF);
                    SendCommand(_cmd_msg_status);
                }
                catch { }
                yield return period;
            }
        }
        #endregion
    }
}
