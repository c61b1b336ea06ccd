using UnityEngine;

public class BackButtonProcessor : MonoBehaviour
{
    private void Update()
    {
        // GetKey is true on every held frame, so holding Escape fires back each frame.
        if (Input.GetKey(KeyCode.Escape))
        {
            BackButtonComponent.ActivateBackButton();
        }
    }
}
