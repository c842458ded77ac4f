/*
 * Plays a puddle explosion. Explode stops all child particle systems and starts a coroutine. The
 * coroutine flashes the Spine skeleton or sprite white and waits 0.2 s. It then spawns the sfx
 * prefab at each particle system's position 0.03 s apart, and finally hides every renderer under
 * the root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
namespace LordeTo
{
	public class PuddleExplosion : MonoBehaviour
	{
		[SerializeField]
		private GameObject sfxPrefab;

		[Header("Optional root of renderers to disable")]
		[SerializeField]
		private GameObject root;

		public void Explode()
		{
			ParticleSystem[] componentsInChildren = base.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem particleSystem in componentsInChildren)
			{
				particleSystem.Stop();
			}
			// The projection is lazy, so positions are read from the particle transforms when the
			// coroutine enumerates them, after the 0.2 s wait.
			base.StartCoroutine(this.CoExplode(from m in componentsInChildren
			select m.transform.position));
		}

		private IEnumerator CoExplode(IEnumerable<Vector3> positions)
		{
			this.FlashSpine();
			this.FlashSprite();
			yield return new WaitForSeconds(0.2f);
			// If there are no child particle systems, a single sfx spawns at this object's
			// position.
			if (!positions.Any<Vector3>())
			{
				positions = new Vector3[]
				{
					base.transform.position
				};
			}
			foreach (Vector3 vector in positions)
			{
				Vector2 v = vector;
				// The Vector2 conversion drops z, so each effect spawns at z = 0.
				GameObject sfx = UnityEngine.Object.Instantiate<GameObject>(this.sfxPrefab, v, Quaternion.identity);
				yield return new WaitForSeconds(0.03f);
				// The destroy is scheduled after the wait, so each instance lives about 5.03 s.
				UnityEngine.Object.Destroy(sfx, 5f);
			}
			// If no root is assigned, the parent PuddleHit's object becomes the root and is cached
			// for later explosions.
			if (!this.root)
			{
				PuddleHit componentInParent = base.GetComponentInParent<PuddleHit>();
				if (componentInParent)
				{
					this.root = componentInParent.gameObject;
				}
			}
			if (this.root)
			{
				foreach (Renderer renderer in this.root.GetComponentsInChildren<Renderer>())
				{
					renderer.enabled = false;
				}
			}
			yield break;
		}

		private void FlashSprite()
		{
			SpriteRenderer spriteRenderer = base.GetComponent<SpriteRenderer>();
			if (!spriteRenderer)
			{
				return;
			}
			MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
			if (spriteRenderer.HasPropertyBlock())
			{
				spriteRenderer.GetPropertyBlock(materialPropertyBlock);
			}
			// Like the flash elsewhere, the ice texture is overridden with white through the
			// property block. Here it is never restored.
			materialPropertyBlock.SetTexture("_IceTex", Texture2D.whiteTexture);
			spriteRenderer.SetPropertyBlock(materialPropertyBlock);
		}

		private void FlashSpine()
		{
			SkeletonAnimation component = base.GetComponent<SkeletonAnimation>();
			if (!component)
			{
				return;
			}
			component.SetBrightness(9f);
		}
	}
}
