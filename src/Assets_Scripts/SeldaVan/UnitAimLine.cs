/*
 * Draws an aim line along the object's right direction, ending at the first point that blocks it.
 * GetTargetPos first shortens the ray to the nearest solid "Default" collider, then to a non-grass
 * otherMask collider that carries UnitHit. Update casts with a length that grows toward 20 each
 * frame and writes the resulting distance into the line's second point. Awake fades the line
 * colour to white.
 */
using UnityEngine;

namespace SeldaVan
{
    public class UnitAimLine : MonoBehaviour
    {
        [SerializeField] LayerMask otherMask;
        protected LineRenderer _render;
        float maxLength = 0.1f;

		#region helper 

        /// <summary>
        /// With mousePos, the cast length is the mouse distance clamped to half to full
        /// maxDistance. For example, maxDistance 20 and the mouse 4 away give 10.
        /// </summary>
        public Vector3 GetTargetPos(Vector2 origin, Vector2 direction, float maxDistance = 20, Vector3? mousePos = null)
        {
            float distance = maxDistance;

            if (mousePos.HasValue)
            {
                distance = Mathf.Clamp(Vector2.Distance(origin, mousePos.Value),
                                       distance * 0.5f, distance);
            }

            float range = distance;

            int groundMask = LayerMask.GetMask("Default");

            //walk with maask
            RaycastHit2D[] aryHit = Physics2D.RaycastAll(origin, direction, range, groundMask);

            if (aryHit != null && aryHit.Length > 0)
            {
                foreach (var hit in aryHit)
                {
                    if (hit.collider == null)
                        continue;
                    if (hit.collider != null && (hit.collider.isTrigger))
                        continue;
                    if (hit.distance >= range)
                        continue;
                    // Hits closer than 0.3 are skipped, such as a collider the origin sits inside.
                    if (hit.distance < 0.3f)
                        continue;

                    range = hit.distance;
                    break;
                }
            }

            // Limited to the ground-clipped range, so units behind ground are ignored.
            RaycastHit2D[] hitsForOther = Physics2D.RaycastAll(origin, direction, range, otherMask);

            if (hitsForOther != null && hitsForOther.Length > 0)
            {
                foreach (var hit in hitsForOther)
                {
                    if (hit.collider.isTrigger)
                        continue;

                    if (hit.transform.gameObject.name.Contains("grass") || hit.transform.gameObject.name.Contains("Grass"))
                        continue;

                    if (hit.distance >= range)
                        continue;

                    if (hit.transform.GetComponent<UnitHit>() == null)
                        continue;

                    range = hit.distance;
                    break;
                }
            }

            // The 0.1 floor keeps the line from collapsing to zero length.
            range = Mathf.Clamp(range, 0.1f, distance);

            return (Vector3)(origin + direction * range);
        }

		#endregion 

        protected virtual void Awake()
        {
            _render = GetComponent<LineRenderer>();

            // After a 0.3 s delay, both line ends blend from the original start colour to white
            // over 0.4 s.
            var origColor = _render.startColor;
            var descr = LeanTween.value(0f, 1f, 0.4f);
            descr.setOnUpdate((float val) =>{
                var c = Color.Lerp(origColor, Color.white, val);
                _render.startColor = _render.endColor = c;
            });
            descr.setDelay(0.3f);
        }

        protected virtual void Update()
        {
            var origin = (Vector2)this.transform.position;
            // maxLength starts at 0.1, so the line grows outward instead of appearing at full
            // length.
            var playerPosition = GetTargetPos(origin, (Vector2)transform.right, maxLength);

            // Only the drawn point waits on the renderer being enabled. maxLength keeps growing
            // either way.
            if (_render.enabled)
            {
                _render.SetPosition(1, new Vector3(Vector2.Distance(playerPosition, origin), 0));
            }

            float interval = 20; //unit length
            // Closes part of the remaining gap each frame. At 60 fps the first frame gives 0.1 +
            // 19.9 × 0.083 ≈ 1.76.
            maxLength = Mathf.Lerp(maxLength, interval, Time.deltaTime * 5);
            maxLength = Mathf.Min(maxLength, interval);
        }
    }
}
