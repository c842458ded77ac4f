/*
 * Produces a horizontal wind value from a base strength plus a random pulse that varies with x
 * position and time. Update advances a timer. Past the random pulse time, the pulse magnitude
 * decays toward zero. Past PulseFrequency2, the timer resets and a new magnitude and pulse time
 * are drawn.
 */
using UnityEngine;

namespace LordeTo {

[Mivador.MRC]
public class LORVIRAWindZoneMgr : Mivador.CurrentBaseT<LORVIRAWindZoneMgr> {
    public float    MainStrength = 1.0f;
    public float    Frequency = 2.0f;
    public Vector2  PulseMagnitude = new Vector2(5.0f, 5.0f);
    public Vector2  PulseFrequency = new Vector2(2.0f, 4.0f);
    public float    PulseFrequency2 = 20.0f;
    public float    Distance = 6.0f;

    private float   _internalTimer = 0.0f;
    private float   _pulseFrequency = 0.0f;
    private float   _pulseMagnitude = 0.0f;

    private void Start() {
        UpdateData();
    }
    private void UpdateData() {
        _pulseMagnitude = UnityEngine.Random.Range(PulseMagnitude.x, PulseMagnitude.y);
        _pulseFrequency = UnityEngine.Random.Range(PulseFrequency.x, PulseFrequency.y);
    }

    private void Update() {
        _internalTimer += Time.deltaTime;

        if (_internalTimer >= _pulseFrequency) {
            // Lerping by deltaTime each frame gives a gradual decay rather than a cut to zero.
            _pulseMagnitude = Mathf.Lerp(
                _pulseMagnitude,
                0.0f,
                Time.deltaTime
            );
        }
        if (_internalTimer >= PulseFrequency2) {
            _internalTimer = 0.0f;
            UpdateData();
        }
    }

    public Vector3 WindForce(Vector3 pos) {
        return Vector3.zero;
    }
    public float HorizontalWindForce(Vector3 pos) {
        var frequency = Mathf.Max(0.01f, Frequency);
        var sign = Mathf.Sign(MainStrength);
        var distance = Mathf.Max(0.1f, Distance);
        var t = Mathf.Repeat(pos.x, distance) / distance;
        var phase = Mathf.Repeat(Time.timeSinceLevelLoad + t * frequency, frequency);
        var sin = Mathf.Sin(phase * 90.0f * Mathf.Deg2Rad);
        var value = Mathf.Abs(sin);

        // Example: MainStrength 1, Frequency 2, Distance 6 and x 3 at level time 0 give t 0.5,
        // phase 1 and sin(90°) 1, so the result is 1 plus the pulse magnitude. A MainStrength of 0
        // still gives a positive sign.
        return sign * (Mathf.Abs(MainStrength) + _pulseMagnitude * value);
    }
}

}
