// Stand-in for the engine's physics: colliders, bodies, layers and the queries (overlaps and
// rays) as geometry over the enabled colliders of active objects. There is no simulation:
// bodies keep the velocity they are given and do not move; contacts are reported by the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public struct LayerMask {
		public int value;
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "cube", "rendering_character", "character" };

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
		public static int NameToLayer(string name) { return Array.IndexOf(names, name); }
		/// <summary>
		/// An undefined name gives layer -1 here, and 1 &lt;&lt; -1 sets bit 31, unlike Unity,
		/// which leaves undefined names out of the mask.
		/// </summary>
		public static int GetMask(params string[] layers) { return layers.Aggregate(0, (m, n) => m | (1 << NameToLayer(n))); }
	}

	public class PhysicsMaterial2D : Object {}

	public enum RigidbodyConstraints2D { None = 0, FreezeRotation = 4, FreezeAll = 7 }
	public enum CollisionDetectionMode { Discrete, Continuous }

	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public float gravityScale = 1f;
		public bool isKinematic;
		public RigidbodyConstraints2D constraints;
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public CollisionDetectionMode collisionDetectionMode;
	}

	public abstract class Collider2D : Behaviour {
		public Vector2 offset;
		public bool isTrigger;
		public PhysicsMaterial2D sharedMaterial;

		internal bool live { get { return enabled && !destroyed && gameObject.activeInHierarchy && !gameObject.isAsset; } }
		internal Vector2[] world(params Vector2[] local) {
			Matrix4x4 m = transform.localToWorldMatrix;
			return local.Select(p => (Vector2)m.MultiplyPoint(p)).ToArray();
		}

		// The collider's outline in world space, or null for a circle.
		internal abstract Vector2[] polygon();
		internal virtual float worldRadius() { return 0; }

		internal float distanceTo(Vector2 p) {
			Vector2[] poly = polygon();
			if(poly == null) return Math.Max(0, (p - world(offset)[0]).magnitude - worldRadius());
			if(Physics2D.inside(poly, p)) return 0;
			float best = float.MaxValue;
			for(int i = 0; i < poly.Length; i++) best = Math.Min(best, Physics2D.segmentDistance(p, poly[i], poly[(i + 1) % poly.Length]));
			return best;
		}

		public bool OverlapPoint(Vector2 p) { return distanceTo(p) <= 0; }
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = new Vector2(1, 1);

		// Added to an object that shows a sprite, the box takes the sprite's size, as in the engine.
		internal void fitSprite() {
			SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
			if(sr != null && sr.sprite != null) size = new Vector2(sr.sprite.rect.width, sr.sprite.rect.height) / sr.sprite.pixelsPerUnit;
		}
		internal override Vector2[] polygon() {
			Vector2 h = size / 2f;
			return world(offset + new Vector2(-h.x, -h.y), offset + new Vector2(h.x, -h.y), offset + new Vector2(h.x, h.y), offset + new Vector2(-h.x, h.y));
		}
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
		internal override Vector2[] polygon() { return null; }
		internal override float worldRadius() {
			Vector3 s = transform.lossyScale;
			return radius * Math.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
		}
	}

	public class PolygonCollider2D : Collider2D {
		public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
		internal override Vector2[] polygon() { return world(points.Select(p => offset + p).ToArray()); }
	}

	public struct ContactPoint2D {
		public Vector2 point;
		public Collider2D collider;
		public Collider2D otherCollider;
	}

	public class Collision2D {
		internal GameObject gameObjectValue;
		public GameObject gameObject { get { return gameObjectValue; } }
		public ContactPoint2D[] contacts;
	}

	public class Collision {
		internal GameObject gameObjectValue;
		public GameObject gameObject { get { return gameObjectValue; } }
	}

	public struct RaycastHit2D {
		public Collider2D collider;
		public Vector2 point;
		public float distance;
	}

	public static class Physics2D {
		public static Vector2 gravity = new Vector2(0, -9.81f);

		static IEnumerable<Collider2D> colliders(int layerMask) {
			return EngineHost.collidersInScene<Collider2D>().Where(c => c.live && (layerMask & (1 << c.gameObject.layer)) != 0);
		}

		/// <summary>
		/// Both overloads without a mask use -1 here, so colliders on the Ignore Raycast layer are
		/// found too, unlike Unity, whose default, Physics2D.DefaultRaycastLayers, leaves that
		/// layer out.
		/// </summary>
		public static Collider2D OverlapCircle(Vector2 point, float radius) { return OverlapCircle(point, radius, -1); }
		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) {
			return OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
		}
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, -1); }
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) {
			return colliders(layerMask).Where(c => c.distanceTo(point) <= radius).ToArray();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) {
			Vector2 dir = direction.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach(Collider2D c in colliders(layerMask)) {
				// Marches along the ray in small steps; fine enough for tile-sized colliders.
				for(float d = 0; d <= distance; d += 0.02f) {
					if(c.OverlapPoint(origin + dir * d)) {
						// The point and distance are those of the first step found inside the
						// collider, so they can lie up to 0.02 past its edge, unlike Unity, which
						// reports the exact crossing.
						hits.Add(new RaycastHit2D { collider = c, point = origin + dir * d, distance = d });
						break;
					}
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		internal static bool inside(Vector2[] poly, Vector2 p) {
			bool result = false;
			for(int i = 0, j = poly.Length - 1; i < poly.Length; j = i++) {
				if((poly[i].y > p.y) != (poly[j].y > p.y) && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) result = !result;
			}
			return result;
		}

		internal static float segmentDistance(Vector2 p, Vector2 a, Vector2 b) {
			Vector2 ab = b - a;
			float t = ab.sqrMagnitude == 0 ? 0 : Mathf.Clamp((float)((p.x - a.x) * ab.x + (p.y - a.y) * ab.y) / ab.sqrMagnitude, 0f, 1f);
			return (p - (a + ab * t)).magnitude;
		}
	}

	// A 3D collider is a box (the host gives quads and blocks their box).
	public class Collider : Component {
		public bool enabled = true;
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal bool live { get { return enabled && !destroyed && gameObject.activeInHierarchy && !gameObject.isAsset; } }

		Vector3 clampLocal(Vector3 local) {
			Vector3 h = size / 2f, min = center - h, max = center + h;
			return new Vector3(Mathf.Clamp(local.x, min.x, max.x), Mathf.Clamp(local.y, min.y, max.y), Mathf.Clamp(local.z, min.z, max.z));
		}

		/// <summary>
		/// The point is clamped to the box in the collider's own rotated and scaled space, unlike
		/// Unity, which clamps to the world-aligned bounds, so results differ once the object is
		/// rotated.
		/// </summary>
		public Vector3 ClosestPointOnBounds(Vector3 p) {
			return transform.TransformPoint(clampLocal(transform.InverseTransformPoint(p)));
		}

		// Slab test in the box's own space; returns the distance along the world ray, or -1.
		internal float raycast(Vector3 origin, Vector3 direction) {
			Vector3 o = transform.InverseTransformPoint(origin), d = transform.InverseTransformVector(direction);
			Vector3 h = size / 2f, min = center - h, max = center + h;
			float near = float.MinValue, far = float.MaxValue;
			for(int i = 0; i < 3; i++) {
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
				if(Mathf.Abs(di) < 1e-8f) {
					if(oi < lo - 1e-5f || oi > hi + 1e-5f) return -1;
					continue;
				}
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if(near > far || far < 0) return -1;
			// An origin inside the box gives a hit at distance 0 here, unlike Unity, whose 3D
			// raycasts do not detect colliders that contain the origin.
			return Math.Max(near, 0);
		}
	}

	public class BoxCollider : Collider {}

	public struct RaycastHit {
		public Collider collider;
		public Vector3 point;
		public float distance;
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = new RaycastHit { distance = float.MaxValue };
			Vector3 dir = direction.normalized;
			foreach(Collider c in EngineHost.collidersInScene<Collider>()) {
				if(!c.live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float d = c.raycast(origin, dir);
				if(d >= 0 && d <= maxDistance && d < hit.distance) hit = new RaycastHit { collider = c, distance = d, point = origin + dir * d };
			}
			return hit.collider != null;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) {
			return EngineHost.collidersInScene<Collider>().Where(c => c.live && (c.ClosestPointOnBounds(position) - position).magnitude <= radius).ToArray();
		}
	}
}
