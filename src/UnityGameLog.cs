/*
 * Routes the simulation's ILog messages to the Unity console at the matching severity: log,
 * warning or error.
 */
using Dalvodor.Lockstep.Simulation;
using UnityEngine;

public class UnityGameLog : MonoBehaviour, ILog
{
    public void Log(string message)
    {
        Debug.Log(message);
    }

    public void LogWarning(string warningMessage)
    {
        Debug.LogWarning(warningMessage);
    }

    public void LogError(string errorMessage)
    {
        Debug.LogError(errorMessage);
    }
}
