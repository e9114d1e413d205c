/*
 * Rotates the lid cubes 180 degrees about rotatePoint once openLid is called. After the turn it
 * hands them to the level's crushing test and asks the level to recalculate adjacent faces.
 */
using UnityEngine;

public class AR_BoxLevel : MonoBehaviour {
    public Polyhedron[] lidCubes;
    public Transform rotatePoint;

    /// <summary>
    /// Acts only as a running flag: 0 means idle or finished, and any positive value means the lid
    /// is opening.
    /// </summary>
    int openTimer = 0;

    float openAngle = 0;

    void Start () {
	    
	}
	
	void FixedUpdate () {
        if (openTimer > 0) {
            openTimer++;

            // Counts degrees turned, at one degree per physics step, so the lid finishes after 180
            // steps.
            openAngle++;

            Vector3 v = GameController.instance.level.gameObject.transform.forward;
            for(int i = 0; i < lidCubes.Length; i++) {
                lidCubes[i].gameObject.transform.RotateAround(rotatePoint.position, v, -1);
            }

            if(openAngle >= 180) {
                openTimer = 0;
                for(int i = 0; i < lidCubes.Length; i++) {
                    GameController.instance.level.cubesToTestCrushing.Add(lidCubes[i]);
                    lidCubes[i].willCreateParticlesOnCrush = true;
                }
                GameController.instance.level.willRecalculateAdjacentFaces = true;
            }
        }
	}

    public void openLid() {
        // Calls made while the lid is opening are ignored.
        if(openTimer == 0)
            openTimer = 1;
    }
}
