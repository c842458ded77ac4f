/*
 * Builds small Unity scenes in code and drives them frame by frame to check combat. The checks
 * cover weapon hits, camera shake, knock-back, launcher reloads, enhancement, weapon skills, the
 * weapon altar, fire and blast damage, stone breaking, hit freeze and flash, coins, the wallet and
 * the item bar. Static helpers assemble units, defence and attack triggers, weapons, effect
 * prefabs and the main camera the way the prefabs hold them. Each fact creates objects inactive,
 * configures them, activates them, then lets Engine.Step or Engine.Run advance time before
 * asserting. Each fact ends by requiring Errors to be empty.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Mivador;
using NorviLor;
using SeldaVan;
using Spine.Unity;
using UnityEngine;
using Xunit;

public class UnitCombatTests : TestWorld
{
    // ---- building blocks, as the unit prefabs hold them ----

    /// A unit root: Rigidbody2D, circle collider, UnitController (a skeleton child and action manager when given a group).
    static UnitController Unit(string name, string layer, int hp, Vector3 at, string group = null)
    {
        // The object stays inactive until the caller activates it, so Unity defers Awake and
        // OnEnable of every added component until HP and the action manager are already set.
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = at;
        // Gravity is switched off so the body stays where it is placed; only knock-back and pushes
        // move it.
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>().radius = 0.2f;
        var uc = go.AddComponent<UnitController>();
        uc.HP = hp;
        // With no group the unit has no UnitActionMgr. Only the weapon-skill and hit-feedback
        // facts pass a group.
        if (group != null)
        {
            var mgr = go.AddComponent<UnitActionMgr>();
            mgr.SpineAnim = Child(go, "skeleton", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
            // The manager gets a single action category on the "Default" weapon category with an
            // empty animation list. The member name WeapoonCategoryName is used as it stands.
            mgr.AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = group, WeapoonCategoryName = "Default", ListAnims = new List<UnitSpineAnimScriptObject>() });
        }
        return uc;
    }

    /// An enemy with its defence trigger (a UnitHit of type T) on a child.
    static T Target<T>(string name, string layer, int hp, Vector3 at) where T : UnitHit
    {
        // The unit root keeps the body layer, and the defence trigger sits on a "hit" child.
        // Callers climb back to the UnitController with GetComponentInParent or transform.parent.
        var uc = Unit(name, layer, hp, at);
        var hit = Child(uc.gameObject, "hit");
        // Any layer other than "PlayerUnit" gets EnemyUnitDefence, "Destructible" included. That
        // is why the stone fact resets its trigger's layer afterwards.
        hit.layer = LayerMask.NameToLayer(layer == "PlayerUnit" ? "PlayerUnitDefence" : "EnemyUnitDefence");
        hit.AddComponent<CircleCollider2D>().isTrigger = true;
        return hit.AddComponent<T>();
    }

    /// A weapon prefab (inactive in the weapon bar) given to the unit.
    static T Weapon<T>(UnitController owner, string category, int damage) where T : WeaponBase
    {
        var go = new GameObject("Weapon_" + category);
        go.SetActive(false);
        // The weapon is added while inactive so its category and damage are in place before Awake
        // runs.
        var w = go.AddComponent<T>();
        w.WeaponCategoryName = category;
        // Min and max are equal so every hit deals exactly the given damage, which keeps the HP
        // assertions exact.
        w.DamageMin = w.DamageMax = damage;
        // The object is briefly activated so the weapon initialises and is registered with the
        // weapon bar, then put away again, like a weapon waiting in the bar.
        go.SetActive(true);
        owner.Weapons.AddWeapon(w);
        go.SetActive(false);
        return w;
    }

    /// The attack trigger an attack animation enables.
    static Collider2D Offence(UnitController owner, string layer)
    {
        // Each call adds a new "atk" child, so a unit should get only one Offence.
        var atk = Child(owner.gameObject, "atk");
        atk.layer = LayerMask.NameToLayer(layer);
        var box = atk.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(1f, 1f);
        // The box starts disabled; a fact enables it to stand for the attack frame. Disabling and
        // re-enabling it while it overlaps a target produces a fresh trigger contact, which is how
        // the stone fact lands a second blow.
        box.enabled = false;
        return box;
    }

    /// <summary>
    /// Registers an inactive template under a resource path so the code under test can load and
    /// instantiate it. The object name is the last path segment, for example "VisualEffect/Blood"
    /// gives "Blood", and clones therefore appear as "Blood(Clone)".
    /// </summary>
    static GameObject Prefab(string path, params System.Type[] components)
    {
        var go = new GameObject(System.IO.Path.GetFileName(path));
        go.SetActive(false);
        foreach (var c in components) go.AddComponent(c);
        Resources.Register(path, go);
        return go;
    }

    /// <summary>
    /// Registers the four hit effects a blow may spawn, two of them with a ParticleSystem, so hits
    /// find their prefabs.
    /// </summary>
    static void HitEffects()
    {
        Prefab("VisualEffect/Blood");
        Prefab("VisualEffect/BloodFirstTime");
        Prefab("VisualEffect/tong_qi_b", typeof(ParticleSystem));
        Prefab("VisualEffect/cici", typeof(ParticleSystem));
    }

    static Camera MainCamera()
    {
        var cam = new GameObject("Main Camera", typeof(Camera));
        // The tag lets Camera.main find this camera. The z of -10 is the resting position the
        // hammer fact compares against to detect a shake.
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0f, 0f, -10f);
        return cam.GetComponent<Camera>();
    }

    /// Records the given MessageCenter ids while the action runs.
    static List<string> Messages(System.Action run, params string[] ids)
    {
        // seen collects ids in the order they are sent, so a fact can assert both which messages
        // arrived and their sequence.
        var seen = new List<string>();
        // handlers runs parallel to ids: handlers[i] was registered for ids[i], so the finally
        // block removes exactly what was added.
        var handlers = new List<System.Action<object, object>>();
        foreach (var id in ids)
        {
            System.Action<object, object> h = (w, l) => seen.Add(id);
            handlers.Add(h);
            MessageCenter.shared.Register(id, h);
        }
        // Unregistering in finally keeps the shared MessageCenter free of these handlers even when
        // an assertion inside run throws.
        try { run(); }
        finally { for (int i = 0; i < ids.Length; i++) MessageCenter.shared.UnRegister(ids[i], handlers[i]); }
        return seen;
    }

    // ---- 3. weapons ----

    [Fact]
    public void HammerHitShakesTheCameraAndFistHitKnocksTheTargetBack()
    {
        // The enemy's trigger centre sits 0.6 from the player, inside the 1x1 attack box centred
        // on the player, so enabling the box produces a contact.
        HitEffects();
        var cam = MainCamera();
        var player = Unit("Player", "PlayerUnit", 100, Vector3.zero);
        player.gameObject.SetActive(true);
        var hammer = Weapon<WeaponHammer>(player, "Hammer", 12);
        Set(hammer, "hitSounds", new[] { "h1", "h2", "h3", "h4" });
        var fist = Weapon<WeaponFist>(player, "Fist", 5);
        Set(fist, "knockBackIndex", 1);
        var offence = Offence(player, "PlayerUnitOffence");
        offence.gameObject.AddComponent<PlayerDamageNotify>();
        var enemy = Target<UnitHit>("Goblin", "EnemyUnit", 100, new Vector3(0.6f, 0f, 0f)).GetComponentInParent<UnitController>(true);
        enemy.gameObject.SetActive(true);
        // Two steps let the newly activated bodies and colliders enter the physics scene before
        // any trigger is enabled.
        Engine.Step(2);

        // Attack index 3 is the hammer blow that should start a screen shake. The first weapon
        // added, the hammer, is the current one.
        player.SetUnitProperty("PLAYER_ATTACK_INDEX", 3f);
        var shake = Messages(() =>
        {
            offence.enabled = true;
            Engine.Step(2);
            // 100 minus the hammer's fixed 12 damage gives 88. The camera is checked before the
            // 0.2 s run, while the shake is still under way.
            Assert.Equal(88, enemy.CurrentHP);
            Assert.NotEqual(new Vector3(0f, 0f, -10f), cam.transform.position);
            Engine.Run(0.2f);
        }, "WM.SCREENSHAKE.START", "WM.SCREENSHAKE.END");
        Assert.Equal(new[] { "WM.SCREENSHAKE.START", "WM.SCREENSHAKE.END" }, shake);
        // The hammer blow shakes the camera but leaves the enemy where it stood, at x 0.6.
        Assert.Equal(0.6f, enemy.transform.position.x, 3);

        // the fist's knock-back blow (attack index 1) sends the target 3 units along the player's movement
        offence.enabled = false;
        player.Weapons.NextWeapon(false);
        Assert.Same(fist, player.Weapons.CurWeapon());
        player.SetUnitProperty("PLAYER_ATTACK_INDEX", 1f);
        player.UnitMovementDirection = Vector3.right;
        Engine.Step(2);
        offence.enabled = true;
        Engine.Run(0.4f);
        Assert.Equal(83, enemy.CurrentHP);
        // HP 88 minus 5 gives 83. Knock-back of 3 along Vector3.right moves the enemy from 0.6 to
        // 3.6, checked to one decimal.
        Assert.Equal(3.6f, enemy.transform.position.x, 1);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
    [Fact]
    public void LauncherReloadsOneShotAtATimeAndRefillsInTheBackgroundWhenPutAway()
    {
        var player = Unit("Player", "PlayerUnit", 100, Vector3.zero);
        player.gameObject.SetActive(true);
        var go = new GameObject("Weapon_Launcher");
        go.SetActive(false);
        var launcher = go.AddComponent<WeaponLauncher>();
        launcher.WeaponCategoryName = "Launcher";
        // With 0.1 s per shot, the 0.15 s run below is enough for one shot and short of a second.
        launcher.MaxAmmo = 4;
        launcher.ReloadSpeedPerAmmo = 0.1f;
        go.SetActive(true);
        // Activating the launcher fills it to MaxAmmo before it joins the weapon bar.
        Assert.Equal(4, launcher.Ammo);
        player.Weapons.AddWeapon(launcher);
        launcher.Ammo = 1;
        Assert.Equal("1 / 4", launcher.AmmoStatus);

        var flashed = new List<object>();
        System.Action<object, object> onFlash = (w, l) => flashed.Add(w);
        MessageCenter.shared.Register("SYSTEM_PLAYER_FLASH_AMMO", onFlash);
        try
        {
            launcher.Reload();
            // A second Reload while one is running must not queue another shot. After 0.15 s the
            // ammo is 2, not 3.
            launcher.Reload();
            Assert.True(launcher.IsReloading);
            Engine.Run(0.15f);
            Assert.Equal(2, launcher.Ammo);
            Assert.False(launcher.IsReloading);

            // cancelled: no shot added
            launcher.Reload();
            launcher.CancelReload();
            // After CancelReload the same 0.15 s adds nothing, so ammo stays at 2.
            Engine.Run(0.15f);
            Assert.Equal(2, launcher.Ammo);

            // put away half empty: the rest comes back in the background, silently; full means a delay before the next reload
            launcher.OnDeactive(player);
            Engine.Run(0.5f);
            Assert.Equal(4, launcher.Ammo);
            Assert.Equal(1f, launcher.ReloadDelay);
            launcher.Ammo = 3;
            // After the background refill, ReloadDelay is 1, so a Reload at 3 of 4 does not start
            // at once.
            launcher.Reload();
            Assert.False(launcher.IsReloading);
        }
        finally { MessageCenter.shared.UnRegister("SYSTEM_PLAYER_FLASH_AMMO", onFlash); }
        Assert.Equal(new object[] { 2 }, flashed);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void EnhancingAddsFifteenPercentDamageUpToThreeTimes()
    {
        var player = Unit("Player", "PlayerUnit", 100, Vector3.zero);
        var enemy = Unit("Enemy", "EnemyUnit", 200, Vector3.right);
        player.gameObject.SetActive(true);
        enemy.gameObject.SetActive(true);
        var sword = Weapon<WeaponSingleHandSword>(player, "SingleHandSword", 20);
        // Four calls but EnhancedCount stops at 3, and the title gains one "+" per enhancement.
        for (int i = 0; i < 4; i++) sword.Enhance();
        Assert.True(sword.Enhanced);
        Assert.Equal(3, sword.EnhancedCount);
        Assert.EndsWith("+++", sword.WeaponTitle);
        // The hit is called directly with a null second argument, so no triggers or physics are
        // involved. The enhanced blow deals 32: 12 above the base 20, the same 12 shown as "(+12)"
        // by the copy.
        sword.OnHitTarget(enemy, null);
        Assert.Equal(200 - 32, enemy.CurrentHP);

        var copy = sword.CreateEnhanced();
        Assert.Equal(3, copy.EnhancedCount);
        Assert.Contains("(+12)", copy.DamageText);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }


    static void Press(string button)
    {
        // The button is held for two steps and released for two, so each Press is one separate
        // down-up for the input layer.
        Pad.SetButton(button, true);
        Engine.Step(2);
        Pad.SetButton(button, false);
        Engine.Step(2);
    }

    [Fact]
    public void WeaponSkillStrikesTheNearEnemyOnceEveryThreeSecondsAndTheAltarSwapsTheWeapon()
    {
        Scenes.Register();
        new GameObject("InputMgrHelper").AddComponent<SCBInput.InputMgrHelper>();
        MainCamera();
        var player = Unit("Player", "PlayerUnit", 100, Vector3.zero, "PlayerDefaultActionGroup");
        player.gameObject.AddComponent<WeaponSpecialSkill>();
        player.gameObject.SetActive(true);
        // The player is entered into the unit dictionary under id 0, which the skill code can look
        // up.
        UnitSpawn.UnitMgr.shared.AddUnitToDict(0, player.gameObject);
        var club = Weapon<WeaponClub>(player, "Club", 10);
        club.PrefabSpecialSkill = Resources.MakeAsset(new GameObject("ClubQuake"));
        // The Goblin's trigger sits at (1.5, 1, 0). The quake clone must appear at exactly that
        // point, on the near enemy rather than on the player.
        Target<UnitHit>("Goblin", "EnemyUnit", 50, new Vector3(1.5f, 1f, 0f)).transform.parent.gameObject.SetActive(true);
        Engine.Step(2);

        Press("WeaponSkill");
        // A second press at once falls inside the cooldown, so there is still a single quake.
        Press("WeaponSkill");
        var quakes = System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "ClubQuake(Clone)");
        Assert.Single(quakes);
        Assert.Equal(new Vector3(1.5f, 1f, 0f), quakes[0].position);
        // After 3.1 s the cooldown has passed and the next press spawns a second quake.
        Engine.Run(3.1f);
        Press("WeaponSkill");
        Assert.Equal(2, System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "ClubQuake(Clone)").Length);

        // the altar's weapon goes to the player, the player's club stays on the altar
        var altar = new GameObject("SwapWeapon");
        var anchor = Child(altar, "anchor", typeof(Animation));
        Child(altar, "sprite", typeof(SpriteRenderer));
        // The altar gets an animated anchor, a sprite and prefabs for its effect and holy light,
        // set through Set on the named members.
        var swap = altar.AddComponent<LordeTo.SwapWeapon>();
        Set(swap, "anchor", anchor.GetComponent<Animation>());
        Set(swap, "fx", Resources.MakeAsset(new GameObject("SwapFx")));
        Set(swap, "holylight", Resources.MakeAsset(new GameObject("HolyLight")));
        var axePrefab = new GameObject("Weapon_Axe");
        axePrefab.SetActive(false);
        // The altar weapon is a WeaponHammer in the "Hammer" category. Only its object name,
        // Weapon_Axe, tells it apart in the assertion.
        var axe = axePrefab.AddComponent<WeaponHammer>();
        axe.WeaponCategoryName = "Hammer";
        Resources.MakeAsset(axePrefab);
        swap.SetWeapon(axe);
        Engine.Step(2);
        swap.ChangePlayerWeapon();
        Engine.Step(2);
        // The player now holds a clone of the altar's prefab. The club they held is moved under
        // the altar and deactivated.
        Assert.Equal("Weapon_Axe(Clone)", player.Weapons.CurWeapon().WeaponGameObject.name);
        Assert.Same(altar.transform, club.transform.parent);
        Assert.False(club.gameObject.activeSelf);
        Assert.NotNull(GameObject.Find("HolyLight(Clone)"));
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
    // ---- 4. being hit, destructibles ----

    [Fact]
    public void FireTicksAndAnExplosionHurtTheEnemySetItsTreesHitFlagsAndKnockItBack()
    {
        HitEffects();
        var hit = Target<UnitHit>("Goblin", "EnemyUnit", 100, new Vector3(0.4f, 0f, 0f));
        var enemy = hit.GetComponentInParent<UnitController>(true);
        // The behaviour tree carries the "hit" flag and "hitcount" counter that the hit code
        // writes; both must exist before activation.
        var bt = enemy.gameObject.AddComponent<BehaviorTree>();
        bt.SetVariable("hit", new SharedBool());
        bt.SetVariable("hitcount", new SharedInt());
        enemy.gameObject.SetActive(true);

        // a burning unit: its flame (offence trigger) hurts on contact, then every damage interval while it stays
        var flame = Unit("Flame", "EnemyUnit", 10, Vector3.zero);
        flame.DefaultDamage = 8;
        // The FireRaiser damages on first contact and then again every 0.5 s while the contact
        // lasts.
        Set(flame.gameObject.AddComponent<FireRaiser>(), "damageInterval", 0.5f);
        var fire = Offence(flame, "EnemyUnitOffence");
        flame.gameObject.SetActive(true);
        Engine.Step(2);
        fire.enabled = true;
        Engine.Step(2);
        // Contact deals the flame's DefaultDamage of 8, so 100 becomes 92. The target is also
        // slowed by -0.5 through FireSlowMovement.
        Assert.Equal(92, enemy.CurrentHP);
        Assert.True((bool)bt.GetVariable("hit").GetValue());
        Assert.Equal(-0.5f, enemy.GetUnitProperty("FireSlowMovement"));
        Engine.Run(0.7f);
        // During 0.7 s two more ticks land, 92 minus 2 times 8 giving 76, so three hits are
        // counted.
        Assert.Equal(76, enemy.CurrentHP);
        Assert.Equal(3, (int)bt.GetVariable("hitcount").GetValue());
        fire.enabled = false;
        Engine.Step(3);
        // Three steps after the flame goes out the slow is back to 0. After two more seconds HP is
        // unchanged and hitcount reads 2.
        Assert.Equal(0f, enemy.GetUnitProperty("FireSlowMovement"));
        Engine.Run(2f);
        Assert.Equal(76, enemy.CurrentHP);
        Assert.Equal(2, (int)bt.GetVariable("hitcount").GetValue());

        // a bomb's blast: AOE damage once and a push away from the blast
        var bomb = Unit("Bomb", "EnemyUnit", 1, new Vector3(0f, 0f, 0f));
        var blast = Child(bomb.gameObject, "blast");
        blast.AddComponent<CircleCollider2D>().isTrigger = true;
        blast.AddComponent<AOEDamage>().Damage = 30;
        blast.AddComponent<Utility_Knockback>().Distance = 1f;
        bomb.gameObject.SetActive(true);
        float x = enemy.transform.position.x;
        Engine.Run(0.3f);
        Assert.Equal(46, enemy.CurrentHP);
        // 76 minus 30 gives 46. The push for Distance 1 must land between 0.8 and 1.05 along x.
        Assert.InRange(enemy.transform.position.x - x, 0.8f, 1.05f);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void StonesBreakOnlyUnderAStoneBreakerAndShowASparkOtherwise()
    {
        HitEffects();
        Prefab("VisualEffect/stone_weapon_collision_particle");
        var stone = Target<StoneHit>("Stone", "Destructible", 40, new Vector3(0.5f, 0f, 0f));
        // The layer is reset because Target put the trigger on EnemyUnitDefence for any non-player
        // layer.
        stone.gameObject.layer = LayerMask.NameToLayer("Destructible");
        stone.DeathPrefabEffectPlayerOnly = false;
        var rock = stone.GetComponentInParent<UnitController>(true);
        rock.gameObject.SetActive(true);
        var player = Unit("Player", "PlayerUnit", 100, Vector3.zero);
        player.gameObject.SetActive(true);
        var sword = Weapon<WeaponSingleHandSword>(player, "SingleHandSword", 25);
        var offence = Offence(player, "PlayerUnitOffence");
        offence.gameObject.AddComponent<PlayerDamageNotify>();
        Engine.Step(2);

        offence.enabled = true;
        Engine.Step(2);
        // A plain sword does not damage the stone, so HP stays 40. The blow shows a collision
        // spark instead.
        Assert.Equal(40, rock.CurrentHP);
        Assert.NotNull(GameObject.Find("stone_weapon_collision_particle(Clone)"));

        offence.enabled = false;
        var hammer = Weapon<WeaponHammer>(player, "Hammer", 25);
        Set(hammer, "hitSounds", new[] { "h1" });
        // Adding StoneBreaker to the hammer is what lets its blows hurt the stone.
        hammer.gameObject.AddComponent<StoneBreaker>();
        player.Weapons.NextWeapon(false);
        Engine.Step(2);
        offence.enabled = true;
        Engine.Step(2);
        // 40 minus 25 gives 15. The next contact, after toggling the box off and on, takes 15
        // below zero, so the rock dies and its trigger collider is disabled.
        Assert.Equal(15, rock.CurrentHP);
        offence.enabled = false;
        Engine.Step(2);
        offence.enabled = true;
        Engine.Step(2);
        Assert.True(!rock.Alive, "hp " + rock.CurrentHP);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        Assert.False(stone.GetComponent<Collider2D>().enabled);
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
    // ---- 5. hit feedback ----

    static float Brightness(SkeletonAnimation skeleton)
    {
        // The flash is read from the renderer's property block rather than from the shared
        // material, so only this unit's value is seen.
        var block = new MaterialPropertyBlock();
        skeleton.GetComponent<MeshRenderer>().GetPropertyBlock(block);
        return block.GetFloat("_Brightness");
    }

    /// The player as his prefab holds him: action group over a skeleton, tree with the hit variables, frame freeze, the defence trigger (PlayerHit) and the duel trigger.
    static (UnitController player, PlayerHit hit) Player()
    {
        // The action group gives the player a skeleton child, which the frame freeze and the hit
        // flash work on.
        var player = Unit("Player", "PlayerUnit", 100, Vector3.zero, "PlayerDefaultActionGroup");
        player.gameObject.tag = "Player";
        var bt = player.gameObject.AddComponent<BehaviorTree>();
        bt.SetVariable("hit", new SharedBool());
        bt.SetVariable("hitindex", new SharedInt());
        var freeze = player.gameObject.AddComponent<PlayerFrameFreeze>();
        // Sa is the body skeleton made by Unit. WeaponAnim is a separate "weapon" skeleton child.
        freeze.Sa = player.GetComponentInChildren<SkeletonAnimation>(true);
        freeze.WeaponAnim = Child(player.gameObject, "weapon", typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
        var duel = Child(player.gameObject, "duel");
        duel.AddComponent<CircleCollider2D>().isTrigger = true;
        var hitGo = Child(player.gameObject, "hit");
        hitGo.layer = LayerMask.NameToLayer("PlayerUnitDefence");
        hitGo.AddComponent<CircleCollider2D>().isTrigger = true;
        var hit = hitGo.AddComponent<PlayerHit>();
        // The defence trigger is linked to the duel trigger's PlayerDuelSystem so a hit can
        // consult it.
        hit.Duel = duel.AddComponent<PlayerDuelSystem>();
        return (player, hit);
    }

    static (UnitController orc, Collider2D offence) Orc(int damage, Vector3 at)
    {
        var orc = Unit("Orc", "EnemyUnit", 100, at);
        // The orc's blow damage comes from DefaultDamage; the fact then enables the returned
        // offence trigger.
        orc.DefaultDamage = damage;
        var offence = Offence(orc, "EnemyUnitOffence");
        orc.gameObject.SetActive(true);
        return (orc, offence);
    }

    [Fact]
    public void AHeavyBlowFreezesTheGameFlashesThePlayerAndShowsTheDamageNumber()
    {
        // The fact freezes Time.timeScale, so TimeUtil.Reset runs both before and in the finally
        // block, keeping other facts from running frozen.
        TimeUtil.Reset();
        HitEffects();
        var number = Prefab("DamageNumber", typeof(RectTransform));
        Child(number, "text", typeof(RectTransform), typeof(UnityEngine.UI.Text));
        Child(number, "bk", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        Prefab("UI/UnitHP", typeof(RectTransform));
        // The damage number is spawned under the WorldSpaceCanvas. Its text is read back through
        // CurrentBaseT<WorldSpaceCanvas>.current.
        new GameObject("WorldSpaceCanvas", typeof(Canvas)).AddComponent<WorldSpaceCanvas>();
        var ui = new GameObject("HpDamageUI");
        ui.SetActive(false);
        // HpDamageUI stays inactive until its number prefab is set, so it starts up with the
        // prefab in place.
        Set(ui.AddComponent<HpDamageUI>(), "prefabNormalDamage", number);
        ui.SetActive(true);
        var (player, hit) = Player();
        player.gameObject.SetActive(true);
        // The orc's box at x 0.6 overlaps the player's defence trigger at the origin, and 25
        // damage leaves 75 HP.
        var (orc, offence) = Orc(25, new Vector3(0.6f, 0f, 0f));
        Engine.Step(2);
        try
        {
            offence.enabled = true;
            Engine.Step(2);
            var skeleton = player.ActionMgr.SpineAnim;
            var bt = player.GetComponent<BehaviorTree>();
            Assert.Equal(75, player.CurrentHP);
            Assert.Equal(0f, Time.timeScale);
            // Brightness 9 is the flash at its peak. The tree records the hit with hitindex 1.
            Assert.Equal(9f, Brightness(skeleton));
            Assert.True((bool)bt.GetVariable("hit").GetValue());
            Assert.Equal(1, bt.GetVariable("hitindex").GetValue());
            var text = CurrentBaseT<WorldSpaceCanvas>.current.GetComponentInChildren<UnityEngine.UI.Text>();
            // The number text ends with the damage, 25, inside a color tag.
            Assert.EndsWith(">25</color>", text.text);

            // 0.2 s of real time for a 20-39 blow, then the game speeds up again over half a second and the flash fades
            Engine.Step(11);
            // Eleven more steps are still inside the freeze, three more have the game speeding
            // back up, and 32 after that restore full speed.
            Assert.Equal(0f, Time.timeScale);
            Engine.Step(3);
            Assert.InRange(Time.timeScale, 0.01f, 0.5f);
            Engine.Step(32);
            Assert.Equal(1f, Time.timeScale);
            Engine.Step(20);
            Assert.Equal(1f, Brightness(skeleton));
            // Once the flash has faded to brightness 1, the blow has also pushed the player back
            // past -0.1 along x.
            Assert.True(player.transform.position.x < -0.1f, "pushed back: " + player.transform.position.x);
        }
        finally { TimeUtil.Reset(); }
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }
    // ---- 6. items, wallet ----

    static T Item<T>(string id, int dbId) where T : ItemBase
    {
        var go = new GameObject("Item_" + id);
        go.SetActive(false);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var item = go.AddComponent<T>();
        item.ID = id;
        // dbId is set before the item is activated, so its startup already sees the id used for
        // its database lookup.
        Set(item, "dbId", dbId);
        go.SetActive(true);
        return item;
    }

    [Fact]
    public void ACoinFliesIntoTheWalletAndItemsFillTheSlotsWithDatabaseConfig()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        // The row is for item 7 at level 2 with value 3. AquireItem records item 7 at level 2, so
        // a "bomb" with dbId 7 gets a max count of 3, while id 8 has no row and gets 0.
        DbUtil.active.Execute("insert into item_level_cost (id, field, level, value, cost) values (7, '数量', 2, 3, 100)");
        PlayerAbility.AquireItem(7, "数量", 2);
        try
        {
            var player = Unit("Player", "PlayerUnit", 100, Vector3.zero);
            var wallet = player.gameObject.AddComponent<PlayerWallet>();
            player.gameObject.AddComponent<CameraFollower>();
            player.gameObject.SetActive(true);
            var coin = new GameObject("Coin");
            coin.SetActive(false);
            coin.transform.position = new Vector3(3f, 0f, 0f);
            var spine = coin.AddComponent<SkeletonAnimation>();
            coin.AddComponent<SupplyPickUp>().GoldCoins = 20;
            coin.AddComponent<CoinPickupAnimator>();
            coin.SetActive(true);
            Engine.Step(2);
            // The coin holds 20, but after two steps the wallet has only 10 and the coin shows its
            // "few" animation. It later settles into "few_standby" at 0.3 speed.
            Assert.Equal(10, wallet.Coins);
            Assert.Equal("few", spine.AnimationName);
            Engine.Run(1.6f);
            Assert.Equal("few_standby", spine.AnimationName);
            Assert.Equal(0.3f, spine.timeScale);

            var shown = Messages(() =>
            {
                // Moving the player next to the coin triggers the pickup: the message is sent
                // once, the wallet reaches 30 and the coin object is destroyed.
                player.transform.position = new Vector3(2.5f, 0f, 0f);
                Engine.Step(2);
            }, "PlayerPickupCoin");
            Assert.Equal(new[] { "PlayerPickupCoin" }, shown);
            Assert.Equal(30, wallet.Coins);
            Assert.True(coin == null);

            // a 20 % discount: 25 costs 20; then 20 (16) is more than is left
            wallet.Discount = 0.2f;
            // With a 0.2 discount, 25 costs 20, leaving 10 of 30. 20 would cost 16, more than 10,
            // so the payment fails and the coins stay unchanged; a negative amount is refused.
            Assert.True(wallet.Pay(25));
            Assert.Equal(10, wallet.Coins);
            Assert.False(wallet.Pay(20));
            Assert.Equal(10, wallet.Coins);
            Assert.False(wallet.Pay(-1));

            // items: the database sets the max count of an owned item; equal items stack, others take the next slots
            var bombs = Item<PickUpCommonItems>("bomb", 7);
            Assert.Equal(3, bombs.ItemCountOrg);
            Assert.Equal(0, Item<PickUpCommonItems>("bread", 8).ItemCountOrg);
            Assert.True(player.Items.AddItem(bombs, false));
            // The second bomb stacks onto the first, making a count of 2. The rope takes the next
            // slot and the last two of the four slots stay null.
            Assert.True(player.Items.AddItem(Item<PickUpCommonItems>("bomb", 7), false));
            var rope = Item<PickUpCommonItems>("rope", 0);
            Assert.True(player.Items.AddItem(rope, false));
            Engine.Step();
            Assert.Equal(2, bombs.Count);
            Assert.Equal(new IItem[] { bombs, rope, null, null }, player.Items.ItemList);
            Assert.Same(bombs, player.Items.CurItem());

            // the item bar leaves the pause message with its unit: a bomb held down as the unit goes is not thrown by a pause
            player.Items.CurItemConsumeBtnDown();
            // Destroy takes effect at the end of the frame, so the step lets the player go before
            // the pause message is sent. The held bomb must not be used, so its count stays 2.
            Object.Destroy(player.gameObject);
            Engine.Step();
            MessageCenter.shared.SendMessage("PAUSE_GAME", true);
            Assert.Equal(2, bombs.Count);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
        finally { PlayerAbility.DeleteAll(); }
    }
}
