/*
 * While enabled, draws its mesh with its material after image effects through a command buffer on
 * the main camera, with the renderer itself kept hidden. The material's _ScreenTex follows
 * ScreenTexCapture.outputTex: it is set at the first init and again on each OnUpdateScreenTex
 * event. That subscription is made once and removed on destroy.
 */
using Mivador;
using UnityEngine;
using UnityEngine.Rendering;

public class DuelEffectController : MonoBehaviour
{

    MeshRenderer renderer;
    CommandBuffer cb;
    bool isInit;

	void OnEnable()
	{
		Init();

        cb.DrawRenderer(renderer, renderer.material);
        Camera.main.AddCommandBuffer(CameraEvent.AfterImageEffects, cb);
	}

	void Init()
	{
		if (!isInit) 
		{
			ScreenTexCapture.OnUpdateScreenTex += UpdateShaderScreenTex;

            renderer = GetComponent<MeshRenderer>();
            cb = new CommandBuffer();

			renderer.material.SetTexture("_ScreenTex", ScreenTexCapture.outputTex);
            renderer.enabled = false;

            isInit = true;
		}
	}

	void UpdateShaderScreenTex()
	{
        renderer.material.SetTexture("_ScreenTex", ScreenTexCapture.outputTex);
	}

	void OnDisable()
	{
        Camera.main.RemoveCommandBuffer(CameraEvent.AfterImageEffects, cb);
		// Clearing the buffer stops the next OnEnable from adding a second draw command.
		cb.Clear();
    }

	void OnDestroy()
	{
		ScreenTexCapture.OnUpdateScreenTex -= UpdateShaderScreenTex;
	}
}
