/*
 * Plays the host's player prefab from scripted input. RunHost runs a script made of ToSafeRoom or
 * ToBattleRoom followed by button names and empty lines. OnceInTheRoom places enemies for the
 * player, Seen returns a check that reports whether its condition held at any time, and RunHost's
 * callback captures values for the asserts.
 */
using System;
using System.Collections.Generic;
using Mivador;
using SeldaVan;
using UnityEngine;
using Xunit;

/// <summary>The host's player prefab in play: the combo's hit box (facing either way), the hit reaction, a beaten-down player,
/// the roll's end, standing still.</summary>
public class PlayerTests : TestWorld
{
    [Fact]
    public void EachHitOfTheComboDamagesTheEnemyAndFreezesTheGameAndTheThirdShakesTheCamera()
    {
        UnitController dummy = null;
        // The dummy stands 0.6 to the player's right.
        OnceInTheRoom(player => dummy = Enemy(player.transform.position + new Vector3(0.6f, 0f, 0f), 100));
        var shakes = new List<float>();
        // Each shake records the dummy's HP at that moment.
        Action<object, object> onShake = (w, l) => shakes.Add(dummy.CurrentHP);
        MessageCenter.shared.Register("WM.SCREENSHAKE.START", onShake);
        var frozen = Seen(() => Time.timeScale == 0f);
        RunHost(ToSafeRoom + "Atk\nAtk\n\nAtk\n\n\n");

        Assert.Equal(70, dummy.CurrentHP);
        // A single shake, seen at 70 HP = 100 − 3 × 10, so only the third blow shakes.
        Assert.Equal(new[] { 70f }, shakes);
        Assert.True(frozen());
        Assert.Empty(Errors);
    }

    [Fact]
    public void FacingLeftTheComboDamagesTheEnemyToHisLeft()
    {
        UnitController dummy = null;
        // Once 45 frames have passed in the safe room, a dummy is spawned 0.95 to the player's
        // left.
        Engine.FrameEnded += () => { if (!dummy && Time.frameCount >= InSafeRoom + 45) dummy = Enemy(InitTest.Player.transform.position + new Vector3(-0.95f, 0f, 0f), 100); };
        RunHost(ToSafeRoom + "Left\n\nAtk\nAtk\n\nAtk\n\n\n");

        Assert.Equal(70, dummy.CurrentHP);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AHeavyBlowFreezesTheGameBrieflyPushesThePlayerBackAndPlaysHisHitReaction()
    {
        Vector3 from = default;
        OnceInTheRoom(player =>
        {
            from = player.transform.position;
            Enemy(from + new Vector3(0.3f, 0f, 0f), 100, 25);
        });
        var frozen = Seen(() => Time.timeScale == 0f);
        var reacted = Seen(() => Hero && Hero.ActionMgr.ActiveActionCategory.LastAction == "hit");
        int hp = 0;
        Vector3 to = default;
        RunHost(ToSafeRoom + "\n\n", () =>
        {
            hp = Hero.CurrentHP;
            to = InitTest.Player.transform.position;
        });

        Assert.Equal(75, hp);
        Assert.True(frozen());
        // The freeze is over by the end and time runs at normal speed.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(reacted());
        // The player was pushed more than half a unit to the left.
        Assert.True(to.x < from.x - 0.5f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void APlayerTheGoblinBeatsDownStaysDown()
    {
        var fell = Seen(() => Hero && Hero.ActionMgr.ActiveActionCategory.CurAction == "faildown");
        // Holds if, after falling, a dead player went back to idle or attack1.
        var rose = Seen(() => fell() && Hero && !Hero.Alive && Hero.ActionMgr.ActiveActionCategory.LastAction is "idle" or "attack1");
        // Fifty-four empty lines give the goblin time to beat the player down before he tries to
        // roll and attack.
        RunHost(ToSafeRoom + ToBattleRoom + new string('\n', 54) + "Roll\nAtk\n\n");

        Assert.True(fell());
        Assert.False(rose());
        Assert.Empty(Errors);
    }

    [Fact]
    public void AStunningBlowStunsThePlayerWhoseSkeletonShakesAsHeStruggles()
    {
        OnceInTheRoom(player =>
        {
            // an enemy whose club breaks bones: its blows stun
            var foe = Enemy(player.transform.position + new Vector3(0.3f, 0f, 0f), 100, 10);
            var club = new GameObject("Club", typeof(BuffHammerBreaker)).AddComponent<NorviLor.WeaponClub>();
            foe.Weapons.AddWeapon(club);
            // The foe's Atk child reports its blows with the club, which carries
            // BuffHammerBreaker.
            foe.transform.Find("Atk").gameObject.AddComponent<NorviLor.EnemyDamageNotify>().Weapon = club;
        });
        var stunned = Seen(() => Hero && Hero.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.STUN) > 0);
        // A Skeleton child off its zero x position means it is shaking.
        var shaken = Seen(() => InitTest.Player && InitTest.Player.transform.Find("Skeleton").localPosition.x != 0f);
        RunHost(ToSafeRoom + "\nAtk\nRoll\nAtk\n\n");

        Assert.True(stunned());
        Assert.True(shaken());
        Assert.True(Errors.Count == 0, string.Join("\n", Errors));
    }

    [Fact]
    public void ARollEndsWithEndRollCarryingThePlayersId()
    {
        var ends = new List<object>();
        OnceInTheRoom(player => MessageCenter.shared.Register("EndRoll", (w, l) => ends.Add(w)));
        object[] ended = null;
        int id = -1;
        RunHost(ToSafeRoom + "Roll\n\n", () =>
        {
            ended = ends.ToArray();
            id = Hero.UnitInstanceID;
        });

        // Exactly one EndRoll, whose first argument is the player's UnitInstanceID.
        Assert.Equal(new object[] { id }, ended);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AStandingPlayerKeepsTheAnimationACutsceneGivesHim()
    {
        OnceInTheRoom(player =>
        {
            // a cutscene's player clip starts
            var clip = ScriptableObject.CreateInstance<PlayerAsset>();
            clip.anim = "Sit";
            clip.loop = true;
            var play = new PlayerBehaviour { asset = clip };
            // The clip is started by hand with default playable arguments.
            play.OnGraphStart(default);
            play.OnBehaviourPlay(default, default);
        });
        string action = null;
        RunHost(ToSafeRoom + "\n", () => action = Hero.ActionMgr.SpineAnim.AnimationName);

        // The player still plays the cutscene's Sit animation, whose name starts with "Sit_".
        Assert.StartsWith("Sit_", action);
        Assert.Empty(Errors);
    }
}
