using System.Linq;
using SeldaVan;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The dungeon's rooms in play, from the host's input: their walls, the battle room's goblin and the relic room.</summary>
public class RoomTests : TestWorld
{
    /// <summary>From the battle room's door: the goblin killed, on through the right door into the relic room, between its relics and its pillar.</summary>
    const string ToRelicRoom = "Right\nRight\nRight\nRight\nAtk\n\n\n\nRight\nRight\nRight\nRight\nRight\nRight\nRight\nRight\nRight\nRight\n";

    [Fact]
    public void ThePlayerCannotWalkOutOfARoomButByItsDoors()
    {
        var escaped = Seen(() => Hero && LordeTo.Area.Current && !LordeTo.Area.Current.GetComponent<Collider2D>().OverlapPoint(Hero.transform.position));
        string room = null;
        RunHost(ToSafeRoom + string.Concat(Enumerable.Repeat("Left\n", 9).Concat(Enumerable.Repeat("Up\n", 6)).Concat(Enumerable.Repeat("Down\n", 10))),
            () => room = ProceduralDungeon.LayoutMgr.ActiveRoom.Config.name);

        Assert.Equal("safe", room);
        Assert.False(escaped());
        Assert.Empty(Errors);
    }

    [Fact]
    public void InTheBattleRoomTheGoblinReachesThePlayerAndHitsHim()
    {
        var reacted = Seen(() => Hero && Hero.ActionMgr.ActiveActionCategory.LastAction == "hit");
        int hp = 0;
        RunHost(ToSafeRoom + ToBattleRoom + new string('\n', 20), () => hp = Hero.CurrentHP);

        Assert.InRange(hp, 1, 99);
        Assert.True(reacted());
        Assert.Empty(Errors);
    }

    [Fact]
    public void StandingStillTheGoblinKillsThePlayerWhoFallsAndTheRunEndsInTheHub()
    {
        var fell = Seen(() => Hero && !Hero.Alive && Hero.ActionMgr.ActiveActionCategory.CurAction == "faildown");
        bool home = false;
        // on the way, the 7 key: the hack mode's game-over key, which ends no run of a player out of that mode
        RunHost(ToSafeRoom + "Alpha7\n" + ToBattleRoom + new string('\n', 80), () => home = SceneManager.GetActiveScene().name == LordeTo.Home.SceneName && UnityEngine.Object.FindObjectOfType<UnitController>().Alive);

        Assert.True(fell());
        Assert.True(home);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ADeadGoblinNeitherFollowsNorHitsThePlayer()
    {
        const int killed = 60 + 37 * 30;   // the line after the blow and a second more
        Vector3 lay = default, at = default;
        int hp = 0, hpAtEnd = 0;
        Engine.FrameEnded += () =>
        {
            if (Time.frameCount != killed) return;
            lay = GameObject.Find("Goblin").transform.position;
            hp = Hero.CurrentHP;
        };
        bool alive = true;
        RunHost(ToSafeRoom + ToBattleRoom + "Right\nRight\nRight\nRight\nAtk\n\n\nUp\nUp\n\n\n\n\n", () =>
        {
            var goblin = GameObject.Find("Goblin");
            alive = goblin.GetComponent<UnitController>().Alive;
            at = goblin.transform.position;
            hpAtEnd = Hero.CurrentHP;
        });

        Assert.False(alive);
        Assert.Equal(lay, at);
        Assert.Equal(hp, hpAtEnd);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheRelicRoomsShopLaysOutItsRelicsAsThePlayerComesInAndHeTakesOne()
    {
        var offered = Seen(() => GameObject.Find("RelicShop") is GameObject shop && shop.GetComponentsInChildren<PassiveSkill_ItemPickUp>().Length == 3);
        string[] skills = null;
        int left = -1;
        RunHost(ToSafeRoom + ToBattleRoom + ToRelicRoom + "Down\nInteract\n\n", () =>
        {
            skills = Hero.ThePassiveSkillMgr.AllSkills().Select(s => s.ID).ToArray();
            left = GameObject.Find("RelicShop").GetComponentsInChildren<PassiveSkill_ItemPickUp>().Length;
        });

        Assert.True(offered());
        Assert.Single(skills);
        Assert.Equal(0, left);   // the others go with the one taken
        Assert.Empty(Errors);
    }

    [Fact]
    public void AtTheRelicPillarInteractOpensTheThreeInOneWhoseRelicThePlayerLearnsAndWalksOn()
    {
        var offered = Seen(() => Object.FindObjectOfType<SCBUI.UIRelicSelector>() is SCBUI.UIRelicSelector w && w.GetComponentsInChildren<UIPanelItemTooltips>().Length == 3);
        string[] skills = null;
        float below = 0f;
        RunHost(ToSafeRoom + ToBattleRoom + ToRelicRoom + "Up\nInteract\n\n\n\n\n\nUISubmit\n\n\n\n\n\n\n\nDown\n", () =>
        {
            skills = Hero.ThePassiveSkillMgr.AllSkills().Select(s => s.ID).ToArray();
            below = GameObject.Find("pillar").transform.position.y - Hero.transform.position.y;
        });

        Assert.True(offered());
        Assert.Single(skills);
        Assert.True(below > 1f, "he walks away from the pillar: " + below);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AtTheRelicPillarDownChoosesTheSecondRelicWhichThePlayerLearns()
    {
        string[] titles = null;
        Engine.FrameEnded += () =>
        {
            if (titles == null && Object.FindObjectOfType<SCBUI.UIRelicSelector>() is SCBUI.UIRelicSelector w && w.GetComponentsInChildren<UIPanelItemTooltips>().Length == 3)
                titles = w.GetComponentsInChildren<UIPanelItemTooltips>().Select(t => t.Title.text).ToArray();
        };
        string[] learnt = null;
        RunHost(ToSafeRoom + ToBattleRoom + ToRelicRoom + "Up\nInteract\n\n\n\n\n\nDown\nUISubmit\n\n\n\n\n\n\n\n", () =>
            learnt = Hero.ThePassiveSkillMgr.AllSkills().Select(s => LocalizeUtil.GetLocalized("passive_skill", "name_" + LocalizeUtil.Suffix, "id", s.ID)).ToArray());

        Assert.Equal(new[] { titles[1] }, learnt);
        Assert.Empty(Errors);
    }
}
