using UnityEngine;

/// <summary>
/// Drill bit flying across a face, shot by a wall trap or the 2D boss: moves by its MovingObject
/// velocity each physics step and sticks in the first wall it meets. The character is killed by
/// its "deadly" trigger while it flies (see Character.OnTriggerEnter2D).
/// </summary>
public class DrillBit : MonoBehaviour
{
    public LayerMask collisionMask;

    /// <summary>
    /// 0 while flying; counts physics steps from the moment the bit sticks in a wall.
    /// </summary>
    public int hitWallTimer;

    /// <summary>
    /// Moves a stuck bit back out of the wall so it rests on its surface.
    /// </summary>
    public bool repositionOnWall = true;

    /// <summary>
    /// A bit that meets a breakable block breaks it outright and is used up.
    /// </summary>
    public bool canBreakBlocks;

    int timer;

    const float RADIUS = 0.3f;

    /// <summary>
    /// Rearms a pooled bit as a trap's bit, drawn at sortingOrder. The boss sets its own flags
    /// after this.
    /// </summary>
    public void reset(int sortingOrder)
    {
        timer = 0;
        hitWallTimer = 0;
        repositionOnWall = true;
        canBreakBlocks = false;
        GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;

        // A bit that killed the character was taken off the level's moving objects.
        if (!GameController.instance.level.movingObjects.Contains(GetComponent<MovingObject>()))
        {
            GameController.instance.level.movingObjects.Add(GetComponent<MovingObject>());
        }
    }

	void FixedUpdate()
    {
        if (EditorController.editorMode)
        {
            return;
        }
        if (hitWallTimer > 0)
        {
            hitWallTimer++;
            return;
        }

        timer++;
        if (timer == 1)
        {
            SoundManager.getInstance().playSound("drill throw", 0.32f);
        }

        Vector3 velocity = GetComponent<MovingObject>().velocity;
        transform.position += velocity;

        // Walls are ignored for the first three steps so the bit does not stick in whatever
        // launched it.
        Collider2D c = Physics2D.OverlapCircle(transform.position, RADIUS, collisionMask);
        if (c != null && timer > 3)
        {
            if (canBreakBlocks && c.gameObject.GetComponent<BreakableBlock>() != null)
            {
                c.gameObject.GetComponent<BreakableBlock>().hit(false, true);
                remove();
            }
            else
            {
                hitWall(velocity);
            }
        }
    }

    void hitWall(Vector3 velocity)
    {
        hitWallTimer = 1;
        GetComponent<MovingObject>().velocity = Vector3.zero;

        if (repositionOnWall)
        {
            // Steps back along the flight, 0.05 at a time and 1 unit at most, until the bit no
            // longer overlaps the wall.
            Vector3 back = -velocity.normalized * 0.05f;
            for (int i = 0; i < 20 && Physics2D.OverlapCircle(transform.position, RADIUS, collisionMask) != null; i++)
            {
                transform.position += back;
            }
        }

        SoundManager.getInstance().playSound("breakable hit", 0.04f);
        SoundManager.getInstance().playSound("drill hit", 0.55f);
    }

    void remove()
    {
        gameObject.SetActive(false);
        GetComponent<MovingObject>().removeAllClones();
        GameController.instance.level.movingObjects.Remove(GetComponent<MovingObject>());
    }

    /// <summary>
    /// Which way the bit flies in the character's frame, in Character.DIRECTION order: 0 up,
    /// 1 down, 2 right, 3 left. It picks the matching pierced death particle.
    /// </summary>
    public int findDirectionRelativeToCharacter()
    {
        Vector3 v = GameController.instance.character.transform.InverseTransformVector(GetComponent<MovingObject>().velocity);
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
        {
            return v.x > 0 ? 2 : 3;
        }
        return v.y > 0 ? 0 : 1;
    }
}
