/*
 * Two toggles choose whether a swing stick stands in for the club, one for
 * Driver/Wood/Hybrid/Iron/Wedge and one for Putter. Each change is logged and forwarded to the
 * serialized manager if it implements ISwingStickOptionSetter. Both states are restored from
 * PlayerPrefs in Awake and saved in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwingStickOption : MonoBehaviour
{
    [SerializeField]
    Toggle _drirToggle;
    [SerializeField]
    Toggle _ptToggle;
    [Space]
    [SerializeField]
    LogConsole _logger;
    [SerializeField]
    MonoBehaviour _manager;

    ISwingStickOptionSetter _swingStickOptionSetter;

    private void Awake()
    {
        if (_manager is ISwingStickOptionSetter setter)
        {
            _swingStickOptionSetter = setter;
        }

        _drirToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                _logger.UpdateConsoleLog("Use swing stick for Driver/Wood/Hybrid/Iron/Wedge.");
            }
            else
            {
                _logger.UpdateConsoleLog("Use club for Driver/Wood/Hybrid/Iron/Wedge.");
            }
            SetSwingStickDRIR();
        });

        _ptToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                _logger.UpdateConsoleLog("Use swing stick for Putter.");
            }
            else
            {
                _logger.UpdateConsoleLog("Use club for Putter.");
            }
            SetSwingStickPT();
        });

        // Listeners are added before restoring, so a restored value that differs from the scene's
        // toggle state is logged and forwarded, while an unchanged one is not.
        var stateDRIR = PlayerPrefs.GetInt("SwingStickDRIR", 0);
        var statePT = PlayerPrefs.GetInt("SwingStickPT", 0);

        _drirToggle.isOn = stateDRIR == 1;
        _ptToggle.isOn = statePT == 1;
    }

    private void OnDestroy()
    {
        // Stored as 1 for on and 0 for off, matching the reads in Awake.
        PlayerPrefs.SetInt("SwingStickDRIR", _drirToggle.isOn ? 1 : 0);
        PlayerPrefs.SetInt("SwingStickPT", _ptToggle.isOn ? 1 : 0);
    }

    private void SetSwingStickDRIR()
    {
        // A manager that doesn't implement the interface leaves the setter null, and the toggles
        // then only log.
        if (_swingStickOptionSetter != null)
        {
            _swingStickOptionSetter.SetSwingStickDRIR(_drirToggle.isOn);
        }
    }

    private void SetSwingStickPT()
    {
        if (_swingStickOptionSetter != null)
        {
            _swingStickOptionSetter.SetSwingStickPT(_ptToggle.isOn);
        }
    }
}
