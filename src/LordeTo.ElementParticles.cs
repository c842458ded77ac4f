using System;
using UnityEngine;
namespace LordeTo
{
	/// <summary>
	/// Gives a renderer a short white flash and a fade-out, using a material property block so the
	/// shared material isn't changed. FlashWhite swaps the ice texture for white for 0.15 s and
	/// raises the sorting order for that time. It then restores both, spawns particles and invokes
	/// the callback. FadeOut tweens the ice blend amount to zero and then deactivates the object.
	/// </summary>
	public class ElementParticles : MonoBehaviour
	{
		[SerializeField]
		private string iceTexVarName = "_IceTex";

		[SerializeField]
		private ParticleSystem prefab;

		[SerializeField]
		private Transform[] spawnPoints;

		private void ShowEffects()
		{
			if (!this.prefab)
			{
				return;
			}
			foreach (Transform transform in this.spawnPoints)
			{
				// Each spawned particle system is destroyed after 5 s.
				UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate<ParticleSystem>(this.prefab, transform.position, Quaternion.identity).gameObject, 5f);
			}
		}

		public void FlashWhite(Action callback = null)
		{
			Renderer rdr = base.GetComponent<Renderer>();
			if (rdr)
			{
				MaterialPropertyBlock block = new MaterialPropertyBlock();
				// Existing block values are read first so that other per-renderer overrides
				// survive the swap.
				if (rdr.HasPropertyBlock())
				{
					rdr.GetPropertyBlock(block);
				}
				// The original texture is read from the shared material, not from the block, and
				// is what gets restored on completion.
				Texture texture = rdr.sharedMaterial.GetTexture(this.iceTexVarName);
				block.SetTexture(this.iceTexVarName, Texture2D.whiteTexture);
				rdr.SetPropertyBlock(block);
				// The 0 to 1 value is only used as a 0.15 s timer. Nothing reads it on update.
				LTDescr ltdescr = LeanTween.value(0f, 1f, 0.15f);
				ltdescr.setOnComplete(delegate()
				{
					block.SetTexture(this.iceTexVarName, texture);
					rdr.SetPropertyBlock(block);
					rdr.sortingOrder--;
					this.ShowEffects();
					callback?.Invoke();
				});
				rdr.sortingOrder++;
				ltdescr.setEaseInCubic();
				return;
			}
			// Without a renderer the callback still runs at once, so callers are never left
			// waiting.
			if (callback != null)
			{
				callback();
			}
		}

		public void FadeOut()
		{
			Renderer rdr = base.GetComponent<Renderer>();
			if (rdr)
			{
				MaterialPropertyBlock block = new MaterialPropertyBlock();
				if (rdr.HasPropertyBlock())
				{
					rdr.GetPropertyBlock(block);
				}
				string varName = "_IceTexBlendAmount";
				float startAmount = rdr.sharedMaterial.GetFloat(varName);
				LTDescr ltdescr = LeanTween.value(startAmount, 0f, 0.3f);
				ltdescr.setOnUpdate(delegate(float val)
				{
					block.SetFloat(varName, val);
					rdr.SetPropertyBlock(block);
				});
				ltdescr.setOnComplete(delegate()
				{
					// The blend amount goes back to its starting value after deactivation, so the
					// object looks normal if it is re-enabled.
					base.gameObject.SetActive(false);
					block.SetFloat(varName, startAmount);
					rdr.SetPropertyBlock(block);
				});
				foreach (ParticleSystem particleSystem in base.GetComponentsInChildren<ParticleSystem>())
				{
					particleSystem.Stop();
				}
			}
		}
	}
}
