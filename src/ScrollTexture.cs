/*
 * Drives the material's _Offset value from 0 to 1 over scrollTime seconds while the mesh is shown,
 * then hides the mesh and resets the offset to 0. Start checks the renderer and material once and
 * stores the result in meshValid, which gates StartScroll, Stop and Update. Play starts a run at
 * once or after startDelay, and loop restarts each finished run through Play.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScrollTexture : MonoBehaviour
{
	public bool playOnStart;
	public bool loop;
	public float startDelay;

	public float scrollTime = 0.5f;
	public AnimationCurve scrollCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public MeshRenderer mesh;
	bool meshValid;
	bool scrolling;
	float scrollProgress;
	Material mat;

	void Start()
	{
		meshValid = true;

		if (mesh == null)
		{
			meshValid = false;
		}
		else
		{
			mesh.sortingLayerName = "Effects";

			mat = mesh.material;
			if (mat == null || !mat.HasProperty("_Offset"))
			{
				meshValid = false;
			}
			else
			{
				mat.SetFloat("_Offset", 0f);
			}

			mesh.enabled = false;
		}

		if (playOnStart)
		{
			Play();
		}
	}

	void Update()
	{
		if (meshValid && scrolling)
		{
			scrollProgress += Time.deltaTime;
			// Clamping holds the offset at 1 when the last frame overshoots; with scrollTime 0.5
			// and progress 0.52, t is 1 and the run ends.
			float t = Mathf.Clamp01(scrollProgress / scrollTime);

			mat.SetFloat("_Offset", t);

			if (t >= 1f)
			{
				scrolling = false;

				mat.SetFloat("_Offset", 0f);
				mesh.enabled = false;

				if (loop)
				{
					Play();
				}
			}
		}
	}

	public void Play()
	{
		if (startDelay > 0f)
		{
			StartCoroutine(StartAfterDelay());
		}
		else
		{
			StartScroll();
		}
	}

	IEnumerator StartAfterDelay()
	{
		yield return new WaitForSeconds(startDelay);

		StartScroll();
	}

	void StartScroll()
	{
		if (!meshValid)
		{
			return;
		}

		mesh.enabled = true;

		scrolling = true;
		scrollProgress = 0f;
	}

	public void Stop()
	{
		if (!meshValid)
		{
			return;
		}

		mesh.enabled = false;
		scrolling = false;
	}
}
