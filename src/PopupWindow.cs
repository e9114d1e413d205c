/*
 * Builds a tiled frame of corner and edge prefabs around a center object and animates the window
 * open and closed by scaling it. open activates the window and overlay and sets openTimer, and
 * close sets closeTimer. Update then steps the scale each frame until that timer clears, hiding
 * the window at the end of a close. With pauseMenuEffect set, the window unrolls vertically from a
 * thin strip instead of shrinking in from slightly enlarged.
 */
using UnityEngine;
using System;

public class PopupWindow : MonoBehaviour
{
	public GameObject center;
	public GameObject TL_pref, TR_pref, BL_pref, BR_pref;
	public GameObject T_nextToCorner_pref;
	public GameObject[] T_pref;
	public GameObject B_nextToCorner_pref;
	public GameObject[] B_pref;
	public GameObject L_nextToCorner_pref;
	public GameObject[] L_pref;
	public GameObject R_nextToCorner_pref;
	public GameObject[] R_pref;
	public GameObject overlay;

	/// <summary>
	/// Tile side in sprite pixels. Every piece is scaled by 3, so one tile spans 48 units along an
	/// edge.
	/// </summary>
	private float CORNER_SIZE = 16.0f;
	/// <summary>
	/// Opening shrinks from 1.13 to 1.0 at 0.035 per frame, which takes four frames. The pause
	/// variant replaces this value with 0.1.
	/// </summary>
	private float START_SCALE = 1.13f;
	
	/// <summary>
	/// A nonzero timer marks an animation in progress. open and close act only when both timers are
	/// zero, so neither interrupts the other.
	/// </summary>
	public int openTimer = 0;
	public int closeTimer = 0;
	private float scale;
	
	public float wB;
	public float hB;
	
	public bool pauseMenuEffect = false;

	// Use this for initialization
	public virtual void Awake () {
		if(pauseMenuEffect){
			START_SCALE = 0.1f;
		}
		
		build(wB, hB);
		
		setScale(START_SCALE);
	}
	
	public void build (float w, float h) {
		// The center's scale divided by 3 gives the tile count per side. For example, a scale of
		// 30 gives wB 10, which means ten top tiles and corners at x = ±10/2*16*3 = ±240.
		wB = center.transform.localScale.x/3;
		hB = center.transform.localScale.y/3;
		
		if(overlay != null){
			overlay.transform.localPosition = new Vector3(0, 0, 0);
			
			Vector3 s = overlay.transform.localScale;
			s.x = 13.8f*1;
			// Height follows the screen's height-to-width ratio so the overlay keeps the screen's
			// shape. For example, 1080 wide by 1920 high gives about 24.5.
			s.y = (float)Screen.height/(float)Screen.width*s.x;
			overlay.transform.localScale = s;
		}
		
		GameObject tl = Instantiate(TL_pref) as GameObject;
		tl.transform.SetParent(transform);
		tl.transform.localPosition = new Vector3(-(wB/2*CORNER_SIZE*3), +(hB/2*CORNER_SIZE*3), -0.5f);
		tl.transform.SetSiblingIndex(1);
		tl.transform.localScale = new Vector3(3, 3, 3);
		
		GameObject tr = Instantiate(TR_pref) as GameObject;
		tr.transform.SetParent(transform);
		tr.transform.localPosition = new Vector3((wB/2*CORNER_SIZE*3), +(hB/2*CORNER_SIZE*3), -0.5f);
		tr.transform.SetSiblingIndex(1);
		tr.transform.localScale = new Vector3(3, 3, 3);
		
		GameObject bl = Instantiate(BL_pref) as GameObject;
		bl.transform.SetParent(transform);
		bl.transform.localPosition = new Vector3(-(wB/2*CORNER_SIZE*3), -(hB/2*CORNER_SIZE*3), -0.5f);
		bl.transform.SetSiblingIndex(1);
		bl.transform.localScale = new Vector3(3, 3, 3);
		
		GameObject br = Instantiate(BR_pref) as GameObject;
		br.transform.SetParent(transform);
		br.transform.localPosition = new Vector3((wB/2*CORNER_SIZE*3), -(hB/2*CORNER_SIZE*3), -0.5f);
		br.transform.SetSiblingIndex(1);
		br.transform.localScale = new Vector3(3, 3, 3);
		
		int old = -1;
		// The two end tiles of each edge use the next-to-corner prefab. Inner tiles take a random
		// variant from 0 to 3 that differs from the previous pick, and old carries across all four
		// edges. The variant arrays therefore need at least four entries.
		for(int i=0; i<(int)hB; i++){
			GameObject l = null;
			if(i==0 || i==(int)hB-1){
				l = Instantiate(L_nextToCorner_pref) as GameObject;
			}else{
				int r = -1;
				do{
					r = UnityEngine.Random.Range(0, 4);
				}while(r==old);
				old = r;
			
				l = Instantiate(L_pref[r]) as GameObject;
			}
		
			l.transform.SetParent(transform);
			// Tiles are centred in 48-unit cells counted from the bottom. For example, hB 5 gives
			// y = -120+24 = -96, then -48, 0, 48 and 96.
			l.transform.localPosition = new Vector3(-(wB/2*CORNER_SIZE*3), -(int)(hB)*16*3/2+i*16*3+24, -0.2f);
			l.transform.SetSiblingIndex(1);
			l.transform.localScale = new Vector3(3, 3, 3);
			// Each edge mirrors one of its two end tiles, so one next-to-corner prefab serves both
			// ends.
			if(i==(int)hB-1) l.transform.localScale = new Vector3(l.transform.localScale.x, -l.transform.localScale.y, l.transform.localScale.z);
		}
		
		for(int i=0; i<(int)hB; i++){
			GameObject r = null;
			if(i==0 || i==(int)hB-1){
				r = Instantiate(R_nextToCorner_pref) as GameObject;
			}else{
				int o = -1;
				do{
					o = UnityEngine.Random.Range(0, 4);
				}while(o==old);
				old = o;
			
				r = Instantiate(R_pref[o]) as GameObject;
			}
		
			r.transform.SetParent(transform);
			r.transform.localPosition = new Vector3((wB/2*CORNER_SIZE*3), -(int)(hB)*16*3/2+i*16*3+24, -0.2f);
			r.transform.SetSiblingIndex(1);
			r.transform.localScale = new Vector3(3, 3, 3);
			if(i==0) r.transform.localScale = new Vector3(r.transform.localScale.x, -r.transform.localScale.y, r.transform.localScale.z);
		}
		
		for(int i=0; i<(int)wB; i++){
			GameObject t = null;
			if(i==0 || i==(int)wB-1){
				t = Instantiate(T_nextToCorner_pref) as GameObject;
			}else{
				int o = -1;
				do{
					o = UnityEngine.Random.Range(0, 4);
				}while(o==old);
				old = o;
			
				t = Instantiate(T_pref[o]) as GameObject;
			}
		
			t.transform.SetParent(transform);
			t.transform.localPosition = new Vector3(-(int)(wB)*16*3/2+i*16*3+24, +(hB/2*CORNER_SIZE*3), -0.2f);
			t.transform.SetSiblingIndex(1);
			t.transform.localScale = new Vector3(3, 3, 3);
			if(i==(int)wB-1) t.transform.localScale = new Vector3(-t.transform.localScale.x, t.transform.localScale.y, t.transform.localScale.z);
		}
		
		for(int i=0; i<(int)wB; i++){
			GameObject b = null;
			if(i==0 || i==(int)wB-1){
				b = Instantiate(B_nextToCorner_pref) as GameObject;
			}else{
				int o = -1;
				do{
					o = UnityEngine.Random.Range(0, 4);
				}while(o==old);
				old = o;
			
				b = Instantiate(B_pref[o]) as GameObject;
			}
		
			b.transform.SetParent(transform);
			b.transform.localPosition = new Vector3(-(int)(wB)*16*3/2+i*16*3+24, -(hB/2*CORNER_SIZE*3), -0.2f);
			b.transform.SetSiblingIndex(1);
			b.transform.localScale = new Vector3(3, 3, 3);
			if(i==0) b.transform.localScale = new Vector3(-b.transform.localScale.x, b.transform.localScale.y, b.transform.localScale.z);
		}
	}
	
