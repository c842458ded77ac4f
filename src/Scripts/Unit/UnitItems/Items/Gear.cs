/*
 * Chooses which buff generator a necklace runs from its SubType field: the dress, gloves and shoes
 * types each call their own generator, and any other value adds no buffs.
 */
using SeldaVan;
using SCBUtility;
using NorviLor;
using UnityEngine;

namespace NorviLor
{
    public class Necklace : Gear
    {
        public GearType SubType;
        protected override void GenerateNecklaceBuffs()
        {
            // 根据类型 生成BUFF
            switch (SubType) 
            {
                case GearType.Dress:
                    GenerateDressBuffs();
                    break;
                case GearType.Gloves:
                    GenerateGlovesBuffs();
                    break;
                case GearType.Shoes:
                    GenerateShoesBuffs();
                    break;
                default:
                    break;
            }
        }

    }
}
