/*
 * Shows the collected-shard count as a sprite animation and completes the level's collection at
 * six shards. collectShard raises level.gemsCollected and queues a seven-frame run for the new
 * count, and FixedUpdate plays that run at three steps per frame. Once six shards are in,
 * FixedUpdate plays the completion loop and glow. shake jolts the counter with a fading cosine.
 */
using UnityEngine;
using System;

public class ShardCounter : MonoBehaviour
{
	public Sprite[] sprites;
	public Sprite[] completedSprites;
	public GameObject[] facePositions;
	
	public GameObject finalGlow;
	public Sprite[] finalGlowSprites;
	public GameObject[] whiteTop; 
	
	private UnityEngine.UI.Image displayImage;
	
	private int startFrame;
	private int animTimer = 0;
	private int[] whiteTopFrames = new int[]{22,29,36};
	
	private int shakeTimer = 0;
	private float shakeAmplitude;
	private Vector3 shakeDirection;
	private Vector3 position;
	
	private int completeTimer = 0;
	
	[ContextMenu("Sort Frames by Name")]
	public void DoSortFrames()
	{
		System.Array.Sort(this.sprites, (a, b) => a.name.CompareTo(b.name));
		System.Array.Sort(this.completedSprites, (a, b) => a.name.CompareTo(b.name));
		Debug.Log(this.gameObject.name + ".frames have been sorted alphabetically.");
	}
	
	// Use this for initialization
	void Start () {
		displayImage = GetComponent<UnityEngine.UI.Image>();
		position = transform.position;
		
		finalGlow.SetActive(false);
	}
	
	void FixedUpdate () {
		if(animTimer > 0){
			// The run for a count n starts at frame n*7+1. For example, going from 2 to 3 gems
			// plays frames 15 to 21, each held for three steps.
			int currentFrame = startFrame+((animTimer-1)/3);
			displayImage.sprite = sprites[currentFrame];
			// whiteTopFrames match the first frame of the runs for the fourth, fifth and sixth
			// shard (3*7+1 = 22, and so on), so each white top appears as its run starts.
			if(GameController.instance.level.gemsCollected >= 4 && currentFrame == whiteTopFrames[GameController.instance.level.gemsCollected-4]){
				whiteTop[GameController.instance.level.gemsCollected-4].SetActive(true);
			}
			
			if((animTimer-1)/3 == 6){
				animTimer = 0;
			}else animTimer++;
		}
		
		if(shakeTimer>0){
			// Amplitude falls by 0.4 per step, so the default of 15.5 stops after 39 steps and the
			// start position is restored.
			transform.position = position + shakeDirection*(Mathf.Cos((float)shakeTimer/1.0f)*shakeAmplitude);
			shakeTimer++;
			shakeAmplitude-=0.4f;
			if(shakeAmplitude <= 0.0f){
				shakeTimer = 0;
				transform.position = position;
			}
		}
		
		if(completeTimer>0 && animTimer==0){
			if(completeTimer/2<completedSprites.Length) displayImage.sprite = completedSprites[completeTimer/2%completedSprites.Length];
			else displayImage.sprite = sprites[41];
			
			finalGlow.SetActive(true);
			// The glow ping-pongs through sprites 0, 1, 2, 3, 2, 1 at three steps per sprite.
			// Completion waits for any running collection animation to finish.
			if(completeTimer/3%6 <=3){
				finalGlow.GetComponent<UnityEngine.UI.Image>().sprite = finalGlowSprites[completeTimer/3%6];
			}else{
				finalGlow.GetComponent<UnityEngine.UI.Image>().sprite = finalGlowSprites[6-completeTimer/3%6];
			}
			
			completeTimer++;
		}
	}
	
	public void collectShard (int value, bool playAnim=true) {
		// A shard arriving during an animation ends it at its last frame and is counted too.
		if(animTimer>0){
			displayImage.sprite = sprites[startFrame+6];
			if(GameController.instance.level.gemsCollected >= 4) whiteTop[GameController.instance.level.gemsCollected-4].SetActive(true);
		}
		
		// startFrame uses the count before value is added.
		startFrame = GameController.instance.level.gemsCollected*7+1;
		GameController.instance.level.gemsCollected+=value;
		
		if(GameController.instance.level.gemsCollected>=6){
			GameController.instance.level.exit.activate(playAnim);
			completeTimer = 1;
		}
		
		if(playAnim) animTimer = 1;
		else{
			displayImage.sprite = sprites[startFrame+6];
			if(GameController.instance.level.gemsCollected >= 4){
				whiteTop[GameController.instance.level.gemsCollected-4].SetActive(true);
			}
		}
	}
	
	public void shake(Vector3 dir, float amplitude = 15.5f){
		shakeTimer = 1;
		
		shakeDirection = dir;
		shakeAmplitude = amplitude;
	}
}
