using System.Collections.Generic;
using Velsalio.Services;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using CGI_CSharpClient;
using System;
using System.Text;

public class CGConnector : MonoBehaviour, ISocketMessageHandler
{
    public string _host = "127.0.0.1";
    public int _port = 4356;
    public readonly string k_DeviceID = "YOUR_DEVICE_ID";
    public readonly string k_AuthenticationKey = "YOUR_AUTHENTICATION_KEY";
    private readonly StringBuilder _messageCache = new StringBuilder();
    List<ICGMessageHandler> m_Handlers;

    bool m_IsConnected;

    public bool IsConnected => m_IsConnected;

    void Start()
    {
        // Registers this component to receive connection and message callbacks.
        SocketManager.AddHandler(this);
    }

    public void AddHandler(ICGMessageHandler handler)
    {
        // The list is created on first use; until then, events reach no handlers.
        if (m_Handlers == null)
        {
            m_Handlers = new List<ICGMessageHandler>();
        }

        m_Handlers.Add(handler);
    }

    public void RemoveHandler(ICGMessageHandler handler)
    {
        if (m_Handlers != null && m_Handlers.Contains(handler))
        {
            m_Handlers.Remove(handler);
        }
    }

    public async void ConnectToCreativeGolf()
    {
        Debug.Log($"Trying to connect to CreativeGolf :: IP {_host}, Port {_port}");
        await SocketManager.StartClient(_host, _port);
    }

    public void Disconnect()
    {
        SocketManager.Disconnect();
    }

    public void SendMessage(string jsonMessage)
    {
        SendJson(jsonMessage, true);
    }

    private void SendJson(string jsonMessage, bool logMessage)
    {
        try
        {
            // Each message is encoded and ended with a newline, the same framing the receive side
            // splits on.
            string modifiedMessage = Utils.EncodeText(jsonMessage) + Environment.NewLine;
            SocketManager.SendMessage(Encoding.UTF8.GetBytes(modifiedMessage));
            Debug.Log("SendMessage:: " + (logMessage ? jsonMessage : "[authentication]"));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void OnTCPConnectStateChanged(bool isConnect)
    {
        // State is stored before handlers run, so IsConnected already holds the new value inside
        // their callbacks.
        m_IsConnected = isConnect;
        Debug.Log($"OnTCPConnectStateChanged : {IsConnected}");

        if (m_Handlers != null)
        {
            for (int i = 0; i < m_Handlers.Count; i++)
            {
                m_Handlers[i].OnTCPCOnnectionStateChanged(isConnect);
            }
        }

        // Authentication is sent on every successful connect, after handlers have been notified.
        if (isConnect)
        {
            string jsonForAuthentication =
                CGI.CreateJSONForAuthentication(k_AuthenticationKey, k_DeviceID);

            // Logging is turned off here so the authentication key and device ID never reach the
            // log.
            SendJson(jsonForAuthentication, false);
        }
    }

    public void OnRecievedMessage(byte[] message, int length)
    {
        // Socket reads can end mid-line, so each chunk is added to the unfinished tail left from
        // the previous read before splitting.
        _messageCache.Append(Encoding.UTF8.GetString(message, 0, length));

        var (messages, incompleteMessage) = Utils.SplitToCompletedLines(_messageCache.ToString());

        for (int messageIndex = 0; messageIndex < messages.Length; messageIndex++)
        {
            var recievedMsg = messages[messageIndex];
            var (isSuccess, jsonMsg) = Utils.DecodeText(recievedMsg);

            if (isSuccess)
            {
                Debug.Log($"RECIEVED MESSAGE: {jsonMsg}");
                try
                {
                    dynamic root = JsonConvert.DeserializeObject(jsonMsg);

                    // 메시지가 JSON 형식에 맞는지 확인
                    if (root == null)
                    {
                        // JSON 파싱 실패 시 처리
                        Debug.LogError("Error in parsing: Root object is null");
                    }
                    else
                    {
                        // A missing or mistyped SHOT_ENV field throws here; the catch below skips
                        // only this line and the loop goes on with the rest.
                        CGI.ShotEnvironment shotEnvironment = default(CGI.ShotEnvironment);
                        shotEnvironment.windSpeedMs = root.SHOT_ENV.WindSpeed;
                        shotEnvironment.windDirAngleDeg = root.SHOT_ENV.WindDirAngle;
                        shotEnvironment.elevationM = root.SHOT_ENV.Elevation;
                        shotEnvironment.ballSurface = root.SHOT_ENV.BallSurface;
                        shotEnvironment.useTee = root.SHOT_ENV.UseTee;
                        shotEnvironment.club = root.SHOT_ENV.Club;
                        shotEnvironment.rightHanded = root.SHOT_ENV.RightHand;
                        shotEnvironment.distanceToTarget = root.SHOT_ENV.DistanceToTarget;

                        if (m_Handlers != null)
                        {
                            for (int i = 0; i < m_Handlers.Count; i++)
                            {
                                m_Handlers[i].OnShotEnvironmentMessage(shotEnvironment);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else
            {
                // A line that fails to decode is logged and skipped.
                Debug.LogError(jsonMsg);
            }
        }

        // Only the unfinished tail is kept, so completed lines are never handled twice and a
        // partial line waits for the rest of its bytes.
        _messageCache.Clear();
        _messageCache.Append(incompleteMessage);
    }

    public void OnSendMessage(byte[] message, int length)
    {
    }

    public void SetIP(string ip)
    {
        _host = ip;
    }
    
    public void SetPort(int port)
    {
        _port = port;
    }
}
