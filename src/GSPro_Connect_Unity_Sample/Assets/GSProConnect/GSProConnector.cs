/*
 * Connects a TCP socket to a remote game over JSON. Outgoing shot data is serialized and written
 * through SocketManager. Incoming bytes are collected, split into complete JSON objects and
 * dispatched by response code to each registered IGSProMessageHandler. Start registers this
 * component with SocketManager, which then delivers connection changes and received bytes through
 * the ISocketMessageHandler callbacks. ConnectToGSPro reads _host and _port when it is called, so
 * SetIP and SetPort only take effect if they run before it.
 */
using System.Collections.Generic;
using System.Text;
using Velsalio.Services;
using Newtonsoft.Json;
using UnityEngine;

public class GSProConnector : MonoBehaviour, ISocketMessageHandler
{
    /// <summary>
    /// Created on the first AddHandler call; each dispatch path checks for null, so events that
    /// arrive before any registration are dropped.
    /// </summary>
    private List<IGSProMessageHandler> m_Handlers;
    public string _host = "127.0.0.1";
    public int _port = 921;

    public readonly string k_DeviceID = "DorvoRix";
    public readonly string k_Units = "Yards";
    public readonly string k_APIversion = "1";

    private bool m_IsConnected;
    public bool IsConnected => m_IsConnected;

    void Start()
    {
        SocketManager.AddHandler(this);
    }

    public void AddHandler(IGSProMessageHandler handler)
    {
        if (m_Handlers == null)
        {
            m_Handlers = new List<IGSProMessageHandler>();
        }

        m_Handlers.Add(handler);
    }

    public void RemoveHandler(IGSProMessageHandler handler)
    {
        if (m_Handlers != null && m_Handlers.Contains(handler))
        {
            m_Handlers.Remove(handler);
        }
    }

    public void ConnectToGSPro()
    {
        Debug.Log($"Trying to connect to GSPro :: IP {_host}, Port {_port}");
        SocketManager.StartClient(_host, _port);
    }

    /// <summary>
    /// The shot is serialized with Newtonsoft.Json and sent as ASCII bytes; any exception is logged
    /// and not rethrown, so the caller gets no failure signal.
    /// </summary>
    public void SendMessage(GSPro.ShotData shotData)
    {
        try
        {
            string jsonShotData = JsonConvert.SerializeObject(shotData);
            SocketManager.SendMessage(Encoding.ASCII.GetBytes(jsonShotData));
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// The flag is set before handlers are notified, so a handler reading IsConnected inside its
    /// callback sees the new state.
    /// </summary>
    public void OnTCPConnectStateChanged(bool isConnect)
    {
        m_IsConnected = isConnect;

        Debug.Log($"OnTCPConnectStateChanged : {IsConnected}");

        if (m_Handlers != null)
        {
            for (int i = 0; i < m_Handlers.Count; i++)
            {
                m_Handlers[i].OnTCPCOnnectionStateChanged(isConnect);
            }
        }
    }

    /// <summary>
    /// Static, so every instance of this component shares the partial text; bytes wait here until a
    /// closing brace completes an object.
    /// </summary>
    static StringBuilder _buffer = new StringBuilder();

    /// <summary>
    /// Each call appends the new bytes, extracts at most one complete object, dispatches it by
    /// Code, then recurses with length 0 to drain further buffered objects. If no complete object
    /// is buffered, GetJsonResponse returns an empty string and leaves the partial text in place
    /// for the next call.
    /// </summary>
    public void OnRecievedMessage(byte[] message, int length)
    {
        try
        {
            _buffer.Append(Encoding.UTF8.GetString(message, 0, length));

            var responseData = JsonConvert.DeserializeObject<GSPro.ResponseData>(GetJsonResponse(_buffer));
            if (responseData != null)
            {
                switch (responseData.Code)
                {
                    case 200:
                        if (m_Handlers != null)
                        {
                            // Iterating from the end means a handler that removes itself during
                            // this callback does not cause another handler to be skipped.
                            for (int i = m_Handlers.Count - 1; i >= 0; i--)
                            {
                                m_Handlers[i].OnResponseMessage(200, responseData.Message);
                            }
                        }
                        break;

                    case 201:
                        if (responseData.Player != null && m_Handlers != null)
                        {
                            for (int i = 0; i < m_Handlers.Count; i++)
                            {
                                m_Handlers[i].OnPlayerInfoMessage(responseData.Player);
                            }
                        }
                        break;

                    case 202:
                        if (m_Handlers != null)
                        {
                            for (int i = 0; i < m_Handlers.Count; i++)
                            {
                                m_Handlers[i].OnReadySignal();
                            }
                        }
                        break;

                    case 203:
                        if (m_Handlers != null)
                        {
                            for (int i = 0; i < m_Handlers.Count; i++)
                            {
                                m_Handlers[i].OnRoundEndedSignal();
                            }
                        }
                        break;

                    default:
                        if (m_Handlers != null)
                        {
                            for (int i = 0; i < m_Handlers.Count; i++)
                            {
                                m_Handlers[i].OnResponseMessage(responseData.Code, responseData.Message);
                            }
                        }
                        break;
                }

                // The next response may be in the buffer already.
                OnRecievedMessage(message, 0);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Finds the first '{' and walks forward counting brace depth until it returns to zero, then
    /// cuts that span out of the buffer and returns it. For example, with {"Code":200}{"Co the
    /// depth reaches zero at index 11, the first 12 characters are returned and removed, and {"Co
    /// stays buffered. Returns an empty string and leaves the buffer unchanged when there is no '{'
    /// or the object is not yet closed.
    /// </summary>
    private string GetJsonResponse(StringBuilder buffer)
    {
        string bufferString = buffer.ToString();

        //Check if whole Json is there
        int leftBrace = bufferString.IndexOf('{');
        if (leftBrace == -1) return string.Empty;

        int rightBrace = -1;
        int indentLevel = 0;
        for (int i = leftBrace; i < bufferString.Length; i++)
        {
            if (bufferString[i] == '{')
            {
                indentLevel++;
            }

            if (bufferString[i] == '}')
            {
                indentLevel--;
            }

            if (indentLevel == 0)
            {
                rightBrace = i;
                break;
            }
        }

        if (rightBrace == -1) return string.Empty;

        string result = bufferString.Substring(leftBrace, (rightBrace - leftBrace + 1));
        buffer.Remove(leftBrace, (rightBrace - leftBrace + 1));

        Debug.Log(result);

        return result;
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
