/*
 * Picks the slash prefab for a one-handed sword hit from the source unit's PLAYER_ATTACK_INDEX:
 * rounded values 1, 2 and 3 select Slash1 to Slash3.
 */
using UnityEngine;

namespace SeldaVan
{

	public class SingleHandSwordUnitHitSpecialEffect : UnitHitBloodEffect
	{
        public GameObject Slash1;
        public GameObject Slash2;
        public GameObject Slash3;

        public override GameObject SpecialEffect(UnitController source, UnitController target, UnitHit hit)
        {
            // Slash1 is the fallback for a null source or any other index, including the -1
            // returned when the property is missing.
            GameObject prefab = Slash1;
            if (source != null)
            {
                int idx = Mathf.RoundToInt(source.GetUnitProperty("PLAYER_ATTACK_INDEX", -1f));
                switch (idx)
                {
                    case 1:
                        prefab = Slash1;
                        break;
                    case 2:
                        prefab = Slash2;
                        break;
                    case 3:
                        prefab = Slash3;
                        break;
                }
            }
            return prefab;
        }
	}
}    
