/*
 * Chooses between standard (calculation) and advanced (measurement) spin modes through two
 * toggles. Each toggle logs the mode, updates the description and image, and sends the mode to the
 * SQGConnector. Start first fetches a JSON config, reads the advanced image URL from it and
 * downloads that texture, and only then applies the mode saved in PlayerPrefs; OnDestroy saves the
 * current mode. A request or parse failure is logged and the flow continues without the advanced
 * image.
 */
using Velsalio.Services;
using Newtonsoft.Json.Linq;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SpinModeSetter : MonoBehaviour
{
    [SerializeField]
    private SQGConnector _SQGConnector;
    [SerializeField]
    private LogConsole _logger;
    [SerializeField]
    private RawImage _image;
    [SerializeField]
    private Toggle _standardToggle;
    [SerializeField]
    private Toggle _advancedToggle;
    [SerializeField]
    private TMP_Text _descriptionText;
    /// <summary>
    /// Config endpoint serialized in the inspector, so a value set on the scene object replaces
    /// this default.
    /// </summary>
    [SerializeField]
    private string _configURL = "https://api.device-config.example/v1/config";

    private string _advancedImageURL;
    /// <summary>
    /// Stays null when either download fails, in which case advanced mode shows text only.
    /// </summary>
    private Texture _advancedTexture;

    private void Awake()
    {
        _standardToggle.onValueChanged.AddListener((value) =>
        {
            // Both listeners act only when their toggle turns on.
            if (value)
            {
                _logger.UpdateConsoleLog("Current spin mode : Calculation");
                SetStandardImage();
                _SQGConnector.SetSpinMode((int)SpinMode.STANDARD);
            }
        });

        _advancedToggle.onValueChanged.AddListener((value) =>
        {
            if (value)
            {
                // Firmware support is checked only when connected; the advanced mode is still sent
                // even when the log asks for a device update.
                if (_SQGConnector.IsConnected)
                {
                    if (_SQGConnector.FirmwareVersion == null || !_SQGConnector.FirmwareVersion.UseSpinMode)
                    {
                        _logger.UpdateConsoleLog("You need to update device's OS for using Measurement mode.");
                    }
                    else
                    {
                        _logger.UpdateConsoleLog("Current spin mode : Measurement");
                    }
                }
                else
                {
                    _logger.UpdateConsoleLog("Current spin mode : Measurement");
                }
                SetAdvancedImage();
                _SQGConnector.SetSpinMode((int)SpinMode.ADVANCED);
            }
        });
    }

    private IEnumerator Start()
    {
        // The using block disposes the request once its result has been read.
        using (UnityWebRequest webRequest = UnityWebRequest.Get(_configURL))
        {
            yield return webRequest.SendWebRequest();

            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError("Get spin mode image path error: " + webRequest.error);
                    break;
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError("Get spin mode image path error: " + webRequest.error);
                    break;
                case UnityWebRequest.Result.Success:
                    try
                    {
                        var json = JObject.Parse(webRequest.downloadHandler.text);
                        // Missing keys leave the URL null, which skips the image download below;
                        // bad JSON is caught and logged.
                        if (json["image_resources"] != null && json["image_resources"]["spin_measure_advanced_GSPRO"] != null)
                            _advancedImageURL = json["image_resources"]["spin_measure_advanced_GSPRO"].ToString();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("Get spin mode image path error: " + e.Message);
                    }
                    break;
            }
        }

        if (_advancedImageURL != null)
        {
            using (var webRequest = UnityWebRequestTexture.GetTexture(_advancedImageURL))
            {
                yield return webRequest.SendWebRequest();

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogError("Get advanced spin mode image error: " + webRequest.error);
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        Debug.LogError("Get advanced spin mode image error: " + webRequest.error);
                        break;
                    case UnityWebRequest.Result.Success:
                        _advancedTexture = DownloadHandlerTexture.GetContent(webRequest);
                        break;
                }
            }
        }

        // 0 means standard and 1 advanced; other values leave the toggles as they are. Setting
        // isOn fires the listeners only on a change, so the calls below update the image whether
        // or not a listener ran.
        var state = PlayerPrefs.GetInt("SpinMode", 0);
        if (state == 0)
        {
            _standardToggle.isOn = true;
            _advancedToggle.isOn = false;
            SetStandardImage();
            _logger.UpdateConsoleLog("Current spin mode : Calculation");
        }
        else if (state == 1)
        {
            _standardToggle.isOn = false;
            _advancedToggle.isOn = true;
            SetAdvancedImage();
        }
    }

    private void OnDestroy()
    {
        // Saves 1 whenever the standard toggle is off.
        var state = _standardToggle.isOn ? 0 : 1;
        PlayerPrefs.SetInt("SpinMode", state);
    }

    public void SetStandardImage()
    {
        _descriptionText.text = "Calcuation mode\r\nCalculate the ball spin using the ball's velocity, direction and the club's trajectory.";
        _image.enabled = false;
    }

    public void SetAdvancedImage()
    {
        // Without a downloaded texture, the image keeps its previous texture and enabled state;
        // only the text changes.
        if (_advancedTexture != null)
        {
            _image.texture = _advancedTexture;
            _image.enabled = true;
        }
        _descriptionText.text = "Measurement mode\r\nMeasure the spin for the golf ball in the list.\r\nIt is recommended to use the Standard mode for golf balls other than the list.";
    }
}
