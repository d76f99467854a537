/*
 * Measures round-trip time by sending timestamped ping packages through the current match and
 * averaging the first four matching returns. CheckPing starts a coroutine on a caller-supplied
 * MonoBehaviour that registers OnPingPackageReceived, resets the counters and sends a ping every
 * 0.025 seconds while IsPinging holds. Once enough returns arrive, the handler stores the average
 * in Ping, sets IsValid, calls the optional callback and unregisters itself; the send loop then
 * ends on its next resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerPing
{
    private const int pingsRequired = 4;
    private const float pingInterval = 0.025f;

    public TimeSpan Ping { get; private set; }

    public bool IsValid { get; private set; }

    public bool IsPinging { get; private set; }

    private int pingsCounter;
    /// <summary>
    /// Sum of round-trip milliseconds over matched returns, divided by pingsRequired at the end.
    /// </summary>
    private int pingsTime;
    private List<long> pings;
    private Action<TimeSpan> resultCallback;

    private Coroutine checkPingCoroutine;
    private MonoBehaviour pingCoroutineRunner;

	public MultiplayerPing()
	{
        this.IsValid = false;
        this.IsPinging = false;
        this.Ping = new TimeSpan();
	}
	
    public void CheckPing(MonoBehaviour coroutineRunner, Action<TimeSpan> resultCallback = null)
    {
        this.pingCoroutineRunner = coroutineRunner;
        this.checkPingCoroutine = this.pingCoroutineRunner.StartCoroutine(CheckPing(resultCallback));
    }

    public void StopPinging()
    {
        if (IsPinging && this.pingCoroutineRunner != null)
        {
            // Only the send loop is halted; IsPinging and the event registration stay as they are.
            this.pingCoroutineRunner.StopCoroutine(this.checkPingCoroutine);
        }
    }

    public void OnPingPackageReceived(PingPackage package)
    {
        // pings is created when the coroutine starts, so this handler relies on CheckPing having
        // run and on Instance being set.
        bool isLocal = package.sender == MultiplayerMatch.Instance.LocalPlayerId;

        DDebug.Log("OnPingPackageReceived:  is local user = " + isLocal + " contains timestamp " + package.timeStamp + "? " + pings.Contains(package.timeStamp), LogTags.defaultTag);

        // Only packages carrying the local id and a timestamp this object sent count; a timestamp
        // stays in the list, so each further copy of it counts again.
        if (isLocal && pings.Contains(package.timeStamp))
        {
            pingsCounter++;
            this.pingsTime += (int)(MultiplayerDataPackage.TimeStamp - package.timeStamp);
            DDebug.Log("OnPingPackageReceived: " + pingsCounter + "/" + pingsRequired, LogTags.pvp);

            if (pingsCounter >= pingsRequired)
            {
                // Integer average in milliseconds: returns of 40, 50, 60 and 51 ms sum to 201, and
                // 201 / 4 gives 50 ms.
                Ping = new TimeSpan(0, 0, 0, 0, pingsTime / pingsRequired);

                this.IsValid = true;
                this.IsPinging = false;

                if (this.resultCallback != null)
                {
                    this.resultCallback(Ping);
                }

                DDebug.Log("Pinging finished: ping = " + this.Ping, LogTags.pvp);

                EvtBase<EvtDelegate<PingPackage>>.Unregister(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, OnPingPackageReceived);
            }
        }
    }

    private IEnumerator CheckPing(Action<TimeSpan> resultCallback = null)
    {
        var delay = new WaitForSeconds(pingInterval);

        this.IsValid = false;
        this.IsPinging = false;

        if (!this.IsPinging)
        {
            DDebug.Log("Pinging started", LogTags.pvp);

            EvtBase<EvtDelegate<PingPackage>>.Register(MultiplayerMatch.EVENT_PACKAGE_RECEIVED, OnPingPackageReceived);

            this.IsPinging = true;

            this.pings = new List<long>(pingsRequired);
            this.pingsCounter = 0;
            this.pingsTime = 0;
            this.resultCallback = resultCallback;
        }

        while (this.IsPinging)
        {
            SendPingPackage();
            yield return delay;
        }
    }

    private void SendPingPackage()
    {
        var pingPackage = new PingPackage();

        DDebug.Log("Pinging send next package", LogTags.pvp);

        pingPackage.timeStamp = MultiplayerDataPackage.TimeStamp;
        this.pings.Add(pingPackage.timeStamp);

        MultiplayerMatch.Instance.SendDataPackage(pingPackage, true);
    }
}
