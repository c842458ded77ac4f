/*
 * Moves a stone in a straight line to TargetPos at Speed while its Anim child drops along a height
 * curve. On arrival it spawns the pickup prefab at the landing point and destroys itself. Start
 * computes the flight time and the acceleration that brings the height from Height to zero exactly
 * on landing. Update advances the timer and snaps to the target on the frame it would overshoot.
 */
using UnityEngine;

public class ThrowStoneWithoutCollisionDetection : MonoBehaviour
{
    public GameObject PrefabPickUpStone;

    public GameObject Shadow;
    public GameObject Anim;

    private float _accelerateV;
    private float _duration;
    private float _timer;
    private Vector3 _orgPos;

    public Vector2 TargetPos = Vector2.zero;
    public float Height = 0.5f;
    public float Speed = 1;

    private Vector2 _Direction = Vector2.zero;

    void Start()
    {
        _orgPos = this.transform.position;
        _Direction = TargetPos - (Vector2)transform.position;
        float mag = _Direction.magnitude;
        // Zero distance or a non-positive Speed would make the duration zero or undefined, so the
        // stone lands at once.
        if (Mathf.Approximately(mag, 0) || (Speed <= 0f))
        {
            CreatePickUpGameObject();
            this.enabled = false;
            Destroy(this.gameObject);
            return;
        }

        _Direction.Normalize();
        _duration = mag / Speed;
        // Solved from Height = a·t²/2. For example, Height 0.5, distance 2 and Speed 1 give a
        // duration of 2 and an acceleration of 0.25.
        _accelerateV = Height * 2 / Mathf.Pow(_duration, 2);
    }

    private void CreatePickUpGameObject()
    {
        if(PrefabPickUpStone == null)
        {
            return;
        }
        var pickUp = Instantiate(PrefabPickUpStone);
        pickUp.transform.position = this.transform.position;
    }

    void Update()
    {
        float diff = Time.deltaTime;
        if (_timer + diff >= _duration)
        {
            diff = _duration - _timer;
            _timer = _duration;
            transform.position = TargetPos; ;
            Anim.transform.localPosition = Vector3.zero;
            CreatePickUpGameObject();
            AkSoundEngine.PostEvent("Play_Monster_Pig_Stone", gameObject);
            this.enabled = false;
            Destroy(this.gameObject, 0.1f);
        }
        else
        {
            _timer += diff;
            transform.position = Vector3.Lerp(_orgPos, TargetPos, _timer / _duration);
            Vector3 animPos = Vector3.zero;
            animPos.y = Height - 0.5f * _accelerateV * _timer * _timer;
            Anim.transform.localPosition = animPos;
        }
    }
}
