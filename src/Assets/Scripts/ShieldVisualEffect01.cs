/*
 * Orbits this sprite around its parent unit on a flattened ellipse and swaps its draw order with
 * the unit's renderer, so it passes behind the unit on the upper half and in front on the lower
 * half.
 */
using UnityEngine;
using SeldaVan;

public class ShieldVisualEffect01 : MonoBehaviour
{
    public float Radius = 0.5f;
    public float VertialRatio = 0.5f;
    public float RotationSpeed = 2.0f;
    public float OffsetAngle = 0.0f;
    public Renderer ParticleR;

    private Renderer _r;
    private SpriteRenderer _selfR;
    private float _timer;

    void Start()
    {
        _timer = 0.0f;
        try
        {
            _selfR = GetComponent<SpriteRenderer>();
            var unit = GetComponentInParent<UnitController>().ActionMgr.SpineAnim;
            _r = unit.GetComponent<Renderer>();
        }
        catch { }

        // Any failure finding the sprite or the unit's Spine renderer, including a missing
        // UnitController, removes this component.
        if (_r == null || _selfR == null){
            Destroy(this);
            return;
        }
    }

    void LateUpdate()
    {
        if (_timer > RotationSpeed)
        {
            _timer -= RotationSpeed;
        }

        Vector3 newPosition = Vector3.zero;
        // One orbit takes RotationSpeed seconds: with 2 s and no offset, a timer of 0.5 gives 90°,
        // placing the sprite at y = Radius × VertialRatio behind the unit.
        float angle = Mathf.Repeat(_timer / RotationSpeed * 360f + OffsetAngle,360f);
        newPosition.x = Radius * Mathf.Cos(angle * Mathf.Deg2Rad);
        newPosition.y = Radius * Mathf.Sin(angle * Mathf.Deg2Rad) * VertialRatio;

        if (angle >= 0f && angle <= 180f)
        {
            _selfR.sortingOrder = _r.sortingOrder - 2;
            ParticleR.sortingOrder = _r.sortingOrder - 1;
        }
        else {
            ParticleR.sortingOrder = _r.sortingOrder + 1;
            _selfR.sortingOrder = _r.sortingOrder + 2;
        }

        Vector3 newRot = _selfR.transform.localEulerAngles;
        // Turning the sprite about y narrows it near the top and bottom of the orbit: 90° at angle
        // 0, clamped to 20° at 90°.
        newRot.y = Mathf.Max(20.0f, 90.0f * Mathf.Abs(Mathf.Cos(angle * Mathf.Deg2Rad)));
        _selfR.transform.localEulerAngles = newRot;

        transform.localPosition = newPosition;

        _timer += Time.deltaTime;
    }
}
