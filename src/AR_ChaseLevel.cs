/*
 * Sets hasTriggeredStart once the character's local x passes 9. Nothing here resets it.
 */
using UnityEngine;

public class AR_ChaseLevel : MonoBehaviour
{
    public bool hasTriggeredStart = false;
    void Start () {
	
	}
	
	void FixedUpdate () {
        if(!hasTriggeredStart) {
            if(GameController.instance.character.getCharacter3D().transform.localPosition.x > 9) {
                hasTriggeredStart = true;
            }
        }
	}
}
