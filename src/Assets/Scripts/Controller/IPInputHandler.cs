/*
 * Edits a dotted IP address spread over several input fields. Awake restores it from PlayerPrefs,
 * and each valid edit is written back to PlayerPrefs and to the connector if it implements
 * ISocketMessageHandler. Invalid text turns the field red and falls back to 127.0.0.1. The
 * custom-IP toggle's state is saved separately.
 */
using Velsalio.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IPInputHandler : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField[] _inputFields;
    [SerializeField]
    private MonoBehaviour _connector;
    [SerializeField]
    private Toggle _useCustomIPToggle;

    private ISocketMessageHandler _socketMessageHandler;

    private void Awake()
    {
        // The connector is serialized as a MonoBehaviour; if it doesn't implement the interface,
        // the handler stays null and only PlayerPrefs are updated.
        if (_connector is ISocketMessageHandler messageHandler)
        {
            _socketMessageHandler = messageHandler;
        }

        var useCustomIP = PlayerPrefs.GetInt("UseCustomIP", 0) == 1;
        _useCustomIPToggle.isOn = useCustomIP;

        var savedIP = PlayerPrefs.GetString("SavedIP", "127.0.0.1");
        if (_socketMessageHandler != null)
        {
            _socketMessageHandler.SetIP(savedIP);
        }
        // Each dotted part fills the field with the same index, so a four-part address fills four
        // fields.
        var ipParts = savedIP.Split(".");
        for (int i = 0; i < ipParts.Length; i++)
        {
            _inputFields[i].text = ipParts[i];
        }

        for (int i = 0; i < _inputFields.Length; i++)
        {
            // Copies the loop index so each listener reads its own field rather than the final
            // value of i.
            int index = i;
            _inputFields[i].onValueChanged.AddListener((value) =>
            {
                OnValueChanged(_inputFields[index].textComponent, value);
            });
        }

        _useCustomIPToggle.onValueChanged.AddListener((value) =>
        {
            PlayerPrefs.SetInt("UseCustomIP", value ? 1 : 0);
        });
    }

    private void OnValueChanged(TMP_Text textComponent, string value)
    {
        try
        {
            // Only the edited field is checked; empty or non-numeric text makes int.Parse throw
            // into the catch.
            var number = int.Parse(value);
            if (number >= 0 && number <= 255)
            {
                textComponent.color = Color.black;
                var result = string.Empty;
                // Joins every field's current text with dots, e.g. fields a, b, c, d give a.b.c.d.
                for (int i = 0; i < _inputFields.Length; i++)
                {
                    result += _inputFields[i].text;
                    if (i != _inputFields.Length - 1)
                    {
                        result += ".";
                    }
                }
                SetIP(result);
            }
            else
            {
                throw new System.Exception();
            }
        }
        catch
        {
            textComponent.color = Color.red;
            SetIP("127.0.0.1");
        }
    }

    private void SetIP(string ip)
    {
        if (_socketMessageHandler != null)
        {
            _socketMessageHandler.SetIP(ip);
        }
        PlayerPrefs.SetString("SavedIP", ip);
    }

    /// <summary>
    /// Writing the field texts fires their change listeners before the final SetIP stores the
    /// default.
    /// </summary>
    public void ResetIP()
    {
        var ip = "127.0.0.1";
        var ipParts = ip.Split(".");
        for (int i = 0; i < ipParts.Length; i++)
        {
            _inputFields[i].text = ipParts[i];
        }
        SetIP(ip);
    }
}
