/*
 * Shows a moving-average frame rate in FPSText. Update feeds it Time.deltaTime, or FixedUpdate
 * feeds it fixedDeltaTime when PhysicsFps is set, and no samples are taken while the time scale is
 * zero or below.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIFpsTest : MonoBehaviour {
    public Text FPSText;
    public int Seconds = 5;
    public bool PhysicsFps = false;

    private FPSShow _fps;

    void Start() {
        _fps = new FPSShow(Seconds * 60);
    }

    private void Update() {
        if (PhysicsFps) return;
        if (Time.timeScale <= 0) {
            return;
        }
        _fps.Add(Time.deltaTime);
        FPSText.text = _fps.FPS.ToString("0.00");
    }

    private void FixedUpdate() {
        if (!PhysicsFps) return;
        if (Time.timeScale <= 0) {
            return;
        }
        _fps.Add(Time.fixedDeltaTime);
        FPSText.text = _fps.FPS.ToString("0.00");
    }

    /// <summary>
    /// Keeps the last maxFrames deltas and their sum, and computes FPS as count divided by sum. For
    /// example, 300 samples of 0.02 s sum to 6 s, giving 50.
    /// </summary>
    public class FPSShow {
        public float FPS { get; private set; }

        private int _maxFrames;
        private float _totalDuration;
        private Queue<float> _queue = new Queue<float>();

        private int _keyFrame = 0;

        public FPSShow(int maxFrame) {
            FPS = 0;
            _maxFrames = maxFrame;
        }

        public void Add(float delta) {
            _queue.Enqueue(delta);
            _totalDuration += delta;
            // A maxFrames of zero or less keeps every sample.
            while (_maxFrames > 0 && _queue.Count > _maxFrames) {
                _totalDuration -= _queue.Dequeue();
            }

            // Post-increment makes this true on every 62nd call. The sum is then rebuilt from the
            // queue, discarding drift from repeated float adds and subtracts.
            if (_keyFrame++ > 60) {
                _keyFrame = 0;
                _totalDuration = 0;
                foreach (var p in _queue) {
                    _totalDuration += p;
                }
            }

            FPS = 0;
            if (_queue.Count > 0){
                FPS = _queue.Count * 1.0f / _totalDuration;
            }
        }
    }
}
