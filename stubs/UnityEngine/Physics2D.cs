// Stand-in for the Unity engine (not Unity itself): plain 2D physics. Box and circle colliders
// (rotation ignored), point and circle queries by layer mask; each fixed step an awake,
// non-kinematic body not held by an enabled HingeJoint2D gains gravity times its gravityScale,
// and stops and sleeps when it would overlap a solid collider of its own layer
// (OnCollisionEnter2D to both). Triggers get OnTriggerEnter2D/OnTriggerExit2D.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		/// <summary>
		/// Step never turns a body by this value, unlike Unity, where angular velocity rotates the
		/// body each step.
		/// </summary>
		public float angularVelocity;
		public float gravityScale = 1f;
		[SerializeField] bool kinematic;
		[System.NonSerialized] internal bool sleeping;

		public bool isKinematic
		{
			get { return kinematic; }
			set
			{
				kinematic = value;
				if (!value)
				{
					sleeping = false;
				}
			}
		}

		public bool IsAwake()
		{
			return !sleeping;
		}

		public void WakeUp()
		{
			sleeping = false;
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		internal Vector2 Center
		{
			get { return transform.TransformPoint(offset); }
		}

		internal virtual Vector2 HalfSize
		{
			get { return Vector2.zero; }
		}

		internal virtual float Radius
		{
			get { return -1f; }
		}

		internal bool Contains(Vector2 p)
		{
			Vector2 d = p - Center;
			if (Radius >= 0f)
			{
				return d.magnitude <= Radius;
			}
			return Mathf.Abs(d.x) <= HalfSize.x && Mathf.Abs(d.y) <= HalfSize.y;
		}

		internal bool Overlaps(Vector2 center, float radius)
		{
			Vector2 d = center - Center;
			if (Radius >= 0f)
			{
				return d.magnitude < Radius + radius;
			}
			Vector2 h = HalfSize;
			Vector2 closest = new Vector2(Mathf.Clamp(d.x, -h.x, h.x), Mathf.Clamp(d.y, -h.y, h.y));
			return (d - closest).magnitude < radius;
		}

		internal bool Overlaps(Collider2D other, Vector2 shift)
		{
			if (Radius >= 0f)
			{
				return other.Overlaps(Center + shift, Radius);
			}
			if (other.Radius >= 0f)
			{
				return Overlaps(other.Center - shift, other.Radius);
			}
			Vector2 d = other.Center - (Center + shift);
			Vector2 h = HalfSize + other.HalfSize;
			return Mathf.Abs(d.x) < h.x && Mathf.Abs(d.y) < h.y;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1f, 1f);

		internal override Vector2 HalfSize
		{
			get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x) / 2f, Mathf.Abs(size.y * s.y) / 2f); }
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override float Radius
		{
			get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
		}
	}

	public class HingeJoint2D : Behaviour
	{
		public Vector2 anchor;
		public Vector2 connectedAnchor;
		public Rigidbody2D connectedBody;
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
	}

	public static class Physics2D
	{
		static readonly Vector2 gravity = new Vector2(0f, -9.81f);

		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		public static Collider2D OverlapPoint(Vector2 point, int layerMask)
		{
			foreach (Collider2D c in Colliders())
			{
				if (InMask(c, layerMask) && c.Contains(point))
				{
					return c;
				}
			}
			return null;
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
		{
			List<Collider2D> found = new List<Collider2D>();
			foreach (Collider2D c in Colliders())
			{
				if (InMask(c, layerMask) && c.Overlaps(point, radius))
				{
					found.Add(c);
				}
			}
			return found.ToArray();
		}

		static bool InMask(Collider2D c, int layerMask)
		{
			return (layerMask & (1 << c.gameObject.layer)) != 0;
		}

		static List<Collider2D> Colliders()
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (c.enabled)
				{
					list.Add(c);
				}
			}
			return list;
		}

		internal static void Reset()
		{
			touching.Clear();
		}

		internal static void Step(float deltaTime)
		{
			List<Collider2D> colliders = Colliders();
			foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
			{
				// Kinematic bodies are skipped entirely here, unlike Unity, where a kinematic
				// Rigidbody2D still moves by its velocity and only ignores gravity and forces.
				if (body.isKinematic || !body.IsAwake() || IsHeld(body))
				{
					continue;
				}
				body.velocity += gravity * (body.gravityScale * deltaTime);
				Vector2 shift = body.velocity * deltaTime;
				Collider2D own = body.GetComponent<Collider2D>();
				Collider2D hit = null;
				if (own != null && !own.isTrigger)
				{
					foreach (Collider2D other in colliders)
					{
						if (other.gameObject != body.gameObject && !other.isTrigger
							&& other.gameObject.layer == body.gameObject.layer
							&& !own.Overlaps(other, Vector2.zero) && own.Overlaps(other, shift))
						{
							hit = other;
							break;
						}
					}
				}
				if (hit != null)
				{
					body.velocity = Vector2.zero;
					body.angularVelocity = 0f;
					body.sleeping = true;
					body.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = hit });
					hit.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = own });
				}
				else
				{
					body.transform.position += (Vector3)shift;
				}
			}
			UpdateTriggers(Colliders());
		}

		static bool IsHeld(Rigidbody2D body)
		{
			foreach (HingeJoint2D joint in body.GetComponents<HingeJoint2D>())
			{
				if (joint.enabled)
				{
					return true;
				}
			}
			return false;
		}

		static void UpdateTriggers(List<Collider2D> colliders)
		{
			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			foreach (Collider2D trigger in colliders)
			{
				if (!trigger.isTrigger)
				{
					continue;
				}
				foreach (Collider2D other in colliders)
				{
					// Pairs need no Rigidbody2D here, unlike Unity, which sends trigger messages
					// only when at least one of the two colliders has a Rigidbody2D.
					if (other != trigger && other.gameObject != trigger.gameObject && trigger.Overlaps(other, Vector2.zero))
					{
						now.Add((trigger, other));
					}
				}
			}
			foreach ((Collider2D trigger, Collider2D other) in now)
			{
				if (!touching.Contains((trigger, other)))
				{
					trigger.gameObject.SendMessage("OnTriggerEnter2D", other);
					other.gameObject.SendMessage("OnTriggerEnter2D", trigger);
				}
			}
			foreach ((Collider2D trigger, Collider2D other) in touching)
			{
				if (!now.Contains((trigger, other)) && trigger != null && other != null)
				{
					trigger.gameObject.SendMessage("OnTriggerExit2D", other);
					other.gameObject.SendMessage("OnTriggerExit2D", trigger);
				}
			}
			touching = now;
		}
	}
}
