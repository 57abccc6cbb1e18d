/*
 * Stands in for the Unity engine's 2D physics, as far as a board of falling blocks needs it: each
 * frame, active bodies with gravity fall straight down and come to rest on the top of the highest
 * collider under them in their column (a floor or a body resting there), moving with it when it
 * moves. Raycast at a point returns the active collider whose bounds hold that point. Positions
 * are the sum of the local positions up the hierarchy.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal virtual Vector2 Size
        {
            get { return new Vector2(1f, 1f); }
        }

        internal Vector2 Center
        {
            get { return Physics2D.WorldPoint(transform); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Vector2 Size
        {
            get { return size; }
        }
    }

    public class Rigidbody2D : Component
    {
        public float gravityScale = 1f;
        public Vector2 velocity;
        internal bool touching;

        /// <summary>True when the last physics step left the body resting on a collider.</summary>
        public bool IsTouchingLayers()
        {
            return touching;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        private const float Gravity = 9.81f;
        private const float Contact = 0.001f;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            Collider2D hit = ActiveColliders().LastOrDefault(c => Mathf.Abs(c.Center.x - origin.x) <= c.Size.x / 2f && Mathf.Abs(c.Center.y - origin.y) <= c.Size.y / 2f);
            return new RaycastHit2D { collider = hit };
        }

        internal static Vector2 WorldPoint(Transform transform)
        {
            Vector2 point = new Vector2(0f, 0f);
            for (Transform t = transform; t != null; t = t.parent)
            {
                point.x += t.localPosition.x;
                point.y += t.localPosition.y;
            }
            return point;
        }

        /// <summary>Moves the bodies by one step of that many seconds, lowest first.</summary>
        internal static void Step(float seconds)
        {
            List<Collider2D> colliders = ActiveColliders().ToList();
            foreach (Rigidbody2D body in colliders.Select(c => c.GetComponent<Rigidbody2D>()).Where(b => b != null).Distinct().OrderBy(b => WorldPoint(b.transform).y).ToList())
            {
                Collider2D own = body.GetComponent<Collider2D>();
                Vector2 center = WorldPoint(body.transform);
                float bottom = center.y - own.Size.y / 2f;
                Collider2D support = null;
                float supportTop = float.MinValue;
                foreach (Collider2D other in colliders)
                {
                    Vector2 otherCenter = other.Center;
                    float top = otherCenter.y + other.Size.y / 2f;
                    if (other != own && Mathf.Abs(otherCenter.x - center.x) < (own.Size.x + other.Size.x) / 2f - Contact && top <= bottom + Contact && top > supportTop)
                    {
                        support = other;
                        supportTop = top;
                    }
                }
                body.velocity.y -= Gravity * body.gravityScale * seconds;
                float drop = body.velocity.y * seconds;
                body.touching = support != null && bottom + drop <= supportTop + Contact;
                if (body.touching)
                {
                    Rigidbody2D under = support.GetComponent<Rigidbody2D>();
                    body.velocity = under != null ? under.velocity : new Vector2(0f, 0f);
                    drop = supportTop - bottom;
                }
                Vector3 local = body.transform.localPosition;
                body.transform.localPosition = new Vector3(local.x, local.y + drop, local.z);
            }
        }

        private static IEnumerable<Collider2D> ActiveColliders()
        {
            return PlayerLoop.AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>());
        }
    }
}
