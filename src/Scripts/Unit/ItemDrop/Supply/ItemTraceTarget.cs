/*
 * Steers a dropped item toward the UnitController stored in UnitBaseItemDropTargetInfo and applies
 * its ISupply when a PlayerUnit touches it. Start picks the initial heading and a random speed
 * ratio of 0.8 to 1.2. Update then moves the item straight at the target, or along a heading that
 * swings back onto the target over time. Its collider turns on one second after Start, and the
 * item is destroyed after LifeTime seconds.
 */
using UnityEngine;
using System.Collections;
public class ItemTraceTarget : MonoBehaviour
{
    public bool DirectlyMoveToTarget;
    public float SpeedHigh;
    public float SpeedLow;
    public float RangeHigh;
    public float RotateSpeedHigh = 1f;
    public float RotateSpeedLow = 10f;
    public float LifeTime = 10f;
    SeldaVan.UnitController _UCTarget;
    float _timer;
    Vector3 _direction;
    float _angle = 180f;
    float _ratio = 1f;
    void Start()
    {
        _UCTarget = GetComponent<UnitBaseItemDropTargetInfo>().UCTarget;
        _direction = (transform.position - _UCTarget.transform.position);
        if (DirectlyMoveToTarget) _direction = -_direction;
        _direction.z = 0;
        _direction = _direction.normalized;
        _timer = 0f;
        if (DirectlyMoveToTarget)
        {
            _angle = 0;
        }
        else
        {
            // A draw of +20 gives 200, which is kept; a draw of -20 gives 160, which is negated to
            // -160. Update's Lerp toward 0 therefore sweeps from either side.
            _angle = 180f + Random.Range(-30f, 30f);
            if (_angle < 180f) _angle = -_angle;
        }
        _ratio = Random.Range(0.8f, 1.2f);
        StartCoroutine(ColliderEnableC());
    }
    IEnumerator ColliderEnableC()
    {
        yield return new WaitForSeconds(1);
        GetComponent<Collider2D>().enabled = true;
    }
    void Update()
    {
        _timer += Time.deltaTime;
        // Exceptions, such as from a destroyed target, are swallowed so that the lifetime check
        // below still runs.
        try
        {
            float distance = Vector3.Distance(_UCTarget.transform.position, transform.position);
            float speed = distance > RangeHigh ? SpeedLow : SpeedHigh;
            float rotateSpeed = distance > RangeHigh ? RotateSpeedLow : RotateSpeedHigh;
            Vector3 newDirection = _UCTarget.transform.position - transform.position;
            newDirection.z = 0;
            newDirection = newDirection.normalized;
            if (DirectlyMoveToTarget)
            {
                _direction = newDirection;
                if (distance > 0f)
                {
                    // A fraction of speed*dt/distance moves about speed*dt units. For example,
                    // speed 5, dt 0.02 and distance 10 give 0.01, a step of 0.1 units.
                    transform.position = Vector3.Lerp(transform.position, _UCTarget.transform.position, speed * Time.deltaTime / distance);
                }
            }
            else
            {
                // The offset shrinks from _angle to 0 as _timer reaches rotateSpeed seconds, so
                // rotateSpeed acts as a duration. After that, the item heads straight at the
                // target.
                _direction = Quaternion.AngleAxis(Mathf.Lerp(_angle, 0, _timer / rotateSpeed), Vector3.forward) * newDirection;
                transform.Translate(_direction * speed * Time.deltaTime * _ratio);
            }
        }
        catch (System.Exception)
        {

        }
        if (_timer > LifeTime)
        {
            Destroy(gameObject);
        }
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("PlayerUnit"))
        {
            return;
        }
        ISupply supply = GetComponent<ISupply>();
        if (supply != null)
        {
            supply.OnHit(_UCTarget);
            // Particle children are detached and stopped so they can fade out, then destroyed 2
            // seconds later instead of vanishing with the item.
            ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
            if (pss != null)
            {
                foreach (var ps in pss)
                {
                    ps.transform.SetParent(null);
                    ps.Stop();
                    Destroy(ps.gameObject, 2);
                }
            }
        }
        Destroy(gameObject);
    }
}
