/*
 * Lets the player shorten an active buff by pressing buttons. While Buff is set, each press shakes
 * the character's Spine skeleton sideways, emits particles and takes 0.45 off Buff.Duration. Buff
 * must be set before Start runs, or the tip effect does not play and the skeleton is not found.
 */
using System;
using UnityEngine;
using Mivador;
using Spine.Unity;
using Rewired;
using LORVIRAUtility;

namespace SeldaVan
{
	public class PlayerQTE : MonoBehaviour
	{
		[SerializeField]
		private ParticleSystem tip;
		[SerializeField]
		private ParticleSystem sfx;

		[SerializeField]
		private float sfxOffsetY = - 0.45f;

		[SerializeField]
		private int maxParticleEmission = 6;

		public BuffProperties Buff {
			get;
			set;
		}

		/// <summary>
		/// Holds the id of the running shake tween. It is cleared when the tween completes, so a
		/// new press cancels an unfinished shake first.
		/// </summary>
		private int? struggle;
		private Player player;
		private GameObject spine;
		private ParticleSystem sfxInstance;

		void Start ()
		{
			if ( this.Buff == null ) {
				return;
			}

			if ( tip ) {
				tip.Play ();
			}

			var e = GetComponentInParent<UnitController>();

			if ( e ) {
				var h = e.GetComponentInChildren<UnitHit>();
				if ( h ) {
					this.spine = h.GetComponentInParent<SkeletonAnimation>().gameObject;
				}
			}
		}

		void Update ()
		{
			if ( this.Buff == null ) {
				return;
			}

			if (player == null) {
				player = ReInput.players.GetPlayer(0);
			}

			if ( player != null ) {

				if ( player.GetAnyButtonDown() || player.GetAnyNegativeButtonDown() ) {

					if ( struggle.HasValue ) {
						LeanTween.cancel (struggle.Value);
					}

					var lx = 0.07f;
					var h  = player.GetAxis("Horizontal");

					if ( !Mathf.Approximately(h, 0f) ) {
						// The sign of the horizontal axis picks the shake side, ±0.07; with no
						// input the side is random.
						lx *= Mathf.Sign (h);
					} else {
						lx *= UnityEngine.Random.value > 0.5f ? 1 : -1;
					}

					var t = LeanTween.moveLocalX(spine, lx, 0.1f);
					t.setEasePunch ();
					t.setOnComplete (() => {
						struggle = null;
					});
					struggle = t.id;

					// A single effect instance is reused and destroyed after 10 seconds; the next
					// press then creates a new one.
					if ( this.sfx && !this.sfxInstance ) {
						var sfx = MonoBehaviour.Instantiate (this.sfx, transform.position + Vector3.up * sfxOffsetY, Quaternion.identity);
						this.sfxInstance = sfx;
						Destroy (sfx.gameObject, 10f);
					}

					if ( this.sfxInstance ) {
						// The integer overload excludes the upper bound, so a maximum of 6 emits 1
						// to 5 particles.
						this.sfxInstance.Emit (UnityEngine.Random.Range (1, maxParticleEmission));
					}

					Buff.Duration -= 0.45f;

				}
			}
		}

		void OnDisable ()
		{
			if ( spine ) {
				// Clears any offset left by a shake that was interrupted.
				spine.transform.localPosition = Vector3.zero;
			}
		}
	}
}
