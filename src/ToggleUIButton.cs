/*
 * Flips the target object's own active flag on every call to ToggleUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleUIButton : MonoBehaviour
{
	public GameObject toggle;

    public void ToggleUI()
	{
		toggle.SetActive(!toggle.activeSelf);
	}
}
