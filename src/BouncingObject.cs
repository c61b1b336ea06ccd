/*
 * Moves the object back and forth along bounceDirection with an endlessly looping DOTween
 * sequence. Start builds the sequence paused and plays it unless scriptEnabled is set, in which
 * case Play must be called from elsewhere. Play waits initializationDelay seconds first when that
 * is non-zero. OnDestroy rewinds the sequence to its start before killing it, which returns the
 * object to where it began.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class BouncingObject : MonoBehaviour {
	public Vector3 bounceDirection;
	public float bounceHeight = 20f;
	
	public float bounceTime = 1f;
	public Ease bounceEase = Ease.Linear;
	public LoopType bounceLoop = LoopType.Yoyo;
	public bool timeScaleIndependant = true;
	
	public float bounceDelay;
	public float initializationDelay;
	public bool scriptEnabled;
	
	public bool playing {get; set;}
	
	Sequence bounceSequence;
	Tweener bounceTween;
	
	void Start()
	{
		this.Initialize();
		
		if(this.scriptEnabled) {
			return; 
		}
		
		this.Play();
	}
	
	void OnDestroy()
	{
		if(null != bounceSequence) {
			this.bounceSequence.Goto(0);
			this.bounceSequence.Kill();
			this.bounceSequence = null;
		}
	}
	
	IEnumerator DelayPlay() {
		yield return new WaitForSeconds(this.initializationDelay);
		this.bounceSequence.Play();
		this.playing = true;
	}
	
	public void Initialize()
	{
		this.bounceSequence = DOTween.Sequence();
			
		// SetRelative makes the move an offset from the current local position: a direction of
		// (0,1,0) with height 20 rises 20 units over bounceTime, and the Yoyo loop brings it back
		// down.
		this.bounceTween = this.transform.DOLocalMove(bounceDirection * bounceHeight, bounceTime).SetRelative(true).SetEase(bounceEase).SetUpdate(this.timeScaleIndependant);
		this.bounceSequence.Join(this.bounceTween);
		this.bounceSequence.SetLoops(-1, bounceLoop);
		this.bounceSequence.SetUpdate(this.timeScaleIndependant); 
		this.bounceSequence.SetDelay(this.bounceDelay);
		
		if(!this.playing) {
			this.bounceSequence.Pause();
		}
	}
	
	public void Reset() {
		this.bounceSequence.Goto(0);
		this.playing = false;
	}
	
	public void Play() {
		if(this.initializationDelay == 0) {
			this.bounceSequence.Play();
			this.playing = true;
		}
		else {
			StartCoroutine(DelayPlay());
		}
	}
}
