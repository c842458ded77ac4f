/*
 * Provides the shared strategy for particle pools. When a list gets its template, it adds
 * MivadorRecycleParticleComponent unless a recycle strategy is already present, so every clone
 * inherits that component and needs no per-clone setup.
 */
using UnityEngine;

namespace Mivador
{
    public sealed class MivadorRecycleParticleStrategyDelegate : IMivadorObjectPoolInterface
    {
        public static readonly MivadorRecycleParticleStrategyDelegate shared = new MivadorRecycleParticleStrategyDelegate();

        private MivadorRecycleParticleStrategyDelegate() { }

        public void OnPrefabCreate(string name, GameObject theOrigin)
        {
            
            if(theOrigin.GetComponent<MivadorRecycleStrategyBase>() == null && theOrigin.GetComponent<MivadorRecycleParticleComponent>() == null)
            {
                theOrigin.AddComponent<MivadorRecycleParticleComponent>();
            }
            
        }

        public void OnNewObjectClone(string name, GameObject theOrigin, GameObject theNewInstance) { }
    }
}
