/*
 * Sends one ball-data shot to GSPro and keeps resending it until a 200 reply arrives. The
 * constructor registers the object as a connector handler and builds its own ShotData carrying
 * ball data only. Send posts the message and starts WaitForResponse, which waits three 150 ms
 * steps (450 ms in all) and calls Send again unless the token was cancelled; a 200 reply cancels
 * the token and unregisters the object. When the connector is down, Send cancels instead, and a
 * later reconnect creates a new token and sends again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Velsalio.Services;
using UnityEngine;

public class GSProShotMessage : IGSProMessageHandler
{
    private GSPro.ShotData m_ShotData;
    private GSProConnector m_GSProConnector;

    private CancellationTokenSource m_CancellationTokenSource = new CancellationTokenSource();

    public GSProShotMessage(GSProConnector connector, GSPro.BallData ballData, int shotNumber)
    {
        m_GSProConnector = connector;
        m_GSProConnector.AddHandler(this);

        m_ShotData = new GSPro.ShotData
        {
            DeviceID = connector.k_DeviceID,
            Units = connector.k_Units,
            APIversion = connector.k_APIversion,
        };
        m_ShotData.ShotNumber = shotNumber;
        m_ShotData.BallData = ballData;

        m_ShotData.ShotDataOptions = new GSPro.ShotDataOptions();
        m_ShotData.ShotDataOptions.ContainsBallData = true;
        m_ShotData.ShotDataOptions.ContainsClubData = false;

        m_ShotData.ShotDataOptions.LaunchMonitorIsReady = false;
        m_ShotData.ShotDataOptions.LaunchMonitorBallDetected = false;

        m_ShotData.ShotDataOptions.IsHeartBeat = false;
    }

    public void OnPlayerInfoMessage(GSPro.Player player)
    {
    }

    public void OnReadySignal()
    {
    }

    /// <summary>
    /// Any 200 reply on the connector counts as the acknowledgement, whichever message it answers.
    /// </summary>
    public void OnResponseMessage(int code, string message)
    {
        if (code == 200)
        {
            m_GSProConnector.RemoveHandler(this);
            m_CancellationTokenSource.Cancel();
        }
    }

    public void OnRoundEndedSignal()
    {
    }

    public void OnTCPCOnnectionStateChanged(bool isConnected)
    {
        // Sending stopped while disconnected; it goes on once connected again.
        if (isConnected && m_CancellationTokenSource.IsCancellationRequested)
        {
            m_CancellationTokenSource = new CancellationTokenSource();
            Send();
        }
    }

    public void Send()
    {
        if(m_GSProConnector != null && m_GSProConnector.IsConnected)
        {
            m_GSProConnector.SendMessage(m_ShotData);
            // The returned task is not awaited; it runs on its own and ends by exception at its
            // next check once the token is cancelled.
            WaitForResponse(m_CancellationTokenSource.Token);
        }
        else
        {
            m_CancellationTokenSource.Cancel();
        }
    }

    private async Task WaitForResponse(CancellationToken cancellationToken)
    {
        const int time = 150;
        for (int i = 0; i < 3; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Task.Delay(time);
        }

        Debug.Log("[##] Couldn't get a ack message from GSPro. Retry send shot message!");
        Send();
    }
}
