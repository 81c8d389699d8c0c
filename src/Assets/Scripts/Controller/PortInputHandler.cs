/*
 * Keeps a port number field in sync with PlayerPrefs and the connector's ISocketMessageHandler.
 * Awake restores the saved port (4356 if none). Each edit within 0 to 65535 is saved, while
 * anything else turns red and stores 921.
 */
using Velsalio.Services;
using TMPro;
using UnityEngine;

public class PortInputHandler : MonoBehaviour
{
    [SerializeField]
    TMP_InputField _inputField;
    [SerializeField]
    MonoBehaviour _connector;

    private ISocketMessageHandler _socketMessageHandler;

    private void Awake()
    {
        if (_connector is ISocketMessageHandler messageHandler)
        {
            _socketMessageHandler = messageHandler;
        }

        var savedPort = PlayerPrefs.GetInt("SavedPort", 4356);
        _inputField.text = savedPort.ToString();
        _socketMessageHandler.SetPort(savedPort);

        _inputField.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnValueChanged(string value)
    {
        try
        {
            // Empty or non-numeric text throws here and lands in the catch, the same as an
            // out-of-range number.
            var number = int.Parse(value);
            if (number >= 0 && number <= 65535)
            {
                _inputField.textComponent.color = Color.black;
                SetPort(number);
            }
            else
            {
                throw new System.Exception();
            }
        }
        catch
        {
            _inputField.textComponent.color = Color.red;
            SetPort(921);
        }
    }

    private void SetPort(int port)
    {
        if (_socketMessageHandler != null)
        {
            _socketMessageHandler.SetPort(port);
        }
        PlayerPrefs.SetInt("SavedPort", port);
    }

    public void ResetPort()
    {
        // Writing the text first fires OnValueChanged, which already saves 921; SetPort then
        // stores it again.
        var port = 921;
        _inputField.text = port.ToString();
        SetPort(port);
    }
}
