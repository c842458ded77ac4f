/*
 * Decides whether something that touched a breakable stone can break it, and grants bonus effects
 * when it can. CanBreak accepts any object under an IStoneBreaker. Failing that, it accepts a unit
 * with a positive StoneBreaker property, or else a unit whose current weapon carries
 * IStoneBreaker. The unit is first swapped for its ReferenceUnitController when one is set. The
 * explosion and coin bonuses depend on the StoneBomber and StoneMiner properties of the resolved
 * unit, which is replaced by the camera-followed unit when the hitter is on the PlayerUnitOffence
 * layer.
 */
using Mivador;
using SeldaVan;
using NorviLor;
using UnityEngine;

[AddComponentMenu("武器技能/胸口碎大石")]
public class StoneBreaker : MonoBehaviour, IStoneBreaker
{
    public string Comment = "可破坏石头";

    static GameObject explosion;

    void Awake() {
        if (!explosion) {
            explosion = Resources.Load<GameObject>("Misc/BarrelExplode");
        }
    }

    static void Explode(Vector3 position, int layer) {
        if (!explosion) {
            explosion = Resources.Load<GameObject>("Misc/BarrelExplode");
        }
        var obj = Object.Instantiate(explosion, position, Quaternion.identity);
        if (obj) {
            // Includes inactive children and destroys every spawned collider not on the hit
            // object's layer, so the blast only touches that layer.
            var cols = obj.GetComponentsInChildren<Collider2D>(true);
            foreach (var col in cols) {
                if (col.gameObject.layer != layer) {
                    Object.Destroy(col);
                }
            }
            Destroy(obj, 3);
        }
    }

    static void DropCoins(Vector3 position) {
        // The integer upper bound of Random.Range is exclusive, so 5 to 20 coins drop.
        var amount = Random.Range(5, 21);
        UnitController.DropCoins(PlayerWallet.Currency.Coin, amount, position);
    }

    public static bool CanBreak(Component self, GameObject other, out UnitController uc) {
        bool canBreak = false;
        if (other.gameObject.GetComponentInParent<IStoneBreaker>() != null) {
            canBreak = true;
        }
        uc = other.GetComponentInParent<UnitController>();
        if (uc != null && uc.ReferenceUnitController != null) {
            uc = uc.ReferenceUnitController;
        }
        if (!canBreak && uc) {
            // 有破石属性加成
            if (uc.GetUnitProperty("StoneBreaker", 0) > 0) {
                canBreak = true;
                MessageCenter.shared.SendMessage("StoneBreaker", null, null);
            }
            else {
                // 武器破石属性
                var weapon = uc.Weapons.CurWeapon();
                if (weapon != null && weapon.WeaponGameObject) {
                    canBreak = weapon.WeaponGameObject.GetComponent<IStoneBreaker>() != null;
                }
            }
        }
        // 如果是对方单位 转为玩家单位
        var uc_i = uc;
        if (uc && uc.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence")) {
            uc_i = CameraFollower.active.GetComponent<UnitController>();
        }
        if (canBreak && uc_i && uc_i.GetUnitProperty("StoneBomber", 0) > 0) {
            // 爆炸成绩
            Explode(self.transform.position, other.layer);
            MessageCenter.shared.SendMessage("StoneBomber", null, null);
        }
        if (canBreak && uc_i && uc_i.GetUnitProperty("StoneMiner", 0) > 0) {
            // 有金币
            DropCoins(self.transform.position);
            MessageCenter.shared.SendMessage("StoneMiner", null, null);
        }
        return canBreak;
    }
}
