/*
 * Runs a single static TCP client, shared by the whole app through a singleton MonoBehaviour.
 * StartClient connects and notifies ISocketMessageHandler objects. It then starts a coroutine that
 * drains a static byte queue every 15 ms of real time, and loops reading into a shared buffer,
 * passing each chunk to handlers until the link drops. Disconnect closes the client and tells
 * handlers the connection is down; SendMessage writes directly and reports what it sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using UnityEngine;
using Velsalio;

namespace Velsalio.Services
{
    public class SocketManager : SingletonMonoBehaviour<SocketManager>
    {
        /// <summary>
        /// Static, so handlers persist across instances; the list is created on the first
        /// AddHandler call and never cleared.
        /// </summary>
        static List<ISocketMessageHandler> m_Handlers = null;
        static Queue<byte[]> m_Queue = new Queue<byte[]>();
        private static TcpClient m_Client;
        private static NetworkStream m_Stream;
        static bool m_IsConnected;
        /// <summary>
        /// Reused for every read; handlers receive it with a byte count and must copy what they
        /// keep before the next read overwrites it.
        /// </summary>
        static byte[] responseData = new byte[256];
        /// <summary>
        /// Uses a real-time wait, so queue draining is unaffected by Time.timeScale.
        /// </summary>
        static WaitForSecondsRealtime m_WaitForSeconds = new WaitForSecondsRealtime(0.015f);

        public static void AddHandler(ISocketMessageHandler handler)
        {
            if (m_Handlers == null)
            {
                m_Handlers = new List<ISocketMessageHandler>();
            }
            m_Handlers.Add(handler);
        }
        
        public static void RemoveHandler(ISocketMessageHandler handler)
        {
            if (m_Handlers != null && m_Handlers.Contains(handler))
            {
                m_Handlers.Remove(handler);
            }
        }

        /// <summary>
        /// The host must be a literal IP address, since IPAddress.Parse does not resolve names. A
        /// read of 0 bytes means the peer closed, which calls Disconnect and ends the loop; an
        /// IOException does the same. Other exceptions are only logged.
        /// </summary>
        public static async Task StartClient(string host, int port)
        {
            try
            {
                using (m_Client = new TcpClient())
                {
                    await m_Client.ConnectAsync(IPAddress.Parse(host), port);
                    m_Stream = m_Client.GetStream();
                    if (m_Handlers != null)
                    {
                        for (int i = 0; i < m_Handlers.Count; i++)
                        {
                            m_Handlers[i].OnTCPConnectStateChanged(true);
                        }
                    }

                    m_IsConnected = true;
                    Instance.StartCoroutine(HandleMessageQueue());
                    try
                    {
                        while (m_IsConnected)
                        {
                            var bytes = await m_Stream.ReadAsync(responseData, 0, responseData.Length);
                            if (bytes > 0)
                            {
                                for (int i = 0; m_Handlers != null && i < m_Handlers.Count; i++)
                                {
                                    m_Handlers[i].OnRecievedMessage(responseData, bytes);
                                }
                            }
                            else
                            {
                                Disconnect();
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    catch (IOException exio)
                    {
                        Debug.LogException(exio);
                        Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Handlers get OnTCPConnectStateChanged(false) on every call, even when already
        /// disconnected.
        /// </summary>
        public static void Disconnect()
        {
            if (m_Client != null)
                m_Client.Close();
            m_Stream = null;
            m_IsConnected = false;

            if (m_Handlers != null)
            {
                for (int i = 0; i < m_Handlers.Count; i++)
                {
                    m_Handlers[i].OnTCPConnectStateChanged(false);
                }
            }
        }

        /// <summary>
        /// Does nothing when no stream is open; otherwise it writes the data and then tells
        /// handlers what was sent.
        /// </summary>
        public static async Task SendMessage(byte[] data)
        {
            if (m_Stream != null)
            {
                await m_Stream.WriteAsync(data, 0, data.Length);

                if (m_Handlers != null)
                {
                    for (int i = 0; i < m_Handlers.Count; i++)
                    {
                        m_Handlers[i].OnSendMessage(data, data.Length);
                    }
                }
            }
        }

        static async Task WriteMessage(byte[] data)
        {
            if (m_Stream != null)
            {
                await m_Stream.WriteAsync(data, 0, data.Length);

                if (m_Handlers != null)
                {
                    for (int i = 0; i < m_Handlers.Count; i++)
                    {
                        m_Handlers[i].OnSendMessage(data, data.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Sends at most one queued message per tick and ends once m_IsConnected turns false; each
        /// write is started without waiting for it to finish.
        /// </summary>
        static IEnumerator HandleMessageQueue()
        {
            while (m_IsConnected)
            {
                if (m_Queue.Count > 0)
                {
                    WriteMessage(m_Queue.Dequeue());
                }
                
                yield return m_WaitForSeconds;
            }
        }
    }
}
