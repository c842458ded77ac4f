/*
 * Hammer skill handler that reacts to attack-index messages. When the index equals the data's
 * AttackIndex, it spawns the explosion prefab at Parent.UC's position and destroys that instance
 * five seconds later. The description key is chosen by the data's DescIndex.
 */
using UnityEngine;

namespace SeldaVan
{
  public class BuffHammerHorror_Handler : WeaponBuffProperties<BuffHammerHorror>
  {
    protected override void OnAwake()
    {
    }

    public override NorviLor.WeaponGradeEnum MinGrade
    {
      get
      {
        return NorviLor.WeaponGradeEnum.CUSTOM;
      }
    }

    protected override void OnInitGrade(NorviLor.WeaponGradeEnum grade)
    {
    }

    public override string Name
    {
      get
      {
        return "恐怖之锤";
      }
    }

    public override string Description
    {
      get
      {
        return this.DescFormat(this.DescKey(new int?(this._data.DescIndex)));
      }
    }

    protected override void OnBuffStart()
    {
    }

    protected override void OnBuffEnd()
    {
    }

    [Mivador.OnMessage("PLAYER_ATTACK_INDEX")]
    private void OnMsgAtk(object w, object l)
    {
      try
      {
        // Unboxing w to int throws if the payload is not an int, and the catch swallows that. A
        // missing prefab skips the spawn.
        if ((int) w != this._data.AttackIndex || !((Object) this._data.PrefabExplosion != (Object) null))
          return;
        GameObject gameObject = (GameObject) Object.Instantiate((Object) this._data.PrefabExplosion);
        gameObject.transform.position = ((Component) this.Parent.UC).gameObject.transform.position;
        // The delayed Destroy removes each spawned explosion after five seconds, so repeated
        // triggers do not pile up instances.
        Object.Destroy((Object) gameObject, 5f);
      }
      catch
      {
      }
    }
  }
}
