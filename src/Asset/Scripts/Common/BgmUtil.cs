/*
 * Keeps the background music volume easing toward a target volume on every LateUpdate. It also
 * starts the BackgroundMusic pause and resume coroutines, stopping the previous one first so that
 * only one runs at a time.
 */
using UnityEngine;

namespace SCBUtility {
	public class BgmUtil : MonoBehaviour {

		Coroutine bgmRoutine;

		float targetVolume;

		public void PauseBGM() { // 暂停音乐播放
			if (bgmRoutine != null) StopCoroutine(bgmRoutine);
			bgmRoutine = StartCoroutine(BackgroundMusic.CoPause(PausedVolume));
		}

		public void ResumeBGM() { // 恢复音乐播放
			if (bgmRoutine != null) StopCoroutine(bgmRoutine);
			bgmRoutine = StartCoroutine(BackgroundMusic.CoResume());
		}

		float NormalVolume
		{
			get { return 0.6f; }
		}
		
		float PausedVolume
		{
			get { return 0.2f; }
		}
		
		public void ToggleVolume(bool paused) { // 调整音乐音量
			targetVolume = paused ? PausedVolume : NormalVolume;
		}
		
		public void SetVolume(float volume) {
			targetVolume = volume;
		}

		void Awake() {
			targetVolume = NormalVolume;
		}

		void LateUpdate() {
			var source = BackgroundMusic.CurrentSource;
			if ( ! source || BackgroundMusic.Busy) return;
			var volume = source.volume;
			if (Mathf.Approximately(targetVolume, volume)) return;
			// Unscaled time keeps the fade running when timeScale is 0. From 0.6 toward 0.2 with a
			// 0.02 s frame, t is 0.1 and the volume becomes 0.56. It snaps to the target once it
			// is within 0.001.
			volume = Mathf.Lerp(volume, targetVolume, Time.unscaledDeltaTime * 5f);
			if ( Mathf.Abs(volume - targetVolume) < 0.001f ) volume = targetVolume;
			source.volume = volume;
		}
	}
}
