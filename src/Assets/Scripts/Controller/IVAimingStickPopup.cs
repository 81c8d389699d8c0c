/*
 * Popup for aligning an aiming stick. It registers with the scene's SQGConnector, sets the club to
 * putter for the chosen hand and asks for sensor detection. It then redraws the point line and
 * angle readout from each stable stick report. OK sends the last angle with confirm 1 and Cancel
 * sends it with confirm 0; both then run the caller's callback and destroy the popup, and
 * OnDestroy unregisters the handler. Init supplies handedness and the callback after
 * instantiation.
 */
using Velsalio.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVAimingStickPopup : MonoBehaviour, IDorvoRixBLEMessageHandler
{
    [SerializeField]
    private GameObject PointLine;
    [SerializeField]
    private GameObject Ok;
    [SerializeField]
    private GameObject Cancel;
    [SerializeField]
    private GameObject CenterLine;
    [SerializeField]
    private Image LSensor;
    [SerializeField]
    private Image RSensor;
    [SerializeField]
    private TMP_Text AngleText;
    [SerializeField]
    private TMP_Text MessageText;

    const int unstable = 0;
    const int stable = 1;
    const int finish = 2;
    /// <summary>
    /// Angles whose one-decimal magnitude reaches this value disable OK.
    /// </summary>
    const float _limitAngle = 5.1f;

    [SerializeField]
    private TMP_Text _amingTitle;
    [SerializeField]
    private TMP_Text _amingOK;
    [SerializeField]
    private TMP_Text _amingCancle;
    [Space]
    [SerializeField]
    private Toggle _lhToggle;
    [SerializeField]
    private Toggle _rhToggle;

    readonly Color _originSensorColor = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Dims the sensor icon of the hand not in use.
    /// </summary>
    readonly Color _transparentSensorColor = new Color(1f, 1f, 1f, 80f / 255f);

    /// <summary>
    /// Set once a button is pressed, so repeated clicks send nothing and stable reports stop
    /// redrawing.
    /// </summary>
    bool _isOk = false;
    bool _isCancel = false;

    const float _mmTopixel_x = 0.75f;
    const float _mmTopixel_y = 0.75f;

    enum Message
    {
        None,
        RemovePlz,
        RangeOver
    }

    bool _right;
    /// <summary>
    /// Latest angle from OnStickData, whatever its status; OK and Cancel send this value.
    /// </summary>
    float _angle = 0;
    private SQGConnector _SQGConnector;

    Action _callback;

    private void Awake()
    {
        // Without a connector in the scene, the popup still opens but sends and receives nothing.
        _SQGConnector = FindFirstObjectByType<SQGConnector>();
        if (_SQGConnector)
        {
            _SQGConnector.AddHandler(this);
        }
        Cancel.GetComponent<Button>().onClick.AddListener(OnClickCancelButton);
        Ok.GetComponent<Button>().onClick.AddListener(OnClickOkButton);
        AngleText.color = GetTextColor(true);
        AngleText.text = "-";
        _lhToggle.onValueChanged.AddListener(OnLHValueChagned);
        _rhToggle.onValueChanged.AddListener(OnRHValueChanged);
    }

    public void Init(int handed, Action callback)
    {
        // A handed value of 1 means left; any other value means right.
        _right = handed != 1;
        _callback = callback;

        if (_right)
        {
            LSensor.color = _transparentSensorColor;
            RSensor.color = _originSensorColor;
            // Setting a toggle fires its listener when the value changes, which starts another
            // detect sequence besides the one from Start.
            _rhToggle.isOn = true;
        }
        else
        {
            LSensor.color = _originSensorColor;
            RSensor.color = _transparentSensorColor;
            _lhToggle.isOn = true;
        }
    }

    private void Start()
    {
        StartCoroutine(SendDetectSignal());
    }

    private IEnumerator SendDetectSignal()
    {
        // Waits a second before and after setting the club to putter for the current hand, then
        // asks the device to detect the sensor.
        yield return new WaitForSeconds(1f);
        if (!_SQGConnector)
            yield break;
        _SQGConnector.SetClub(_right ? (int)ClubHanded.RIGHTHAND : (int)ClubHanded.LEFTHAND, (int)ClubSelect.PT, 1);
        yield return new WaitForSeconds(1f);
        _SQGConnector.Detect((int)DetectSel.DETECT_SENSOR);
    }

    private void OnDestroy()
    {
        if (_SQGConnector)
        {
            _SQGConnector.RemoveHandler(this);
        }
    }

    void OnClickOkButton()
    {
        // The buttons are hidden and the flag is set before sending, so only one confirmation goes
        // out.
        if (_isOk)
            return;
        Ok.SetActive(false);
        Cancel.SetActive(false);
        _isOk = true;

        SendAimingDataToSensor(1, _angle);

        Close(true);
    }

    void OnClickCancelButton()
    {
        if (_isCancel)
            return;

        Ok.SetActive(false);
        Cancel.SetActive(false);
        _isCancel = true;

        SendAimingDataToSensor(0, _angle);

        Close(false);
    }

    void Draw(float angle, float x, float y, float z)
    {
        // Both tests reduce to a rounded abs(angle) of at least 5.1: 5.04 rounds to 5.0 and
        // enables OK, while 5.08 rounds to 5.1 and disables it, for either sign.
        if (-(float)Math.Round(Mathf.Abs(angle), 1) <= -(float)Math.Round(_limitAngle, 1)
            || (float)Math.Round(_limitAngle, 1) <= (float)Math.Round(Mathf.Abs(angle), 1))
        {
            AngleText.color = GetTextColor(false);
            MessageText.text = "The target line must be aligned within -5° to 5°";
            Ok.SetActive(false);
        }
        else
        {
            AngleText.color = GetTextColor(true);
            MessageText.text = string.Empty;
            Ok.SetActive(true);
        }

        AngleText.text = GetAngleText(angle);

        var pointLineTransform = PointLine.transform;
        var centerLineTransform = CenterLine.transform;

        Vector3 pos;

        pos = new Vector3();
        pos.x = y * _mmTopixel_x;
        pos.y = x * _mmTopixel_y;
        pos.z = 0;
        pos.x = -pos.x;

        // The point line sits at the center line's position and is rotated by -angle about Z.
        pos = centerLineTransform.localPosition;

        pointLineTransform.localPosition = pos;
        pointLineTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -angle));
    }

    private Color GetTextColor(bool normal)
    {
        Color color;
        if (normal)
        {
            ColorUtility.TryParseHtmlString("#F3BC11", out color);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#FF8800", out color);
        }
        return color;
    }

    private string GetAngleText(float angle)
    {
        // Positive angles read R, negative read L, and near-zero reads 0.0; e.g. -2.34 gives L2.3
        // and 3 gives R3.0.
        string message = string.Format("R{0:N1}", Mathf.Abs(angle));

        if (Mathf.Approximately(0, angle))
        {
            message = string.Format("{0:N1}", 0.0);
        }
        else if (angle < 0)
        {
            message = string.Format("L{0:N1}", Mathf.Abs(angle));
        }
        return message;
    }

    public void SendAimingDataToSensor(int confirm, float angle)
    {
        // Scales to hundredths of a degree and rounds to an int, e.g. -2.37 becomes -237.
        int newAngle = System.Convert.ToInt32(angle * 100);
        Debug.Log($"[SendAimingDataToSensor] confirm:{confirm}, Angle:{angle}, NewAngle:{newAngle}");
        if (_SQGConnector)
            _SQGConnector.SetStick(confirm, newAngle);
    }

    public void Close(bool result)
    {
        // The callback receives no result; OK and Cancel both invoke it before the object is
        // destroyed.
        _callback?.Invoke();
        Destroy(gameObject);
    }

    public void OnStickData(int status, float angle, float x, float y, float z)
    {
        // Status 0 hides the point line, 1 shows it and redraws unless a button was pressed, and 2
        // changes nothing but the stored angle.
        Debug.Log("OnStickData::" + status + ", " + angle + ", " + x + ", " + y + ", " + z);
        _angle = angle;
        switch (status)
        {
            case unstable:
                {
                    if (PointLine.gameObject.activeSelf)
                        PointLine.SetActive(false);
                }
                break;

            case stable:
                {
                    if (!PointLine.gameObject.activeSelf)
                        PointLine.SetActive(true);

                    if (!_isOk && !_isCancel)
                        Draw(angle, x, y, z);
                }
                break;

            case finish:
                break;
        }
    }

    /// <summary>
    /// Switching hands recolors the sensors and restarts the club and detect sequence; turning a
    /// toggle off does nothing.
    /// </summary>
    private void OnLHValueChagned(bool isOn)
    {
        if (isOn)
        {
            _right = false;
            LSensor.color = _originSensorColor;
            RSensor.color = _transparentSensorColor;
            StartCoroutine(SendDetectSignal());
        }
    }

    private void OnRHValueChanged(bool isOn)
    {
        if (isOn)
        {
            _right = true;
            LSensor.color = _transparentSensorColor;
            RSensor.color = _originSensorColor;
            StartCoroutine(SendDetectSignal());
        }
    }

    /// <summary>
    /// The remaining handler callbacks are empty; the popup reacts only to stick data.
    /// </summary>
    public void OnBatteryLevel(uint level, uint state)
    {
    }

    public void OnDeviceState(int state, int clubSel, int clubNum, int handed, int sensor)
    {
    }

    public void OnScanResult(SQGConnector.LaunchMonitorType type, string addr, int addrLength, string name, int nameLength, int rssi)
    {
    }

    public void OnBluetoothConnected()
    {
    }

    public void OnBluetoothDisconnected()
    {
    }

    public void OnReadyData(int bfind, int state)
    {
    }

    public void OnShotData(float speed, float angle, float dir, float srate, float saxis, float sback, float sside, bool isValidSpeed, bool isValidSpinRate, bool isValidSpinAxis, bool isValidBackSpin, bool isValidSideSpin)
    {
    }

    public void OnClubData(float path, float faceAngle, float attackAngle, float dynamicLoft, float impactHorizontal, float impactVertical, float clubSpeed, float smashFactor, bool isValidPath, bool isValidFaceAngle, bool isValidAttackAngle, bool isValidDynamicLoft, bool isValidImplactHorizontal, bool isValidImpactVertical, bool isValidClubSpeed, bool isValidSamashFactor)
    {
    }

}
