/*
 * Shows the player's timed food effects, held blueprints and ongoing food recycling as icons in a
 * cover-flow grid. Message handlers add entries when those events arrive and remove them when a
 * blueprint is unlocked or recycling ends. Entries live in a static dictionary shared by all
 * instances, so OnInit of a new panel recreates the icons of an earlier one, and Reset empties it.
 */
using System.Collections.Generic;
using System.Linq;
using NorviLor;
using UnityEngine;
using UnityEngine.UI;

public class UIPanelFoodCoverFlow : UIPanelImageCoverFlow
{
    [SerializeField] Sprite foodRecycler;
    [SerializeField] Material blueprintMat;

    public GameObject PrefabCDMask;

    /// <summary>
    /// Value is a food icon's remaining fill fraction counting down from 1 to 0, or -1 for
    /// blueprint and recycling entries, which have no timer.
    /// </summary>
    static Dictionary<ItemBase, float> items = new Dictionary<ItemBase, float>();

    public static void Reset()
    {
        items.Clear();
    }

    protected override void OnInit()
    {
        // OnDestroy undoes this registration, so a destroyed panel stops receiving messages.
        Mivador.Share<Mivador.MessageCenter>.shared.Register(obj: this, instantly: true);

        // Food resumes from its stored fraction; the other kinds are rebuilt as they were added.
        foreach (var it in items)
        {
            if (it.Key is SupplyPickUp)
            {
                CreateFood(it.Key as SupplyPickUp, it.Value);
            }
            else if (it.Key is BlueprintPickup)
            {
                CreateBlueprint(it.Key as BlueprintPickup);
            }
            else if (it.Key is TakeAwayPickup)
            {
                CreateRecycle(it.Key as TakeAwayPickup);
            }
        }
    }

    private void OnDestroy()
    {
        Mivador.Share<Mivador.MessageCenter>.shared.UnRegister(obj: this);
    }

    [Mivador.OnMessage("SYSTEM_PLAYER_EAT_FOOD")]
    private void TakeFood(object w, object l)
    {
        var pickup = w as SupplyPickUp;
        if (pickup != null)
        {
            // The pickup must not already be a key, since Dictionary.Add rejects duplicates; the
            // other handlers share this rule.
            items.Add(pickup, 1.0f);
            CreateFood(pickup);
        }
    }

    [Mivador.OnMessage("Player_Pickup_Blueprint")]
    private void TakeBlueprint(object w, object l)
    {
        var bp = w as BlueprintPickup;
        if (bp != null)
        {
            items.Add(bp, -1.0f);
            CreateBlueprint(bp);
        }
    }

    [Mivador.OnMessage("Player_Unlock_Blueprint")]
    private void RemoveBlueprint(object w, object l)
    {
        RemoveItem(w);
    }

    [Mivador.OnMessage("Player_Recycle_Food_Start")]
    private void TakeRecycle(object w, object l)
    {
        var pickup = w as TakeAwayPickup;
        if (pickup != null)
        {
            items.Add(pickup, -1.0f);
            CreateRecycle(pickup);
        }
    }

    [Mivador.OnMessage("Player_Recycle_Food_End")]
    private void RemoveFood(object w, object l)
    {
        RemoveItem(w);
    }

    private void RemoveItem(object id)
    {
        // Matches only when id is a string equal to a child's name, which is the CoverFlowName
        // given to blueprint and recycle icons. Food icons aren't named this way and leave through
        // their tween instead.
        for (int i = 0; i < TheGrid.transform.childCount; i++)
        {
            var tr = TheGrid.transform.GetChild(i);
            if (tr.name.Equals(id))
            {
                var key = items.Keys.FirstOrDefault(k =>
                    (k is BlueprintPickup bp && Equals(bp.CoverFlowName, id)) ||
                    (k is TakeAwayPickup tp && Equals(tp.CoverFlowName, id)));
                if (!ReferenceEquals(key, null))
                {
                    items.Remove(key);
                }
                Object.Destroy(tr.gameObject);
                break;
            }
        }
    }

    private void CreateBlueprint(BlueprintPickup item)
    {
        var spriteRenderer = item.GetComponent<SpriteRenderer>();
        // The pickup's first child must carry the glow SpriteRenderer, which is copied as an
        // overlay image using blueprintMat, 4 units left of centre.
        var lightSprite = item.transform.GetChild(0).GetComponent<SpriteRenderer>();
        var go = InsertImage(TheGrid.transform, spriteRenderer.sprite);
        go.name = item.CoverFlowName;

        var image = go.GetComponentInChildren<Image>();
        image.color = Color.white;

        var sprGo = new GameObject();
        sprGo.transform.SetParent(go.transform);
        sprGo.transform.localScale = lightSprite.transform.localScale;
        sprGo.transform.localPosition = new Vector3(-4, 0);
        var light = sprGo.AddComponent<Image>();
        light.sprite = lightSprite.sprite;
        light.material = blueprintMat;
        light.SetNativeSize();
    }

    private void CreateRecycle(TakeAwayPickup item)
    {
        var img = InsertImage(TheGrid.transform, item.Icon);
        img.name = item.CoverFlowName;

        var image = img.GetComponentInChildren<Image>();
        image.color = Color.white;

        var gameObject = new GameObject("Dode");
        gameObject.transform.SetParent(img.transform);
        var icon = gameObject.AddComponent<Image>();
        icon.sprite = foodRecycler;
        icon.SetNativeSize();
        // Pivot and anchors at (1,0) pin the half-scale recycler badge to the icon's bottom-right
        // corner.
        icon.rectTransform.pivot = Vector2.right;
        icon.rectTransform.anchorMin = Vector2.right;
        icon.rectTransform.anchorMax = Vector2.right;
        icon.rectTransform.localScale = Vector3.one * 0.5f;
        icon.rectTransform.anchoredPosition3D = Vector3.zero;
    }

    /// <summary>
    /// Dims the icon to dark gray and lays a full-colour copy over it. Its fillAmount tweens from
    /// startVal to 0 over item.Duration, so the bright part shrinks as the effect runs.
    /// </summary>
    private void CreateFood(SupplyPickUp item, float startVal = 1f)
    {
        var ccd = Object.Instantiate(PrefabCDMask);

        var parent = InsertImage(TheGrid.transform, item.Icon);
        var img = parent.GetComponentInChildren<Image>();
        var fg = ColorUtility.TryParseHtmlString("#333333FF", out var col);
        if (fg)
        {
            img.color = col;
        }

        ccd.transform.SetParent(img.transform);
        ccd.transform.localScale = Vector3.one;
        ccd.transform.localPosition = Vector3.zero;

        var maskIcon = ccd.GetComponent<UnityEngine.UI.Image>();
        maskIcon.color = Color.white;
        maskIcon.sprite = item.Icon;
        ccd.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

        var t = LeanTween.value(startVal, 0f, item.Duration);
        t.setOnUpdate(delegate (float val)
        {
            // Updates stop once the mask is destroyed. Each value is written back so a rebuilt
            // panel resumes at the same fraction.
            if (maskIcon)
            {
                maskIcon.fillAmount = val;
                items[item] = val;
            }
        });
        t.setOnComplete(delegate ()
        {
            // When the tween completes, the icon and its entry are removed.
            Destroy(parent);
            items.Remove(item);
        });
    }
}
