  namespace SeldaVan
  {
      /// <summary>
      /// 受到物理攻擊，且不播受擊效果時使用。
      /// UnitHit定義的OnHitSpecialEffect不受覆蓋,因無法說明特殊效果如何被禁止
      /// 故特別開新類別
      /// </summary>
      public class UnitHitWithoutSpecialEffect : UnitHit 
      {
          /// <summary>
          /// Overridden with an empty body so that no hit effect or blood is spawned.
          /// </summary>
          protected override void OnHitSpecialEffect(UnityEngine.GameObject damageSourceGo)
          {
              // empty, can not deal effect
          }
      }
  }
