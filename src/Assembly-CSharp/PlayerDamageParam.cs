/*
 * A plain set of public fields describing one player damage event; only IsBoss is computed.
 */
namespace SeldaVan
{
    public class PlayerDamageParam
    {
		public int Id;
        public int Value;
        public int AttackIndex;
        public bool FullStrength;
        public BuffMgr Buff;
        public UnitController Target;
        public UnitController Player;
        /// <summary>
        /// Reads Target's SpecialProperties on each call, so Target must be set first.
        /// </summary>
        public bool IsBoss {
            get
            {
                return Target.SpecialProperties.Contains("boss");
            }
        }
    }
}
