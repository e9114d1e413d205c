/*
 * A clone of an enemy, linked to the real enemy through CloneObject.baseObject, decides on contact
 * whether the character stomps it or dies. checkForDeath kills the base enemy and bounces the
 * character if the clone is above the character early in a jump, or if another enemy was just
 * killed. Otherwise the character dies. Start must run first so the base enemy references are set.
 */
using UnityEngine;

public class EnemyCloneObject : MonoBehaviour
{
    WalkerEnemy walkerEnemy;
    FlyingEnemy flyingEnemy;
    void Start()
    {
        walkerEnemy = gameObject.GetComponent<CloneObject>().baseObject.GetComponent<WalkerEnemy>();
        flyingEnemy = gameObject.GetComponent<CloneObject>().baseObject.GetComponent<FlyingEnemy>();
    }

    public void checkForDeath()
    {
        // The clone must be more than 0.1 above the character along the character's own up axis,
        // with jumpTimer from 1 to 39; jumpTimer 40 fails. A set hasKilledEnemyTimer skips this
        // test.
        if ((GameController.instance.character.transform.InverseTransformPoint(transform.position).y > 0.1f && GameController.instance.character.jumpTimer > 0 && GameController.instance.character.jumpTimer < 40) || GameController.instance.character.hasKilledEnemyTimer > 0)
        {
            if (GameController.instance.character.hasKilledEnemyTimer > 0)
            {
                // Arriving here with the timer already set means this is the second kill from one
                // contact.
                Achievements.report(Achievements.ACHIEVEMENTS.bop_2_flyer_enemies_at_once);
            }
            if (walkerEnemy != null)
            {
                walkerEnemy.die();
            }
            else if (flyingEnemy != null)
            {
                flyingEnemy.die();
            }
            // Setting the timer makes a clone touched right after this one die too.
            GameController.instance.character.hasKilledEnemyTimer = 1;
            if (walkerEnemy != null)
            {
                if (walkerEnemy.hasStar)
                {
                    // A starred enemy sets the character's relative y velocity to -4; any other
                    // halves the current relative y.
                    GameController.instance.character.setRelativeVelocity(new Vector3(0, -4, 0), true, false);
                }
                else
                {
                    GameController.instance.character.setRelativeVelocity(new Vector3(0, GameController.instance.character.getRelativeVelocity().y / 2, 0), true, false);
                }
            }
            else if (flyingEnemy != null)
            {
                if (flyingEnemy.hasStar)
                {
                    GameController.instance.character.setRelativeVelocity(new Vector3(0, -4, 0), true, false);
                }
                else
                {
                    GameController.instance.character.setRelativeVelocity(new Vector3(0, GameController.instance.character.getRelativeVelocity().y / 2, 0), true, false);
                }
            }

            Camera.main.GetComponent<CameraController>().screenShake(1.6f, UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            Debug.Log("clone died");
        }
        else
        {
            // If the character's velocity is not checked here, a side or low contact always kills
            // the character.
            GameController.instance.character.die(null, false, false, -1);
        }
    }

    public void setCollidersEnabled(bool enabled)
    {
        // Only the first BoxCollider2D on the object is toggled.
        gameObject.GetComponent<BoxCollider2D>().enabled = enabled;
    }
}
