using UnityEngine;

/// <summary>
/// Mine that moves along one axis at a fixed 0.08 units per physics step and reverses when a probe
/// point touches the collision mask.
/// </summary>
public class MovingMine : MonoBehaviour {
	public bool horizontalMove = true;
	public Transform collisionLeft, collisionRight;
	public Transform collisionTop, collisionBottom;
	public LayerMask collisionMask;
	/// <summary>
	/// True while heading toward the left or top probe; each reversal flips it, so only the probe
	/// ahead of the mine is tested.
	/// </summary>
	private bool wayOut = true;

	// Use this for initialization 
	void Start () {
		// Along the mine's own axes, where its probes are, so a turned mine heads for its left or
		// top probe too.
		if (horizontalMove)
			gameObject.GetComponent<MovingObject>().velocity = transform.TransformVector(new Vector3(-0.08f, 0, 0));
		else
			gameObject.GetComponent<MovingObject>().velocity = transform.TransformVector(new Vector3(0, 0.08f, 0));
	}
	
	void FixedUpdate () {
		// While the editor is open the mine stays still.
		if (EditorController.editorMode)
			return;
		transform.position += gameObject.GetComponent<MovingObject>().velocity;
		// The axis is taken from the larger velocity component in the mine's own frame, so a
		// horizontal mine checks left and right, and a vertical one checks top and bottom.
		Vector3 ownVelocity = transform.InverseTransformVector(gameObject.GetComponent<MovingObject>().velocity);
		if (Mathf.Abs(ownVelocity.x) > Mathf.Abs(ownVelocity.y))
		{
			if (wayOut)
			{
				// A 0.05 radius probe; reversing multiplies velocity by -1 and keeps its size.
				Collider2D c = Physics2D.OverlapCircle(collisionLeft.position, .05f, collisionMask);
				if (c != null)
				{
					wayOut = false;
					gameObject.GetComponent<MovingObject>().velocity *= -1;
				}
				
			}
			else
			{
				Collider2D c = Physics2D.OverlapCircle(collisionRight.position, .05f, collisionMask);
				if (c != null)
				{
					wayOut = true;
					gameObject.GetComponent<MovingObject>().velocity *= -1;
				}
			}
		}
		else
		{
			if (wayOut)
			{
				Collider2D c = Physics2D.OverlapCircle(collisionTop.position, .05f, collisionMask);
				if (c != null)
				{
					wayOut = false;
					gameObject.GetComponent<MovingObject>().velocity *= -1;
				}
				
			}
			else
			{
				Collider2D c = Physics2D.OverlapCircle(collisionBottom.position, .05f, collisionMask);
				if (c != null)
				{
					wayOut = true;
					gameObject.GetComponent<MovingObject>().velocity *= -1;
				}
			}
		}
	}
}
