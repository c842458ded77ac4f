/*
 * Returns a particle effect to the pool once its particle systems have stopped. It polls every
 * half second, starting from each activation.
 */
using UnityEngine;
using System.Collections;


namespace Mivador
{
    // 回收类型为粒子，判断所有的子粒子系统是否不可用
    public class MivadorRecycleParticleComponent : MivadorRecycleStrategyBase
    {
        protected ParticleSystem _theParticleSystem;

        protected override void ResetData()
        {
            // Without a ParticleSystem on this object no check starts, so this component never
            // recycles the object.
            _theParticleSystem = GetComponent<ParticleSystem>();
            if (_theParticleSystem == null)
            {
                return;
            }

            StartCoroutine(CheckAlive());
        }

        
        IEnumerator CheckAlive()
        {
            while (true)
            {
                // Deactivating the object on recycle stops this coroutine, and the next activation
                // starts a new one.
                yield return new WaitForSeconds(0.5f);
                bool bAlive = true;
                if (_theParticleSystem != null)
                {
                    if (_theParticleSystem.IsAlive(true))
                    {
                        continue;
                    }
                }

                // Reached only when the root system, children included, is not alive. The loop
                // keeps waiting while any direct child system is alive and exits when none is.
                foreach (Transform item in this.transform)
                {
                    ParticleSystem theParticle = item.GetComponent<ParticleSystem>();
                    if (theParticle != null)
                    {
                        if (theParticle.IsAlive(true))
                        {
                            bAlive = false;
                            break;
                        }
                    }
                }

                if (bAlive)
                {
                    break;
                }
            }


            Recycle();
        }
    }
}
