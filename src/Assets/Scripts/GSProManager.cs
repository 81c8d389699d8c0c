/*
 * Bridges a Bluetooth launch monitor, reached through SQGConnector, and the GSPro simulator,
 * reached through GSProConnector, and drives the Unity panel that shows both links. The class
 * registers itself as a handler on both connectors in Awake, so device callbacks (scan results,
 * ready state, shot and club data, battery) and GSPro callbacks (player info, ready and round-end
 * signals, responses, TCP state) all arrive here. Ready and club data reuse the single m_ShotData
 * object built in Awake, while ball data goes out through a fresh GSProShotMessage that retries
 * until acknowledged. Club choice flows from GSPro player info through m_ClubDic into SetClub on
 * the device, and the swing-stick setters rewrite the selected club code in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velsalio.Models;
using Velsalio.Services;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GSProManager : MonoBehaviour, IGSProMessageHandler, IDorvoRixBLEMessageHandler, ISwingStickOptionSetter
{
    [Header("Scan Button")]
    [SerializeField]
    private Button scanButton;
    [SerializeField]
    private TMP_Text scanButtonText;

    [Space]
    [Header("Bluetooth List Dropdown")]
    [SerializeField]
    private TMP_Dropdown dropdown;

    [Space]
    [Header("Bluetooth Connect Button")]
    [SerializeField]
    private Button bleConnectButton;
    [SerializeField]
    private TMP_Text bleConnectButtonText;

    [Space]
    [Header("Bluetooth Connection State Circle")]
    [SerializeField]
    private Image bleCircle;

    [Space]
    [Header("SQG Device Info")]
    [SerializeField]
    private TMP_Text batteryText;
    [SerializeField]
    private Image batteryImage;
    [SerializeField]
    private Image batteryCoverImage;
    [SerializeField]
    private Sprite originSprite;
    [SerializeField]
    private Sprite charginSprite;
    [SerializeField]
    private TMP_Text handedText;
    [SerializeField]
    private Button detectButton;

    [Space]
    [Header("GSPro Connect Button")]
    [SerializeField]
    private Button gsproConnectButton;
    [SerializeField]
    private TMP_Text gsproConnectButtonText;

    [Space]
    [Header("GSPro Connection State Circle")]
    [SerializeField]
    private Image gsproCircle;

    [Space]
    [Header("Console log")]
    [SerializeField]
    private LogConsole logger;

    [Space]
    [SerializeField]
    private GSProConnector m_GSProConnector;
    [SerializeField]
    private SQGConnector m_SQGConnector;

    [Space]
    [Header("Audio")]
    [SerializeField]
    private AudioPlayer audioPlayer;

    /// <summary>
    /// Maps each scanned device name to its launch monitor type; a repeated name overwrites the
    /// earlier entry, and the map is cleared at the start of each new scan.
    /// </summary>
    private readonly Dictionary<string, SQGConnector.LaunchMonitorType> m_ScanResults
        = new Dictionary<string, SQGConnector.LaunchMonitorType>();

    /// <summary>
    /// Shared outgoing message: the ready, club and resend paths each change its options and send
    /// the same object, so flags left by one path stay until the next path overwrites them.
    /// </summary>
    private GSPro.ShotData m_ShotData;

    /// <summary>
    /// Starts at 1 and is pre-incremented in OnShotData, so the first shot sent carries number 2.
    /// </summary>
    private int m_ShotNumber = 1;

    /// <summary>
    /// Set once the ready sound has played, so repeated ready reports within one shot stay silent;
    /// cleared on state 0, after a shot, or when the low-club-code path sees state 1.
    /// </summary>
    private bool m_HasPlayedReadyEffect = false;
    /// <summary>
    /// Set only by a 200 reply to "Ball Data received" and cleared by each new shot; while false,
    /// any response code of 500 or above makes OnResponseMessage resend m_ShotData.
    /// </summary>
    private bool m_IsSendingShotDataSuccess = false;

    /// <summary>
    /// These flags choose virtualSel over realSel when a club is picked: DRIR applies to every
    /// non-putter club, PT only to the putter.
    /// </summary>
    private bool m_IsSwingStickDRIR = false;
    private bool m_IsSwingStickPT = false;

    /// <summary>
    /// -1 marks that no club has been set on the device yet; these three track the club settings
    /// last applied or loaded and are reset on Bluetooth disconnect.
    /// </summary>
    private int m_Handed = -1;
    private int m_ClubNum = -1;
    private int m_ClubSel = -1;
    private ClubInfo m_CurrentClub = null;

    /// <summary>
    /// Metres per second to miles per hour, e.g. a 50 m/s ball speed is sent as about 111.8 mph.
    /// </summary>
    private readonly float k_ms2mph = 2.23694f;

    Coroutine bleScanTimeCouroutine;

    /// <summary>
    /// Keyed by the club code GSPro sends in player.Club; codes missing from this table are ignored
    /// by OnPlayerInfoMessage.
    /// </summary>
    private readonly Dictionary<string, ClubInfo> m_ClubDic = new Dictionary<string, ClubInfo>
    {
        {"DR", new ClubInfo(ClubInfo.ClubType.driver,   0x04, 0x02, 0x01, 20)},
        
        {"W2", new ClubInfo(ClubInfo.ClubType.wood3,    0x05, 0x01, 0x02, 10)},
        {"W3", new ClubInfo(ClubInfo.ClubType.wood3,    0x05, 0x01, 0x03, 10)},
        {"W4", new ClubInfo(ClubInfo.ClubType.wood5,    0x05, 0x01, 0x04, 10)},
        {"W5", new ClubInfo(ClubInfo.ClubType.wood5,    0x05, 0x01, 0x05, 10)},
        {"W6", new ClubInfo(ClubInfo.ClubType.wood7,    0x05, 0x01, 0x06, 10)},
        {"W7", new ClubInfo(ClubInfo.ClubType.wood7,    0x05, 0x01, 0x07, 10)},
        
        {"H2", new ClubInfo(ClubInfo.ClubType.wood3,    0x05, 0x01, 0x0C, 10)},
        {"H3", new ClubInfo(ClubInfo.ClubType.wood3,    0x05, 0x01, 0x0D, 10)},
        {"H4", new ClubInfo(ClubInfo.ClubType.wood5,    0x05, 0x01, 0x0E, 10)},
        {"H5", new ClubInfo(ClubInfo.ClubType.wood5,    0x05, 0x01, 0x0F, 10)},
        {"H6", new ClubInfo(ClubInfo.ClubType.wood7,    0x05, 0x01, 0x10, 10)},
        {"H7", new ClubInfo(ClubInfo.ClubType.wood7,    0x05, 0x01, 0x11, 10)},
       
        {"I2", new ClubInfo(ClubInfo.ClubType.iron4,    0x06, 0x00, 0x02, 13.375f)},
        {"I3", new ClubInfo(ClubInfo.ClubType.iron4,    0x06, 0x00, 0x03, 13.6875f)},
        {"I4", new ClubInfo(ClubInfo.ClubType.iron4,    0x06, 0x00, 0x04, 14f)},
        {"I5", new ClubInfo(ClubInfo.ClubType.iron5,    0x06, 0x00, 0x05, 14.3125f)},
        {"I6", new ClubInfo(ClubInfo.ClubType.iron6,    0x06, 0x00, 0x06, 14.625f)},
        {"I7", new ClubInfo(ClubInfo.ClubType.iron7,    0x06, 0x00, 0x07, 14.9375f)},
        {"I8", new ClubInfo(ClubInfo.ClubType.iron8,    0x06, 0x00, 0x08, 15.25f)},
        {"I9", new ClubInfo(ClubInfo.ClubType.iron9,    0x06, 0x00, 0x09, 15.5625f)},
        
        {"PW", new ClubInfo(ClubInfo.ClubType.P_Wedge,  0x06, 0x00, 0x0A, 15.875f)},
        {"GW", new ClubInfo(ClubInfo.ClubType.A_Wedge,  0x06, 0x00, 0x0B, 16.1875f)},
        {"SW", new ClubInfo(ClubInfo.ClubType.S_Wedge,  0x06, 0x00, 0x0C, 16.5f)},
        {"LW", new ClubInfo(ClubInfo.ClubType.S_Wedge,  0x06, 0x00, 0x11, 16.8125f)},
        
        {"PT", new ClubInfo(ClubInfo.ClubType.putter,   0x07, 0x03, 0x01, 0f)},
    };

    /// <summary>
    /// Set from the scan results when a connect starts, before the connection is known to succeed.
    /// </summary>
    public SQGConnector.LaunchMonitorType ConnectedLaunchMonitorType { get; private set; }

    private void Awake()
    {
        ResolutionScaler.SetResolution(1086, 520);

        if (m_GSProConnector != null)
        {
            m_GSProConnector.AddHandler(this);
        }

        if (m_SQGConnector != null)
        {
            m_SQGConnector.Init();
            m_SQGConnector.AddHandler(this);
        }

        // The template is built once with the connector's device ID, units and API version, and
        // its ball, club and option objects are created here so later handlers can fill them.
        m_ShotData = new GSPro.ShotData
        {
            DeviceID = m_GSProConnector.k_DeviceID,
            Units = m_GSProConnector.k_Units,
            APIversion = m_GSProConnector.k_APIversion,
        };
        m_ShotData.ShotNumber = m_ShotNumber;

        m_ShotData.BallData = new GSPro.BallData();
        m_ShotData.ClubData = new GSPro.ClubData();
        m_ShotData.ShotDataOptions = new GSPro.ShotDataOptions();

        scanButton.onClick.AddListener(BTScanButton_Click);
        bleConnectButton.onClick.AddListener(BTConnectButton_Click);
        gsproConnectButton.onClick.AddListener(GSProConnectButton_Click);
    }

    private void Start()
    {
        // Tries the GSPro connection as soon as the scene starts; the button stays available as a
        // manual retry and is hidden while connected.
        GSProConnectButton_Click();
    }

    private void OnDestroy()
    {
        if (m_GSProConnector != null && this != null)
        {
            m_GSProConnector.RemoveHandler(this);
        }

        if (m_SQGConnector != null && this != null)
        {
            m_SQGConnector.RemoveHandler(this);
            // Leaving the scene also drops the Bluetooth link.
            m_SQGConnector.Disconnect();
        }
    }

    private void OnApplicationQuit()
    {
        if (m_GSProConnector != null && m_GSProConnector.IsConnected)
        {
            // Blocks quitting until the connector reports the socket closed, then waits a further
            // 3 seconds before returning.
            SocketManager.Disconnect();

            Task.Run(async () =>
            {
                do
                {
                } while (m_GSProConnector.IsConnected);

                await Task.Delay(3000);
            }).Wait();
        }
    }

    public void OnBluetoothConnected()
    {
        StartCoroutine(OnBluetoothConnectedCoroutine());
    }

    /// <summary>
    /// Polls once per frame for up to about 10 seconds of game time, then waits one more second
    /// before judging the result. A link that comes up after 3 s leaves time ≈ 3 and takes the
    /// success branch. A link that comes up during the extra second also counts as success.
    /// </summary>
    IEnumerator OnBluetoothConnectedCoroutine()
    {
        float time = 0;
        while (time <= 10 && m_SQGConnector.IsConnected == false)
        {
            time += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(1);


        if (time > 10 && m_SQGConnector.IsConnected == false)
        {
            m_SQGConnector.Disconnect();
            bleConnectButtonText.text = "Disconnecting";
            logger.UpdateConsoleLog("Failed connecting bluetooth, Please try again in a moment.");
            Debug.Log("===========Bluetooth Connect Faield=============");

            UpdateBTConnectButtonState(false);
        }
        else
        {
            UpdateBTCircleColor(true);
            UpdateBTConnectButtonState(true);
            logger.UpdateConsoleLog("Connected bluetooth");
            Debug.Log("===========Bluetooth Connected=============");

            if (m_GSProConnector.IsConnected)
            {
                yield return new WaitForSeconds(1);

                // With GSPro already connected, sends an all-zero, all-invalid shot once the
                // device link is up; OnTCPCOnnectionStateChanged does the same when GSPro connects
                // second.
                OnShotData(0, 0, 0, 0, 0, 0, 0, false, false, false, false, false);
            }
        }
    }

    public void OnBluetoothDisconnected()
    {
        // Stops any pending connect-check or scan-timeout coroutine, so it cannot overwrite the
        // disconnected UI afterwards.
        StopAllCoroutines();
        Debug.Log("===========Bluetooth Disconnected=============");
        UpdateBTCircleColor(false);
        UpdateBTConnectButtonState(false);
        logger.UpdateConsoleLog("Disconnected bluetooth");

        UpdateBatteryText(false, 0, 0);

        // Resetting these forces the next player info to call SetClub again after a reconnect.
        m_ClubNum = -1;
        m_ClubSel = -1;
        m_Handed = -1;

        m_CurrentClub = null;
    }

    public void OnScanResult(SQGConnector.LaunchMonitorType type, string addr, int addrLength, string name, int nameLength, int rssi)
    {
        // A later result with the same name replaces the stored type but does not add a second
        // dropdown entry.
        m_ScanResults[name] = type;
        UpdateBTItemDropdown(name);

        // Any result cancels the 10-second empty-scan timeout.
        if (bleScanTimeCouroutine != null)
        {
            StopCoroutine(bleScanTimeCouroutine);
        }
    }

    /// <summary>
    /// Reports device readiness to GSPro without ball or club data. Which state counts as ready
    /// depends on the selected club code: above 0x03 ready means state 1; otherwise it means state
    /// 2, and in that path state 1 re-arms the sound. State 0 always clears readiness. Example:
    /// club code 0x06 with state 1 plays the sound once and sends LaunchMonitorIsReady true; club
    /// code 0x01 with state 1 sends false.
    /// </summary>
    public void OnReadyData(int bfind, int state)
    {
        bool isReady = false;
        if (m_ClubSel > 0x03)
        {
            if (state == 1)
            {
                if (!m_HasPlayedReadyEffect)
                {
                    m_HasPlayedReadyEffect = true;
                    audioPlayer.PlayReadySound();
                }
            }

            isReady = state == 1;
        }
        else
        {
            if (state == 1)
            {
                if (m_HasPlayedReadyEffect)
                {
                    m_HasPlayedReadyEffect = false;
                }
            }
            else if (state == 2)
            {
                if (!m_HasPlayedReadyEffect)
                {
                    m_HasPlayedReadyEffect = true;
                    audioPlayer.PlayReadySound();
                }
            }

            isReady = state == 2;
        }

        if (state == 0)
        {
            m_HasPlayedReadyEffect = false;
            isReady = false;
        }

        if (m_ShotData.ShotDataOptions != null)
        {
            m_ShotData.ShotDataOptions.ContainsBallData = false;
            m_ShotData.ShotDataOptions.ContainsClubData = false;

            m_ShotData.ShotDataOptions.LaunchMonitorIsReady = isReady;
            // Only a bfind of 1 is reported as a detected ball.
            m_ShotData.ShotDataOptions.LaunchMonitorBallDetected = bfind == 1;
            m_ShotData.ShotDataOptions.IsHeartBeat = false;
        }

        m_GSProConnector.SendMessage(m_ShotData);
    }

    /// <summary>
    /// Converts a device shot to GSPro values and sends it through a new GSProShotMessage, which
    /// retries on its own until a 200 reply arrives. Each invalid field is sent as 0, while the two
    /// angles pass through unchecked. Spin axis and side spin are negated, e.g. a saxis of 4 is
    /// sent as -4.
    /// </summary>
    public void OnShotData(float speed, float angle, float dir,
        float srate, float saxis, float sback, float sside,
        bool isValidSpeed, bool isValidSpinRate, bool isValidSpinAxis, bool isValidBackSpin, bool isValidSideSpin)
    {
        m_ShotData.ShotNumber = ++m_ShotNumber;
        // A new BallData object is created for each shot, so the one handed to GSProShotMessage is
        // not changed by the next shot.
        m_ShotData.BallData = new GSPro.BallData();
        m_ShotData.BallData.Speed = isValidSpeed ? speed * k_ms2mph : 0f;
        m_ShotData.BallData.VLA = angle;
        m_ShotData.BallData.HLA = dir;

        m_ShotData.BallData.TotalSpin = isValidSpinRate ? srate : 0f;
        m_ShotData.BallData.SpinAxis = isValidSpinAxis ? -1 * saxis : 0f;
        m_ShotData.BallData.BackSpin = isValidBackSpin ? sback : 0f;
        m_ShotData.BallData.SideSpin = isValidSideSpin ? -1 * sside : 0f;

        if (m_ShotData.ShotDataOptions != null)
        {
            m_ShotData.ShotDataOptions.ContainsBallData = true;
            m_ShotData.ShotDataOptions.ContainsClubData = false;
            m_ShotData.ShotDataOptions.IsHeartBeat = true;
        }

        Debug.Log(string.Format("OnShotData[{0}]::{1}, {2}, {3}, {4}, {5}, {6}, {7}", m_ShotData.ShotNumber, speed, angle, dir, srate, saxis, sback, sside));
        new GSProShotMessage(m_GSProConnector, m_ShotData.BallData, m_ShotData.ShotNumber).Send();

        // Re-arms the ready sound and clears the acknowledgement flag, so an error code of 500 or
        // above arriving before a "Ball Data received" 200 reply makes OnResponseMessage resend
        // this ball data.
        m_HasPlayedReadyEffect = false;
        m_IsSendingShotDataSuccess = false;
    }

    /// <summary>
    /// Sends club data on the shared template. Club speed is converted to mph and zeroed when
    /// invalid. Vertical impact gets the current club's offset added, and is 0 when invalid or when
    /// no club is set yet. The other fields pass through regardless of their valid flags. The shot
    /// number is not advanced, so club data goes out under the number of the last ball shot.
    /// </summary>
    public void OnClubData(float path, float faceAngle, float attackAngle, float dynamicLoft, float impactHorizontal, float impactVertical, float clubSpeed, float smashFactor, bool isValidPath, bool isValidFaceAngle, bool isValidAttackAngle, bool isValidDynamicLoft, bool isValidImplactHorizontal, bool isValidImpactVertical, bool isValidClubSpeed, bool isValidSamashFactor)
    {
        if (m_ShotData.ClubData != null)
        {
            m_ShotData.ClubData.Path = path;
            m_ShotData.ClubData.FaceToTarget = faceAngle;
            m_ShotData.ClubData.AngleOfAttack = attackAngle;
            m_ShotData.ClubData.Loft = dynamicLoft;
            m_ShotData.ClubData.Speed = isValidClubSpeed ? clubSpeed * k_ms2mph : 0f;
            m_ShotData.ClubData.HorizontalFaceImpact = impactHorizontal;
            m_ShotData.ClubData.VerticalFaceImpact = (isValidImpactVertical && m_CurrentClub != null) ? impactVertical + m_CurrentClub.impactVerticalOffset : 0f;
        }

        if (m_ShotData.ShotDataOptions != null)
        {
            m_ShotData.ShotDataOptions.ContainsBallData = false;
            m_ShotData.ShotDataOptions.ContainsClubData = true;

            m_ShotData.ShotDataOptions.LaunchMonitorIsReady = false;
            m_ShotData.ShotDataOptions.LaunchMonitorBallDetected = false;

            m_ShotData.ShotDataOptions.IsHeartBeat = true;
        }

        Debug.Log(string.Format("OnClubData[{0}]::{1}, {2}, {3}, {4}, {5}", m_ShotData.ShotNumber, path, faceAngle, attackAngle, dynamicLoft, clubSpeed * k_ms2mph));
        m_GSProConnector.SendMessage(m_ShotData);
    }

    public void OnStickData(int status, float angle, float x, float y, float z)
    {
    }

    public void OnBatteryLevel(uint level, uint state)
    {
        // Widget visibility follows the live connection state rather than anything in the report.
        UpdateBatteryText(m_SQGConnector.IsConnected, level, state);
    }

    public void OnDeviceState(int state, int clubSel, int clubNum, int handed, int sensor)
    {
    }


    /// <summary>
    /// Turns GSPro player info into a device club setting. Any handed value other than "LH" counts
    /// as right-handed. Info with no club or a zero distance to target is ignored. The club entry
    /// supplies num and a selection code, the virtual one when the matching swing-stick flag is on.
    /// SetClub is called only when handed, num or selection differs from the stored values, so
    /// repeated identical info causes no device traffic.
    /// </summary>
    public void OnPlayerInfoMessage(GSPro.Player player)
    {
        Debug.Log(string.Format("OnPlayerInfoMessage:: {0}, {1}, {2}, {3}", player.Handed, player.Club, player.DistanceToTarget, player.Surface));

        int handed = player.Handed == "LH" ? (int)ClubHanded.LEFTHAND : (int)ClubHanded.RIGHTHAND;
        if (player.Club == null || player.DistanceToTarget == 0)
        {
            return;
        }

        if (m_ClubDic.TryGetValue(player.Club, out var clubInfo))
        {
            int clubSel;
            if (clubInfo.clubType == ClubInfo.ClubType.putter)
            {
                clubSel = m_IsSwingStickPT ? clubInfo.virtualSel : clubInfo.realSel;
            }
            else
            {
                clubSel = m_IsSwingStickDRIR ? clubInfo.virtualSel : clubInfo.realSel;
            }

            if (m_Handed != handed || m_ClubNum != clubInfo.num || m_ClubSel != clubSel)
            {
                m_SQGConnector.SetClub(handed, clubSel, clubInfo.num);
                m_Handed = handed;
                m_ClubNum = clubInfo.num;
                m_ClubSel = clubSel;
                m_CurrentClub = clubInfo;
            }
        }
    }

    /// <summary>
    /// Starts detection after a 1.5 second delay on a thread-pool task, but only if detection is
    /// not already running.
    /// </summary>
    public void OnReadySignal()
    {
        Debug.Log("OnReadySignal");
        if (!m_SQGConnector.IsDetecting)
        {
            Task.Run(async () =>
            {
                await Task.Delay(1500);
                m_SQGConnector.Detect(1);
            });
        }
    }

    /// <summary>
    /// Stops detection when a round ends, and does nothing if detection is already off.
    /// </summary>
    public void OnRoundEndedSignal()
    {
        Debug.Log("OnRoundEndedSignal");
        if (m_SQGConnector.IsDetecting)
        {
            m_SQGConnector.Detect(0);
        }
    }

    /// <summary>
    /// Updates the GSPro indicator and hides the connect button while connected. If the device link
    /// is already up when GSPro connects, a zero shot is sent, mirroring
    /// OnBluetoothConnectedCoroutine.
    /// </summary>
    public void OnTCPCOnnectionStateChanged(bool isConnected)
    {
        UpdateGSProCircleColor(isConnected);

        if (isConnected)
        {
            logger.UpdateConsoleLog("Connected GSPro");
            gsproConnectButton.gameObject.SetActive(false);

            if (m_SQGConnector.IsConnected)
            {
                OnShotData(0, 0, 0, 0, 0, 0, 0, false, false, false, false, false);
            }
        }
        else
        {
            logger.UpdateConsoleLog("Disconnected from GSPro");
            gsproConnectButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Handles GSPro replies for the shared template. Only a 200 reply whose message is exactly
    /// "Ball Data received" counts as acknowledgement. Any code of 500 or more before that resends
    /// m_ShotData as a ball-data message, carrying the BallData set by the last OnShotData.
    /// </summary>
    public void OnResponseMessage(int code, string message)
    {
        Debug.Log(string.Format("OnResponseMessage::{0}, {1}", code, message));

        if (message.Equals("Ball Data received"))
        {
            Debug.Log("\n-------------------------------------------------------------------------------------------------" + DateTime.Now.ToString("ss.fff"));

            if (code == 200)
            {
                // Setting the ready flag here keeps the ready sound from playing again until state
                // 0 or a new shot clears it.
                m_HasPlayedReadyEffect = true;
                m_IsSendingShotDataSuccess = true;
            }
        }

        if (code >= 500)
        {
            if(!m_IsSendingShotDataSuccess)
            {
                Debug.Log("Resend Shot Data");

                if (m_ShotData.ShotDataOptions != null)
                {
                    m_ShotData.ShotDataOptions.ContainsBallData = true;
                    m_ShotData.ShotDataOptions.ContainsClubData = false;

                    m_ShotData.ShotDataOptions.LaunchMonitorIsReady = false;
                    m_ShotData.ShotDataOptions.LaunchMonitorBallDetected = false;

                    m_ShotData.ShotDataOptions.IsHeartBeat = true;
                }

                m_GSProConnector.SendMessage(m_ShotData);
            }
        }
    }

    /// <summary>
    /// Toggles scanning. Starting clears the previous results and dropdown and starts a 10-second
    /// timeout; stopping also cancels that timeout.
    /// </summary>
    private void BTScanButton_Click()
    {
        if (m_SQGConnector.IsScanning)
        {
            m_SQGConnector.StopScan();
            logger.UpdateConsoleLog("Stop scan ...");

            UpdateBTScanButtonState(false);

            if (bleScanTimeCouroutine != null)
            {
                StopCoroutine(bleScanTimeCouroutine);
                bleScanTimeCouroutine = null;
            }
        }
        else
        {
            m_ScanResults.Clear();
            dropdown.options.Clear();

            m_SQGConnector.StartScan();
            logger.UpdateConsoleLog("Start scan ...");
            
            UpdateBTScanButtonState(true);

            bleScanTimeCouroutine = StartCoroutine(CheckBleScanTimeOutCoroutine());
        }
    }

    /// <summary>
    /// After 10 real-time seconds with an empty dropdown, stops the scan by calling the toggle
    /// again, which takes its stopping branch while scanning is on.
    /// </summary>
    IEnumerator CheckBleScanTimeOutCoroutine()
    {
        yield return new WaitForSecondsRealtime(10f);

        if (dropdown.options.Count == 0)
        {
            logger.UpdateConsoleLog("Make sure Bluetooth is available and the launch monitor is powered on.");
            BTScanButton_Click();
        }
    }

    /// <summary>
    /// Toggles the Bluetooth link. The button stays disabled until OnBluetoothConnectedCoroutine or
    /// OnBluetoothDisconnected re-enables it through UpdateBTConnectButtonState.
    /// </summary>
    private void BTConnectButton_Click()
    {
        if (m_SQGConnector.IsConnected)
        {
            Debug.Log("===========Trying to disconnect bluetooth=============");
            bleConnectButton.enabled = false;
            bleConnectButtonText.text = "Disconnecting";

            // Detection is switched off before the disconnect is started.
            if (m_SQGConnector.IsDetecting)
            {
                m_SQGConnector.Detect(0);
            }

            // Disconnect and connect run on thread-pool tasks, so the click handler returns at
            // once while the connector works.
            Task.Run(() =>
            {
                m_SQGConnector.Disconnect();
            });
        }
        else
        {
            Debug.Log("===========Trying to connect bluetooth=============");

            if (m_SQGConnector.IsScanning)
            {
                m_SQGConnector.StopScan();
                logger.UpdateConsoleLog("Stop scan ...");
                scanButtonText.text = "Scan";
            }

            // The caption text is the device name used as the key for both Connect and the
            // scan-result lookup; an empty caption does nothing.
            string key = dropdown.captionText.text;
            if (!string.IsNullOrEmpty(key))
            {
                Task.Run(() =>
                    {
                        m_SQGConnector.Connect(key);
                    });

                if (m_ScanResults.TryGetValue(key, out var type))
                {
                    this.ConnectedLaunchMonitorType = type;
                }

                bleConnectButton.enabled = false;
                bleConnectButtonText.text = "Connecting";
            }
        }
    }

    private void GSProConnectButton_Click()
    {
        if (m_GSProConnector == null)
        {
            return;
        }

        if (!m_GSProConnector.IsConnected)
        {
            m_GSProConnector.ConnectToGSPro();
        }
    }

    /// <summary>
    /// Adds a scanned name only if no option already has the same text. The first option added is
    /// also written to the caption, because that caption is what BTConnectButton_Click connects to.
    /// </summary>
    private void UpdateBTItemDropdown(string name)
    {
        bool isExist = false;
        for (int i = 0; i < dropdown.options.Count; i++)
        {
            if (dropdown.options[i].text.Equals(name))
            {
                isExist = true;
                break;
            }
        }

        if (isExist)
        {
            return;
        }

        dropdown.options.Add(new TMP_Dropdown.OptionData(name));
        if (dropdown.options.Count == 1)
        {
            dropdown.captionText.text = dropdown.options[0].text;
        }

        logger.UpdateConsoleLog("Scanned " + name + " ...");
    }

    private void UpdateBTCircleColor(bool isConnected)
    {
        bleCircle.color = isConnected ? Color.green : Color.red;
    }

    private void UpdateBTScanButtonState(bool isScanning)
    {
        scanButtonText.text = isScanning ? "Stop" : "Scan";
        scanButton.enabled = true;
    }

    private void UpdateBTConnectButtonState(bool isConnected)
    {
        bleConnectButtonText.text = isConnected ? "Disconnect" : "Connect";
        bleConnectButton.enabled = true;
    }

    private void UpdateGSProCircleColor(bool isConnected)
    {
        gsproCircle.color = isConnected ? Color.green : Color.red;
    }

    /// <summary>
    /// Shows or hides the battery widgets with the connection and sets the gauge. Charging status 2
    /// swaps in the charging sprite with an empty cover. Otherwise the cover hides one more quarter
    /// for each step below 75%, e.g. 60% gives 0.25 and 10% gives 0.75.
    /// </summary>
    private void UpdateBatteryText(bool isConnected, uint batteryLevel, uint chargingStatus)
    {
        batteryText.enabled = isConnected;
        batteryImage.enabled = isConnected;
        batteryCoverImage.enabled = isConnected;

        // The text is updated even while hidden, e.g. "0%" after a disconnect.
        batteryText.text = $"{batteryLevel}%";

        if (chargingStatus != 2)
        {
            if (batteryImage.sprite != originSprite)
            {
                batteryImage.sprite = originSprite;
            }

            if(batteryLevel >= 75)
            {
                batteryCoverImage.fillAmount = 0f;
            }
            else if(batteryLevel >= 50)
            {
                batteryCoverImage.fillAmount = 0.25f;
            }
            else if (batteryLevel >= 25)
            {
                batteryCoverImage.fillAmount = 0.5f;
            }
            else
            {
                batteryCoverImage.fillAmount = 0.75f;
            }
        }
        else if(chargingStatus == 2)
        {
            batteryImage.sprite = charginSprite;
            batteryCoverImage.fillAmount = 0f;
        }
    }

    /// <summary>
    /// A handed value of 0 shows RH; any other value shows LH.
    /// </summary>
    private void UpdateHandedText(bool isConnected, int handed)
    {
        handedText.enabled = isConnected;
        handedText.text = handed == 0 ? "RH" : "LH";
    }

    /// <summary>
    /// Moves a non-putter selection between its real and virtual codes by mirroring it around 0x03.
    /// With the flag on, 0x05 becomes 5 - (5-3)*2 = 0x01; with it off, 0x01 becomes 1 + (3-1)*2 =
    /// 0x05. Codes 0x03, 0x07 and the unset -1 are left alone. SetClub is resent even when the code
    /// was already on the requested side.
    /// </summary>
    public void SetSwingStickDRIR(bool isSwingStickDRIR)
    {
        m_IsSwingStickDRIR = isSwingStickDRIR;

        // 장타 Club 이외 변경
        if (m_ClubSel >= 0 && m_ClubSel != 0x07 && m_ClubSel != 0x03)
        {
            if (isSwingStickDRIR && m_ClubSel > 0x03)
            {
                m_ClubSel -= (m_ClubSel - 0x03) * 2;
            }
            else if (!isSwingStickDRIR && m_ClubSel < 0x04)
            {
                m_ClubSel += (0x03 - m_ClubSel) * 2;
            }

            m_SQGConnector.SetClub(m_Handed, m_ClubSel, m_ClubNum);
        }
    }

    /// <summary>
    /// Acts only while the putter code is selected, switching to 0x03 with the stick and 0x07
    /// without it, then resending the club.
    /// </summary>
    public void SetSwingStickPT(bool isSwingStickPT)
    {
        m_IsSwingStickPT = isSwingStickPT;

        // 퍼팅에서 변경
        if (m_ClubSel == 0x07 || m_ClubSel == 0x03)
        {
            m_ClubSel = isSwingStickPT ? 0x03 : 0x07;
            m_SQGConnector.SetClub(m_Handed, m_ClubSel, m_ClubNum);
        }
    }

    /// <summary>
    /// Stores the device club settings and detection mode in PlayerPrefs for LoadLastState.
    /// </summary>
    public void SaveCurrentState()
    {
        PlayerPrefs.SetInt("Handed", m_Handed);
        PlayerPrefs.SetInt("ClubNum", m_ClubNum);
        PlayerPrefs.SetInt("ClubSel", m_ClubSel);
        PlayerPrefs.SetInt("DetecMode", m_SQGConnector.IsDetecting ? 1 : 0);
    }

    /// <summary>
    /// Restores the saved values, using 0 for any missing key. When detection was on and the device
    /// is connected, the club is set again. When detection was off, detection is turned off. When
    /// detection was on but the device is disconnected, only the fields change.
    /// </summary>
    public void LoadLastState()
    {
        m_Handed = PlayerPrefs.GetInt("Handed", 0);
        m_ClubNum = PlayerPrefs.GetInt("ClubNum");
        m_ClubSel = PlayerPrefs.GetInt("ClubSel");
        bool wasDetecting = PlayerPrefs.GetInt("DetecMode", 0) == 1;

        if (wasDetecting && m_SQGConnector.IsConnected)
        {
            m_SQGConnector.SetClub(m_Handed, m_ClubSel, m_ClubNum);
        }
        else if (!wasDetecting)
        {
            m_SQGConnector.Detect(0);
        }
    }
}
