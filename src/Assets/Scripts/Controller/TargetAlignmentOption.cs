/*
 * Opens the aiming-stick popup from a button after checking that a device is connected and that it
 * isn't an Omni launch monitor; if either check fails, a message is shown instead. Before the
 * popup opens, the GSPro manager saves its state, and the popup's close callback restores it.
 */
using Velsalio.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TargetAlignmentOption : MonoBehaviour
{
    [SerializeField]
    SQGConnector _SQGConnector;
    [SerializeField]
    GSProManager _GSProManager;
    [Space]
    [SerializeField]
    Button _targetAlignmnetButton;
    [SerializeField]
    TMP_Text _targetAlignmnetText;
    [Space]
    [SerializeField]
    GameObject _popupPrefab;
    [SerializeField]
    Transform _canvasTransfrom;

    private void Awake()
    {
        _targetAlignmnetButton.onClick.AddListener(OnButtonClick);
    }

    private void OnButtonClick()
    {
        if (!_SQGConnector.IsConnected)
        {
            _targetAlignmnetText.text = "No connected device.";
            _targetAlignmnetText.color = Color.red;
            _targetAlignmnetText.enabled = true;
            return;
        }
        if (_GSProManager.ConnectedLaunchMonitorType == SQGConnector.LaunchMonitorType.Omni)
        {
            _targetAlignmnetText.text = "Place the aiming stick in front of the launch  monitor.";
            _targetAlignmnetText.color = Color.blue;
            _targetAlignmnetText.enabled = true;
            return;
        }
        // Hides any earlier message before opening.
        _targetAlignmnetText.enabled = false;
        _GSProManager.SaveCurrentState();
        // Defaults to 0 when unset, which the popup treats as right-handed; only 1 selects left.
        var handed = PlayerPrefs.GetInt("Handed", 0);
        var popup = Instantiate(_popupPrefab, _canvasTransfrom).GetComponent<IVAimingStickPopup>();
        popup.Init(handed, () =>
        {
            _GSProManager.LoadLastState();
        });
    }
}
