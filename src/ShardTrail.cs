/*
 * Draws a flying trail from a collected shard to its place on the shard counter. create turns the
 * shard's position on its cube face into a centre-origin screen position and sets the target, the
 * layering and the curve. FixedUpdate moves the head with rising speed and lays stretched segments
 * between head positions, each fading out over nine steps. On arrival it counts the shard, shakes
 * the counter and spawns an impact, then destroys itself 60 steps later.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ShardTrail : MonoBehaviour {
	public Sprite[] sprites;
	
	private Vector3 headPos, headTarget;
	
	private int timer =0;
	private List<GameObject> trailParts = new List<GameObject>();
	private List<int> times = new List<int>();
	
	private float speed = 10;
	private bool first = true;
	private float factor;
	
	private bool curve1 = true;
	
	// Use this for initialization
	void Start () {
		
		// create sets curve1 right after Instantiate and before Start runs, so the random choice
		// decides the starting factor.
		if(curve1) factor = 0.0f;
		else factor = 2.0f;
	}
	
	void FixedUpdate () {
		Vector3 diff = (headTarget - headPos);
		
		// Arrival means coming within 50 units, compared as squared distance. The timer gate makes
		// arrival fire only once.
		if(hasReachedTargetTimer == 0 && diff.sqrMagnitude < Mathf.Pow(50, 2)){
			hasReachedTargetTimer = 1;
			GameController.instance.UI_shardCounter.collectShard(1, true);
		
			GameController.instance.UI_shardCounter.shake(diff.normalized);
		
			// The impact is placed 1.5 times the counter-to-target offset out from the counter.
			Vector3 d = GameController.instance.UI_shardCounter.transform.localPosition + (headTarget-GameController.instance.UI_shardCounter.transform.localPosition)*1.5f;
			GameObject part = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().hexagonalImpactParticles, 0, d, GameController.instance.canvas.transform);
			part.GetComponent<AnimatedParticle>().reset();
			if(!inFrontOfCube){
				part.transform.SetAsFirstSibling();
			}
		}
		
		diff.Normalize();
		
		// factor scales only horizontal motion. With curve1, it starts at 0 and rises to 1, so the
		// head moves vertically first. Otherwise it starts at 2 and falls to 1.
		diff.x*=factor;
		headPos+=diff*speed;
		
		if(curve1){
			factor+=speed/1000.0f;
			if(factor > 1.0f) factor = 1.0f;
		}else{
			factor-=speed/1000.0f;
			if(factor <1.0f) factor = 1.0f;
		}
		
		// Speed starts at 10 and reaches its cap of 100 after 18 steps.
		speed+=5;
		if(speed>100) speed = 100;
		
		if(hasReachedTargetTimer == 0){
			GameObject seg = Particles.getSharedInstance().addParticle(Particles.getSharedInstance().shardTrailParticles, 0, headPos, GameController.instance.canvas.transform);
			if(seg != null){
				if(!inFrontOfCube){
					seg.transform.SetAsFirstSibling();
				}
			
				if(trailParts.Count == 0){
					Quaternion rot = Quaternion.Euler(new Vector3(0, 0, 0));
					seg.transform.localRotation = rot;
				
					seg.transform.localScale = new Vector3(3, 7.1f, 3);
				}else{
					Vector3 segDiff = (headPos - trailParts[trailParts.Count-1].transform.localPosition);
				
					float radians = -Mathf.Atan2(segDiff.y, -segDiff.x) - Mathf.PI/2;
					Quaternion rot = Quaternion.Euler(new Vector3(0, 0, radians*180/Mathf.PI));
					seg.transform.localRotation = rot;
				
					// Each segment is rotated toward the previous one and stretched to fill the
					// gap. For example, a 39-unit gap gives a y scale of 4.
					seg.transform.localScale = new Vector3(3, segDiff.magnitude/(9.75f), 3);
				}
			
				trailParts.Add(seg);
				seg.GetComponent<UnityEngine.UI.Image>().sprite = sprites[0];
				times.Add(0);
			
				if(first){
					seg.GetComponent<UnityEngine.UI.Image>().enabled = false;
					first = false;
				}else seg.GetComponent<UnityEngine.UI.Image>().enabled = true;
			}
		}
		
		// The loop runs backward so removals don't skip entries. Each segment changes sprite at 3
		// and 6 steps and is hidden at 9.
		for(int i=trailParts.Count-1; i>=0; i--){
			times[i]++;
			
			if(times[i] == 3){
				trailParts[i].GetComponent<UnityEngine.UI.Image>().sprite = sprites[1];
			}
			
			if(times[i] == 6){
				trailParts[i].GetComponent<UnityEngine.UI.Image>().sprite = sprites[2];
			}
			
			if(times[i] == 9){
				trailParts[i].SetActive(false);
				trailParts.Remove(trailParts[i]);
				times.Remove(times[i]);
			}
		}
		
		timer++;
		
		if(hasReachedTargetTimer > 0){
			hasReachedTargetTimer++;
			
			if(hasReachedTargetTimer == 60){
				for(int i=0; i<trailParts.Count; i++){
					trailParts[i].SetActive(false);
					// Images are re-enabled as the parts are deactivated, undoing the hidden first
					// segment.
					trailParts[i].GetComponent<UnityEngine.UI.Image>().enabled = true;
				}
				
				Destroy(gameObject);
			}
		}
	}
	
	private int hasReachedTargetTimer = 0;
	private bool inFrontOfCube;

	public static void create (Collectible shard, int targetCubeFaceIndex) {
		Vector3 d = shard.transform.localPosition;
		d = new Vector3(d.x, d.y, 0);
		
		Matrix4x4 m = shard.gameObject.GetComponent<MovingObject>().currentFace.transform.localToWorldMatrix;
		Vector3 p = m.MultiplyPoint(d);
		
		Vector3 pp = Camera.main.WorldToScreenPoint(p);
		pp+=new Vector3(-Screen.width/2f, -Screen.height/2f, 0);

		GameObject o = Instantiate(GameController.instance.shardTrail_pref) as GameObject;
		ShardTrail t = o.GetComponent<ShardTrail>();
		t.headPos = pp;
		t.headTarget = GameController.instance.UI_shardCounter.transform.localPosition;
		t.headTarget+=GameController.instance.UI_shardCounter.facePositions[targetCubeFaceIndex].transform.localPosition*3.0f;
		
		if(targetCubeFaceIndex <= 3) t.inFrontOfCube = false;
		else t.inFrontOfCube = true;
		
		t.curve1 = (UnityEngine.Random.Range(0, 2) == 0);
	}
}
