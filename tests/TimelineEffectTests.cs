using SeldaVan;
using Spine.Unity;
using UnityEngine;
using Xunit;

public class TimelineEffectTests : TestWorld
{
    static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<SpriteRenderer>();
        return Resources.MakeAsset(go);
    }

    static UnitController Unit(string name, Vector3 at, int layer)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.layer = layer;
        go.transform.position = at;
        var uc = go.AddComponent<UnitController>();
        uc.HP = 30;
        go.SetActive(true);
        return uc;
    }

    // The target's hurtbox, as enemy prefabs hold it: a trigger body with the UnitHit (or a subclass).
    static T Hurtbox<T>(UnitController target) where T : UnitHit
    {
        var go = Child(target.gameObject, "Hurtbox", typeof(Rigidbody2D), typeof(CircleCollider2D));
        go.GetComponent<Rigidbody2D>().gravityScale = 0f;
        go.GetComponent<CircleCollider2D>().isTrigger = true;
        return go.AddComponent<T>();
    }

    // The attacker's blade: a trigger on the offence layer carrying the weapon's hit effect.
    static T Blade<T>(UnitController attacker) where T : UnitHitSpecialEffect
    {
        var go = new GameObject("Blade");
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        go.transform.SetParent(attacker.transform, false);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        return go.AddComponent<T>();
    }

    static int Count(string name)
    {
        int n = 0;
        foreach (var go in Object.FindObjectsOfType<Transform>()) if (go.name == name) n++;
        return n;
    }

    [Fact]
    public void WeaponHitsSpawnTheEffectOfTheAttackStepAndBlood()
    {
        int enemyLayer = LayerMask.NameToLayer("EnemyUnit");
        var player = Unit("Player", Vector3.zero, LayerMask.NameToLayer("PlayerUnit"));
        player.Orientation = UnitOrientation.RIGHT;
        player.SetUnitProperty("PLAYER_ATTACK_INDEX", 2f);
        var enemy = Unit("Enemy", new Vector3(0.5f, 0f, 0f), enemyLayer);
        var hurtbox = Hurtbox<UnitHit>(enemy);
        var sword = Blade<SingleHandSwordUnitHitSpecialEffect>(player);
        sword.Slash1 = Prefab("Slash1");
        sword.Slash2 = Prefab("Slash2");
        sword.Slash3 = Prefab("Slash3");
        sword.Blood1 = Prefab("Blood");
        Engine.Step();

        sword.gameObject.SetActive(true);
        Engine.Step(2);
        Assert.Equal(20, enemy.CurrentHP);
        Assert.Equal(1, Count("Slash2(Clone)"));
        Assert.Equal(0, Count("Slash1(Clone)"));
        var blood = GameObject.Find("Blood(Clone)");
        Assert.Equal(enemy.SfxPos + hurtbox.Offset, blood.transform.position);
        Assert.Equal(0f, blood.transform.localEulerAngles.z, 3);

        // A unit whose hurtbox plays no hit effect still takes the damage.
        var golem = Unit("Golem", new Vector3(5.5f, 0f, 0f), enemyLayer);
        Hurtbox<UnitHitWithoutSpecialEffect>(golem);
        sword.gameObject.SetActive(false);
        player.transform.position = new Vector3(5f, 0f, 0f);
        Engine.Step();
        sword.gameObject.SetActive(true);
        Engine.Step(2);
        Assert.Equal(20, golem.CurrentHP);
        Assert.Equal(1, Count("Slash2(Clone)"));
        Assert.Empty(Errors);
    }

    static ParticleSystem Particles(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var ps = go.AddComponent<ParticleSystem>();
        var main = ps.main;
        main.playOnAwake = false;
        Resources.MakeAsset(go);
        return ps;
    }

    // A unit whose Spine child walks with a step event at 0.2 s into each 1 s loop.
    static SkeletonAnimation Walker(string name, string stepEvent, PlayerGroundState.GroundState ground, out PlayerGroundState state)
    {
        var go = new GameObject(name);
        go.AddComponent<UnitController>();
        state = go.AddComponent<PlayerGroundState>();
        state.groundState = ground;
        var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
        data.GetSkeletonData(true).FindAnimation("walk").Events.Add(new Spine.Event(0.2f, new Spine.EventData(stepEvent)));
        var spineGo = new GameObject("Spine");
        spineGo.SetActive(false);
        spineGo.transform.SetParent(go.transform, false);
        var spine = spineGo.AddComponent<SkeletonAnimation>();
        spine.skeletonDataAsset = data;
        spine.loop = true;
        spine.AnimationName = "walk";
        return spine;
    }

    [Fact]
    public void StepEventsRaiseDustAndSoundOnGroundAndRipplesInWater()
    {
        var ripple = Prefab("Ripple");
        var spine = Walker("Player", "dust", PlayerGroundState.GroundState.Ground, out var ground);
        var steps = spine.gameObject.AddComponent<PlayerStepEffect>();
        Set(steps, "circle", ripple);
        foreach (var f in new[] { "m_dust", "m_oil", "m_sand", "m_egg" }) Set(steps, f, Particles(f.Substring(2)));
        Set(steps, "Sound", new AK.Wwise.Event { Name = "Play_Footstep" });
        spine.gameObject.SetActive(true);
        var enemy = Walker("Enemy", "sound", PlayerGroundState.GroundState.Water, out _);
        Set(enemy.gameObject.AddComponent<SeldaVan.EnemyStepEffect>(), "circle", ripple);
        enemy.gameObject.SetActive(true);
        Engine.Step();
        var dust = spine.transform.parent.Find("dust(Clone)").GetComponent<ParticleSystem>();
        Assert.False(dust.IsAlive());

        Engine.Run(0.25f);
        Assert.Contains(AkSoundEngine.Posted, p => p.eventName == "Play_Footstep" && p.gameObject == spine.gameObject);
        Assert.True(dust.IsAlive());
        Assert.Equal(1, Count("Ripple(Clone)"));

        ground.groundState = PlayerGroundState.GroundState.Water;
        AkSoundEngine.Posted.Clear();
        Engine.Run(1f);
        Assert.Empty(AkSoundEngine.Posted);
        Assert.Equal(2, Count("Ripple(Clone)"));
        Engine.Run(0.8f);
        Assert.Equal(0, Count("Ripple(Clone)"));
        Assert.Empty(Errors);
    }
}
