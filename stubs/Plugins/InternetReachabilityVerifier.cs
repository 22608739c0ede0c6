// Stand-in for the InternetReachabilityVerifier plug-in (the plug-in is not here): really checks the network with a request.
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status { Offline, PendingVerification, Error, NetVerified }

    public delegate void StatusChangedDelegate(Status newStatus);
    public StatusChangedDelegate statusChangedDelegate;

    public Status status = Status.Offline;

    const string checkUrl = "http://connectivity.example/generate_204";
    const float checkInterval = 5f;

    IEnumerator Start()
    {
        SetStatus(Status.PendingVerification);
        while (true)
        {
            UnityWebRequest request = UnityWebRequest.Get(checkUrl);
            request.timeout = 10;
            yield return request.SendWebRequest();
            SetStatus(request.responseCode == 204 ? Status.NetVerified : request.isNetworkError ? Status.Offline : Status.Error);
            request.Dispose();
            yield return new WaitForSeconds(checkInterval);
        }
    }

    void SetStatus(Status newStatus)
    {
        if (status == newStatus) return;
        status = newStatus;
        if (statusChangedDelegate != null) statusChangedDelegate(newStatus);
    }
}
