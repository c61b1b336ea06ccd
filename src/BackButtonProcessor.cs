/*
 * Each frame, an Escape press runs the newest registered back action.
 */
using UnityEngine;

public class BackButtonProcessor : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonComponent.ActivateBackButton();
        }
    }
}
