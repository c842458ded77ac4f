/*
 * Enabling the object pauses battle time, then each frame it forces the main camera's zoom and the
 * global time scale. OnAnimationFinish hides it, restores the area's zoom and unpauses. ZoomCamera
 * sets a flag so that this finish also sends an end message.
 */
using UnityEngine;
using Mivador;

public class PlayerDuelEffect : MonoBehaviour
{
	Camera _camera;

	void OnEnable()
	{
		TimeUtil.Pause(PauseLevel.Battle);
	}

	// Update is called once per frame
	void Update()
	{
		if (Camera.main == null)
		{
			return;
		}

		if (LordeTo.Area.Current == null)
		{
			Camera.main.orthographicSize = CameraSize;
		}
		else
		{
			// Scales against a base size of 3: CameraSize 3 with an area size of 6 gives 3 * 6 / 3
			// = 6.
			Camera.main.orthographicSize = CameraSize * LordeTo.Area.Current.CameraSize / 3f;
		}

		Time.timeScale = TimeScale;
	}

	public float CameraSize = 3;
	public float TimeScale = 1;

    bool ZoomEffect;

    public void OnAnimationFinish()
	{   
		if(ZoomEffect){
            ZoomEffect = false;
            MessageCenter.shared.SendMessage("WM.PLAYER.DUEL.FOCUSCAMERA.END",null);
		}

        gameObject.SetActive(false);
		if (Camera.main != null)
		{
			Camera.main.orthographicSize = LordeTo.Area.Current == null ? 3 : LordeTo.Area.Current.CameraSize;
		}
		TimeUtil.Unpause(PauseLevel.Battle);
	}

    public void ZoomCamera(){
		ZoomEffect = true; 

        var animator = GetComponent<Animator>();
		if (animator != null)
		{
            // Activating the object runs OnEnable, so battle time is paused before the zoom
            // trigger fires.
            gameObject.SetActive(true);  
			animator.SetTrigger("zoom");  
        }
	}
}
