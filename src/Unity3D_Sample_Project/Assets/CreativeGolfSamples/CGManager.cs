/*
 * Links a Bluetooth launch monitor driven by SQGConnector to a CreativeGolf TCP connection driven
 * by CGConnector, and keeps the buttons, status circles, battery display and log in step with
 * both. Awake registers this object as the handler on both connectors and wires the buttons; Start
 * then immediately tries the CreativeGolf connection. A scan fills the dropdown and a name-to-type
 * map, and connecting uses the name shown in the dropdown caption. Shot and club readings from the
 * monitor become CGI JSON sent to CreativeGolf. CreativeGolf's shot environment messages set club
 * and handedness on the monitor and start detection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velsalio.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CGI_CSharpClient;

public class CGManager : MonoBehaviour, ICGMessageHandler, IDorvoRixBLEMessageHandler, ISwingStickOptionSetter
{
    /// <summary>
    /// Maps each scanned device name to its monitor type; a name seen again overwrites its entry.
    /// It is cleared at each new scan and read on connect to set ConnectedLaunchMonitorType.
    /// </summary>
    private readonly Dictionary<string, SQGConnector.LaunchMonitorType> _scanResults = new Dictionary<string, SQGConnector.LaunchMonitorType>();

    [Header("Scan Button"), SerializeField] Button _scanButton;
    [SerializeField] TMP_Text _scanButtonText;
    
    [Space, Header("Bluetooth List Dropdown"), SerializeField] TMP_Dropdown _dropdown;
    
    [Space, Header("Bluetooth Connect Button"), SerializeField] Button _bleConnectButton;
    [SerializeField] TMP_Text _bleConnectButtonText;

    [Space, Header("Bluetooth Connection State Circle"), SerializeField] Image _bleCircle;

    [Space, Header("SQG Device Info"), SerializeField] TMP_Text _batteryText;
    [SerializeField] Image _batteryImage;
    [SerializeField] Image _batteryCoverImage;
    [SerializeField] Sprite _originSprite;
    [SerializeField] Sprite _charginSprite;
    
    [SerializeField] TMP_Text _handedText;
    [SerializeField] Button _detectButton;

    [Space, Header("CreativeGolf Connect Button"), SerializeField] Button _creativeGolfConnectButton;
    [SerializeField] TMP_Text _creativeGolfConnectButtonText;

    [Space, Header("CreativeGolf Connection State Circle"), SerializeField] Image _creativeGolfCircle;
    [Space, Header("Console log"), SerializeField] LogConsole _logger;

    [Space, Header("Audio"), SerializeField] AudioPlayer _audioPlayer;

    [Space, SerializeField] CGConnector _creativeGolfConnector;
    [SerializeField] SQGConnector _SQGConnector;

    /// <summary>
    /// Handle of the scan timeout coroutine, kept so that a manual stop or a scan result can cancel
    /// it.
    /// </summary>
    Coroutine _bleScanTimeCouroutine;
    public SQGConnector.LaunchMonitorType ConnectedLaunchMonitorType { get; private set; }
    /// <summary>
    /// -1 means not yet set by a shot environment message; all three values go back to -1 when
    /// Bluetooth disconnects.
    /// </summary>
    private int _handedness = -1;
    private int _clubNum = -1;
    private int _clubSel = -1;
    /// <summary>
    /// Incremented for every shot sent and never reset here, so ids keep rising across reconnects.
    /// </summary>
    private int _nextShotId = 1;
    /// <summary>
    /// Lets the ready sound play once per ready period; only a monitor state of 0 clears it.
    /// </summary>
    bool m_HasPlayedReadyEffect;

    void Awake()
    {
        // Set CG requested resolution
        ResolutionScaler.SetResolution(1086, 520);

        if (_creativeGolfConnector != null)
        {
            _creativeGolfConnector.AddHandler(this);
        }

        if (_SQGConnector != null)
        {
            _SQGConnector.Init();
            _SQGConnector.AddHandler(this);
        }

        _scanButton.onClick.AddListener(BTScanButton_Click);
        _bleConnectButton.onClick.AddListener(BTConnectButton_Click);
        _creativeGolfConnectButton.onClick.AddListener(CreativeGolfConnectButton_Click);
    }

    void Start()
    {
        CreativeGolfConnectButton_Click();
    }

    void OnDestroy()
    {
        if (_creativeGolfConnector != null && this != null)
        {
            _creativeGolfConnector.RemoveHandler(this);
            _creativeGolfConnector.Disconnect();
        }

        if (_SQGConnector != null && this != null)
        {
            _SQGConnector.RemoveHandler(this);
            _SQGConnector.Disconnect();
        }
    }
    
    // When the game stops
    void OnApplicationQuit()
    {
        if (_creativeGolfConnector != null && _creativeGolfConnector.IsConnected)
        {
            // Disconnects the shared SocketManager directly instead of going through the
            // connector.
            Velsalio.Services.SocketManager.Disconnect();
        }
    }

    #region Button Listeners
    /// <summary>
    /// Toggles scanning. Starting a scan clears earlier results and dropdown entries, so devices
    /// from a previous scan cannot be picked, and arms a 10-second timeout.
    /// </summary>
    void BTScanButton_Click()
    {
        if (_SQGConnector.IsScanning)
        {
            _SQGConnector.StopScan();
            _logger.UpdateConsoleLog("Stop scan ...");

            UpdateBTScanButtonState(false);

            if (_bleScanTimeCouroutine != null)
            {
                StopCoroutine(_bleScanTimeCouroutine);
                _bleScanTimeCouroutine = null;
            }
        }
        else
        {
            _scanResults.Clear();
            _dropdown.options.Clear();

            _SQGConnector.StartScan();
            _logger.UpdateConsoleLog("Start scan ...");

            UpdateBTScanButtonState(true);

            _bleScanTimeCouroutine = StartCoroutine(CheckBleScanTimeOutCoroutine());
        }
    }

    /// <summary>
    /// Uses real time, so a changed timeScale does not stretch the 10 seconds. If no device
    /// appeared, calling the toggle again takes its stop branch while the scan is still running.
    /// </summary>
    IEnumerator CheckBleScanTimeOutCoroutine()
    {
        yield return new WaitForSecondsRealtime(10f);

        if (_dropdown.options.Count == 0)
        {
            _logger.UpdateConsoleLog("Make sure Bluetooth is available and the launch monitor is powered on.");
            BTScanButton_Click();
        }
    }

    void BTConnectButton_Click()
    {
        // The button stays disabled until OnBluetoothDisconnected or the connect coroutine
        // re-enables it through UpdateBTConnectButtonState.
        if (_SQGConnector.IsConnected)
        {
            Debug.Log("===========Trying to disconnect bluetooth=============");
            _bleConnectButton.enabled = false;
            _bleConnectButtonText.text = "Disconnecting";

            // Detection is switched off before the link is dropped.
            if (_SQGConnector.IsDetecting)
            {
                _SQGConnector.Detect(0);
            }

            // The disconnect runs on a thread-pool task so it does not block the main thread; the
            // result comes back through the handler callbacks.
            Task.Run(() => {
                _SQGConnector.Disconnect();
            });

            return;
        }
        else
        {
            Debug.Log("===========Trying to connect bluetooth=============");
            if (_SQGConnector.IsScanning)
            {
                _SQGConnector.StopScan();
                _logger.UpdateConsoleLog("Stop scan ...");
                _scanButtonText.text = "Scan";
            }

            // The caption holds the chosen device name; if it is empty, nothing is connected and
            // the button stays enabled.
            string name = _dropdown.captionText.text;
            if (!string.IsNullOrEmpty(name))
            {
                Task.Run(() => {
                    _SQGConnector.Connect(name);
                });

                // store the lms type so we can change behaviors based on selected type
                if(_scanResults.TryGetValue(name, out SQGConnector.LaunchMonitorType foundType)) 
                {
                    ConnectedLaunchMonitorType = foundType;
                }
                
                _bleConnectButton.enabled = false;
                _bleConnectButtonText.text = "Connecting";
            }
        }
    }

    void CreativeGolfConnectButton_Click()
    {
        if (_creativeGolfConnector == null)
        {
            return;
        }

        if (!_creativeGolfConnector.IsConnected)
        {
            _creativeGolfConnector.ConnectToCreativeGolf();
        }
        else
        {
            _creativeGolfConnector.Disconnect();
        }
    }
    #endregion

    /// <summary>
    /// Adds each scanned name only once. The first entry is also written to the caption text,
    /// because BTConnectButton_Click reads the device name from the caption.
    /// </summary>
    void UpdateBTItemDropdown(string name)
    {
        bool isContainName = false;
        for (int i = 0; i < _dropdown.options.Count; i++)
        {
            if (_dropdown.options[i].text.Equals(name))
            {
                isContainName = true;
                break;
            }
        }

        if (isContainName)
        {
            return;
        }

        _dropdown.options.Add(new TMP_Dropdown.OptionData(name));

        if (_dropdown.options.Count == 1)
        {
            _dropdown.captionText.text = _dropdown.options[0].text;
        }

        _logger.UpdateConsoleLog($"Scanned {name} ...");
    }

    void UpdateBTCircleColor(bool isConnected)
    {
        _bleCircle.color = isConnected ? Color.green : Color.red;
    }

    void UpdateBTScanButtonState(bool isScanning)
    {
        _scanButtonText.text = isScanning ? "Stop" : "Scan";
        _scanButton.enabled = true;
    }

    void UpdateBTConnectButtonState(bool isConnected)
    {
        _bleConnectButtonText.text = isConnected ? "Disconnect" : "Connect";
        _bleConnectButton.enabled = true;
    }

    void UpdateCreativeGolfCircleColor(bool isConnected)
    {
        _creativeGolfCircle.color = isConnected ? Color.green : Color.red;
    }

    /// <summary>
    /// Shows or hides the battery UI and picks its look. A chargingStatus of 0x02 shows the
    /// charging sprite with no cover. Otherwise the cover grows by a quarter for each 25 percent
    /// band below 75, so 80 gives fillAmount 0, 60 gives 1/4 and 10 gives 3/4.
    /// </summary>
    void UpdateBatteryText(bool isConnected, uint batteryLevel, uint chargingStatus)
    {
        _batteryText.enabled = isConnected;
        _batteryImage.enabled = isConnected;
        _batteryCoverImage.enabled = isConnected;

        _batteryText.text = $"{batteryLevel}%";

        if (chargingStatus != 0x02)
        {
            if (_batteryImage.sprite != _originSprite)
            {
                _batteryImage.sprite = _originSprite;
            }

            if (batteryLevel >= 75)
            {
                _batteryCoverImage.fillAmount = 0f;
            }
            else if (batteryLevel >= 50)
            {
                _batteryCoverImage.fillAmount = 1f / 4f;
            }
            else if (batteryLevel >= 25)
            {
                _batteryCoverImage.fillAmount = 2f / 4f;
            }
            else
            {
                _batteryCoverImage.fillAmount = 3f / 4f;
            }

        }
        else if (chargingStatus == 0x02)
        {
            _batteryImage.sprite = _charginSprite;
            _batteryCoverImage.fillAmount = 0f;
        }
    }

    public void OnBatteryLevel(uint level, uint state)
    {
        UpdateBatteryText(_SQGConnector.IsConnected, level, state);
    }

    public void OnBluetoothConnected()
    {
        StartCoroutine(OnBluetoothConnectedCoroutine());
    }

    /// <summary>
    /// Polls each frame, for up to 10 seconds of scaled game time, until SQGConnector reports a
    /// connection, then waits one more second. If it is still not connected after the limit, it
    /// disconnects and resets the button; otherwise it turns the circle green. For example, a
    /// connection at 3 seconds ends the loop early, and the success branch runs at about 4 seconds.
    /// </summary>
    IEnumerator OnBluetoothConnectedCoroutine()
    {
        float time = 0;
        while (time <= 10f && !_SQGConnector.IsConnected)
        {
            time += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(1);

        if (time > 10f && !_SQGConnector.IsConnected)
        {
            _SQGConnector.Disconnect();
            _bleConnectButtonText.text = "Disconnecting";
            _logger.UpdateConsoleLog("Failed connecting bluetooth, Please try again in a moment.");
            Debug.Log("===========Bluetooth Connect Faield=============");
            UpdateBTConnectButtonState(false);
        }
        else
        {
            UpdateBTCircleColor(true);
            UpdateBTConnectButtonState(true);
            _logger.UpdateConsoleLog($"Connected bluetooth");
            Debug.Log("===========Bluetooth Connected=============");
        }
    }

    public void OnBluetoothDisconnected()
    {
        // Stops every coroutine on this component, including the connect wait and the scan
        // timeout.
        StopAllCoroutines();
        
        Debug.Log("===========Bluetooth Disconnected=============");
        
        UpdateBTCircleColor(false);
        UpdateBTConnectButtonState(false);

        _logger.UpdateConsoleLog($"Disconnected bluetooth");

        // Hides the battery display, then returns club and handedness to their unset values.
        UpdateBatteryText(false, 0, 0);

        _clubNum = -1;
        _clubSel = -1;
        _handedness = -1;
    }

    // Receive club data and send it to CG.
    public void OnClubData(float path, float faceAngle, float attackAngle, float dynamicLoft, float impactHorizontal, float impactVertical, float clubSpeed, float smashFactor,
                            bool isValidPath, bool isValidFaceAngle, bool isValidAttackAngle, bool isValidDynamicLoft, bool isValidImplactHorizontal, bool isValidImpactVertical, bool isValidClubSpeed, bool isValidSamashFactor)
    {
        // Each reading the device flags as invalid is sent as NaN. Only club speed, face, path,
        // attack angle and dynamic loft are mapped; the impact location and smash factor arguments
        // are not put into the message.
        CGI.ClubData data = new CGI.ClubData
        {
            clubSpeedMs = isValidClubSpeed ? clubSpeed : float.NaN,
            clubFaceDeg = isValidFaceAngle ? faceAngle : float.NaN,
            clubPathDeg = isValidPath ? path : float.NaN,
            attackAngleDeg = isValidAttackAngle ? attackAngle : float.NaN,
            dynamicLofDeg = isValidDynamicLoft ? dynamicLoft : float.NaN
        };
        
        string s = CGI.CreateJSONForDelayedClubData(data);
        _creativeGolfConnector.SendMessage(s);
    }

    public void OnDeviceState(int state, int clubSel, int clubNum, int handed, int sensor)
    {
        // Do nothing...
    }

    /// <summary>
    /// State 1 enables the ball and plays the ready sound once. State 0 disables the ball and
    /// clears the sound flag. Any other state disables the ball but keeps the flag, so a later 1
    /// does not replay the sound. The ball state is sent on every call, even when it has not
    /// changed.
    /// </summary>
    public void OnReadyData(int bfind, int state)
    {
        bool shouldEnableBall = false;

        // Play ready effect when SQG found / SQG has found a ball and CG is not already in ready mode
        if (state == 1 && !m_HasPlayedReadyEffect)
        {
            m_HasPlayedReadyEffect = true;
            _audioPlayer.PlayReadySound();
        }
        
        // The ball is present and ready to be hit
        shouldEnableBall = state == 1;

        if (state == 0)
        {
            m_HasPlayedReadyEffect = false;
            shouldEnableBall = false;
        }

        string s = CGI.CreateJSONForBallState(shouldEnableBall);
        
        _creativeGolfConnector.SendMessage(s);
    }
    
    // Called whenever a bluetooth scan result is found
    public void OnScanResult(SQGConnector.LaunchMonitorType type, string addr, int addrLength, string name, int nameLength, int rssi)
    {
        // The first result stops the scan timeout, so the scan keeps running until the user stops
        // it or presses connect.
        _scanResults[name] = type;

        UpdateBTItemDropdown(name);

        if (_bleScanTimeCouroutine != null)
        {
            StopCoroutine(_bleScanTimeCouroutine);
        }
    }

    // Recieve ShotData and send shot data to CG.
    public void OnShotData(float speed, float angle, float dir, float srate, float saxis, float sback, float sside,
                            bool isValidSpeed, bool isValidSpinRate, bool isValidSpinAxis, bool isValidBackSpin, bool isValidSideSpin)
    {
        // A club selection of 7, which is set for CreativeGolf club 2, marks the shot as a putt.
        // Speed and spins become NaN when flagged invalid, but launch and azimuth angles are
        // always sent as given; spin rate and axis are not sent. No club or trajectory data go
        // with the shot.
        CGI.BallData data = new CGI.BallData
        {
            isPutt = _clubSel == 7,
            shotId = _nextShotId++,
            ballSpeedMs = isValidSpeed ? speed : float.NaN,
            launchAngleDeg = angle,
            azimuthAngleDeg = dir,
            backspinRpm = isValidBackSpin ? sback : float.NaN,
            sidespinRpm = isValidSideSpin ? sside : float.NaN
        };

        CGI.ClubData? clubData = default;
        CGI.TrajectoryData? trajectory = default;

        string s = CGI.CreateJSONForShot(data, clubData, trajectory);
        _creativeGolfConnector.SendMessage(s);
    }

    public void OnStickData(int status, float angle, float x, float y, float z)
    {

    }

    public void SetSwingStickDRIR(bool isSwingStickDRIR)
    {

    }

    public void SetSwingStickPT(bool isSwingStickPT)
    {

    }

    /// <summary>
    /// Maps CreativeGolf club 1 to selection 4 and number 1, and club 2 to selection 7 and number
    /// 3; any other club value keeps the previous selection. The settings, followed by Detect(1),
    /// reach the monitor only while Bluetooth is connected.
    /// </summary>
    public void OnShotEnvironmentMessage(CGI.ShotEnvironment environment)
    {
        _handedness = environment.rightHanded ? (int)ClubHanded.RIGHTHAND : (int)ClubHanded.LEFTHAND;

        if (environment.club == 1)
        {
            _clubSel = 4;
            _clubNum = 0x01;
        }
        else if (environment.club == 2)
        {
            _clubSel = 7;
            _clubNum = 3;
        }

        if (_SQGConnector.IsConnected)
        {
            _SQGConnector.SetClub(_handedness, _clubSel, _clubNum);
            _SQGConnector.Detect(1);
        }
    }

    /// <summary>
    /// The connect button is hidden while connected and shown again after a disconnect, so a press
    /// from the UI always starts a new connection.
    /// </summary>
    public void OnTCPCOnnectionStateChanged(bool isConnected)
    {
        UpdateCreativeGolfCircleColor(isConnected);

        if (isConnected)
        {
            _logger.UpdateConsoleLog("Connected Creative Golf");
            _creativeGolfConnectButton.gameObject.SetActive(false);
        }
        else
        {
            _logger.UpdateConsoleLog("Disconnected from Creative Golf");
            _creativeGolfConnectButton.gameObject.SetActive(true);
        }
    }
}
