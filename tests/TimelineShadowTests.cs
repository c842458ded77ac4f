using SeldaVan;
using UnityEngine;
using Xunit;

public class TimelineShadowTests : TestWorld
{
    [Fact]
    public void UnitsDarkenInsideAShadowAndRecoverWhenTheyLeave()
    {
        int playerLayer = LayerMask.NameToLayer("PlayerUnit");
        var shade = new GameObject("TreeShadow");
        shade.AddComponent<BoxCollider2D>().isTrigger = true;
        shade.AddComponent<ShadowOnUnit>().playerMask = 1 << playerLayer;
        var go = new GameObject("Player");
        // Kept inactive while its parts are added, so the unit's Awake and OnEnable run once, with
        // UnitMeshRenderer already set.
        go.SetActive(false);
        go.layer = playerLayer;
        go.transform.position = new Vector3(5f, 0f, 0f);
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<CircleCollider2D>();
        var uc = go.AddComponent<UnitController>();
        var spine = Child(go, "Spine", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        // 0.4 is the material's own level, which the unit must restore once it leaves the shadow.
        spine.material.SetFloat("_MinBrightness", 0.4f);
        uc.UnitMeshRenderer = spine;
        go.SetActive(true);
        Engine.Step();

        // The shadow's trigger sits at the origin and x = 5 lies outside it, so this move alone
        // puts the unit in shade.
        go.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        Assert.Equal(0f, spine.material.GetFloat("_MinBrightness"));

        go.transform.position = new Vector3(5f, 0f, 0f);
        Engine.Run(0.1f);
        Assert.Equal(0.4f, spine.material.GetFloat("_MinBrightness"));
        Assert.Empty(Errors);
    }
}
