/*
 * Keeps one static stack of back actions shared by all instances; enabled components push their
 * action, disabled ones remove it, and ActivateBackButton invokes only the newest non-null entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BackButtonComponent : MonoBehaviour
{
    public UnityEvent OnBackButton;
    private static List<System.Action> backStack = new List<System.Action>();
    private System.Action backAction;
    public bool registerOnEnable = true;

    /// <summary>
    /// Returns false when the stack holds no non-null action, letting callers fall back to other
    /// handling.
    /// </summary>
    public static bool ActivateBackButton()
    {
        for (int i = backStack.Count-1; i >= 0; i--)
        {
            if (backStack[i] != null)
            {
                backStack[i]();
                return true;
            }
        }
        return false;
    }

    private void OnEnable()
    {
        if (registerOnEnable)
        {
            Register();
        }
    }

    private void OnDisable()
    {
        if (registerOnEnable)
        {
            Unregister();
        }
    }

    public override string ToString()
    {
        return "BackButtonComponent: " + gameObject.name;
    }

    public void Register()
    {
        // The delegate is created once and cached so Unregister removes the same instance Register
        // added; registering twice adds two entries and each Unregister removes one.
        if (backAction == null)
        {
            backAction = () =>
            {
                OnBackButton.Invoke();
            };
        }
        backStack.Add(backAction);
    }

    public void Unregister()
    {
        if (backAction == null)
        {
            backAction = () =>
            {
                OnBackButton.Invoke();
            };
        }
        backStack.Remove(backAction);
    }
}