	public void Update(){
		if(openTimer > 0){
			// Normal opening shrinks the scale by 0.035 per frame down to 1.0. The pause variant
			// grows it by 0.12 per frame from 0.1 and reaches 1.0 after eight frames.
			if(!pauseMenuEffect){
				scale-=0.035f;
				if(scale <= 1.0f){
					scale = 1.0f;
					openTimer = 0;
				}else openTimer++;
			}else{
				scale+=0.12f;
				if(scale >= 1.0f){
					scale = 1.0f;
					openTimer = 0;
				}
				else openTimer++;
			}
			
			setScale(scale);
		}else if(closeTimer > 0){
			// Without the pause effect, closing is immediate. With it, the scale drops 0.12 per
			// frame and the window hides once the scale reaches 0.2, which takes seven frames from
			// 1.0.
			if(!pauseMenuEffect){
				closeTimer = 0;
				gameObject.SetActive(false);
				if(overlay != null) overlay.SetActive(false);
			}else{
				scale-=0.12f;
				if(scale <= 0.2f){
					closeTimer = 0;
					gameObject.SetActive(false);
					if(overlay != null) overlay.SetActive(false);
				}else {
					closeTimer++;
				}
			}
			
			setScale(scale);
		}
	}
	
	private void setScale(float s){
		Vector3 ss = transform.localScale;
		// The pause variant scales only y and leaves x as it was, so the window stretches
		// vertically.
		if(!pauseMenuEffect) ss.x = s;
		ss.y = s;
		transform.localScale = ss;
		scale = s;
	}
	
	public void open () {
		if(isOpen()){
			return;
		}
		
		if(openTimer == 0 && closeTimer == 0){
			gameObject.SetActive(true);
			if(overlay != null) overlay.SetActive(true);
			openTimer = 1;
			setScale(START_SCALE);
			
			if(GameController.instance != null){
				GameController.instance.ingameButtons.slideIn();
			}
		}
	}
	
	public bool isOpen () {
		// A window under an inactive parent also counts as closed.
		return gameObject.activeInHierarchy;
	}
	
	public void close () {
		if(!isOpen()){
			return;
		}
		
		if(closeTimer == 0 && openTimer == 0){
			closeTimer = 1;
			
			if(GameController.instance != null){
				GameController.instance.ingameButtons.slideOut();
			}
		}
	}
}
