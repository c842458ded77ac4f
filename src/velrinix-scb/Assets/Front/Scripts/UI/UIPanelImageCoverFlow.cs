/*
 * Runs a cover-flow strip of images laid out by the GridLayoutGroups under this object. Focusing
 * an index eases TheGrid's anchored position toward that cell, then restyles every child by its
 * distance from the focused index. Awake wires the shared ease so each easing step moves the grid
 * and reapplies outline, alpha and scale, and OnInit then lets subclasses hook in. Insert, remove,
 * swap and clear use the same child index in every grid, so the grids are expected to hold
 * matching children. After a structural change the restyle runs one frame later, through a
 * coroutine on a shared runner.
 */
using System.Collections;
using System.Collections.Generic;
using SCB;
using UnityEngine;
using UnityEngine.UI;
using Mivador;

public class UIPanelImageCoverFlow : MonoBehaviour
{
    /// <summary>
    /// Seconds the focus scroll takes; ScrollTo passes it to the ease.
    /// </summary>
    public float AnimDuration = 0.5f;

    /// <summary>
    /// Alpha by distance from the focused index: entry 0 is the focused image, entry 1 its
    /// neighbours, and so on.
    /// </summary>
    public List<float> ListAlphaIndex = new List<float>();

    /// <summary>
    /// One ease shared by all grids; ScrollTo sets its start and target again on each call before
    /// starting it.
    /// </summary>
    protected SCBEase<Vector2> _ease = new SCBEase<Vector2>();

    public GridLayoutGroup TheGrid;

    private GridLayoutGroup[] grids;

    /// <summary>
    /// -1 means no focus yet, so until SetFocusIndex runs, child i has distance i + 1.
    /// </summary>
    protected int _lastIndex = -1;

    /// <summary>
    /// Fills the cache on first access with all GridLayoutGroups in the children, inactive ones
    /// included; grids added later are not picked up.
    /// </summary>
    protected IEnumerable<GridLayoutGroup> Grids
    {
        get
        {
            if (this.grids == null)
            {
                this.grids = base.GetComponentsInChildren<GridLayoutGroup>(true);
            }
            return this.grids;
        }
    }

    public float ImageSpacing;

    protected void Awake()
    {
        // The easing callbacks below write to TheGrid's RectTransform, captured once here.
        RectTransform rt = this.TheGrid.GetComponent<RectTransform>();
        this._ease.OnEasing += delegate (float percent)
        {
            rt.anchoredPosition = Vector3.Lerp(this._ease.StartValue, this._ease.TargetValue, percent);
            this.UpdateImageAlpha();
        };
        this._ease.OnFinish += delegate ()
        {
            // On finish the exact target is written, so the final position does not depend on the
            // last easing percent.
            rt.anchoredPosition = this._ease.TargetValue;
            this.UpdateImageAlpha();
        };
        this.OnInit();
    }

    protected virtual void OnInit()
    {
    }

    /// <summary>
    /// Waits one frame so children that were just destroyed or added have settled before restyling;
    /// Destroy only takes effect at the end of the frame.
    /// </summary>
    private IEnumerator UpdateImageAlphaDelay()
    {
        yield return null;
        this.UpdateImageAlpha();
    }

    /// <summary>
    /// Styles each child that has children of its own, by its absolute distance from _lastIndex:
    /// the outline shows only on the focused child, and alpha and scale come from GetImageAlpha and
    /// GetImageScale. Example: _lastIndex 2 and child 4 give distance 2, so alpha is
    /// ListAlphaIndex[2].
    /// </summary>
    protected virtual void UpdateImageAlpha()
    {
        foreach (GridLayoutGroup group in this.Grids)
        {
            for (int i = 0; i < group.transform.childCount; i++)
            {
                int index = i;
                Transform child = group.transform.GetChild(i);
                // Empty slots are left as they are, and so are children whose image has no
                // Outline.
                if (child.childCount != 0)
                {
                    Image img = child.GetComponentInChildren<Image>();
                    RectTransform rt = child.GetComponent<RectTransform>();
                    Outline outline = img.GetComponent<Outline>();
                    if (!outline)
                    {
                        continue;
                    }
                    int val = Mathf.Abs(index - this._lastIndex);
                    Color effect = outline.effectColor;
                    effect.a = ((index == this._lastIndex) ? 1f : 0f);
                    outline.effectColor = effect;
                    Color c = img.color;
                    c.a = this.GetImageAlpha(val);
                    img.color = c;
                    rt.localScale = Vector3.one * this.GetImageScale(val);
                }
            }
        }
    }

    /// <summary>
    /// A distance past the end of ListAlphaIndex gives 0, which hides the image.
    /// </summary>
    protected virtual float GetImageAlpha(int offset)
    {
        if (offset < this.ListAlphaIndex.Count)
        {
            return this.ListAlphaIndex[offset];
        }
        return 0f;
    }

    /// <summary>
    /// The base scale is constant; subclasses can vary it by distance.
    /// </summary>
    protected virtual float GetImageScale(int offset)
    {
        return 1f;
    }

    /// <summary>
    /// Creates a slot under parent with an "Icon" child image. The slot starts at scale zero and
    /// tweens to one over 0.3 s with an overshoot. The image starts fully transparent until the
    /// delayed restyle sets its alpha.
    /// </summary>
    protected GameObject InsertImage(Transform parent, Sprite s, int index = -1)
    {
        GameObject go = new GameObject();
        go.transform.SetParent(parent);
        go.transform.localScale = Vector3.zero;
        go.transform.localPosition = Vector3.zero;
        RectTransform goRect = go.AddComponent<RectTransform>();
        // childCount already counts the new object here, so any index outside this range leaves
        // the slot last.
        if (index >= 0 && index < parent.childCount)
        {
            go.transform.SetSiblingIndex(index);
        }
        GameObject icon = new GameObject("Icon");
        icon.transform.SetParent(go.transform);
        icon.transform.localScale = Vector3.one;
        icon.transform.localPosition = Vector3.zero;
        Image image = icon.AddComponent<Image>();
        image.sprite = s;
        image.color = new Color(1f, 1f, 1f, 0f);
        image.SetNativeSize();
        LeanTween.scale(goRect, Vector3.one, 0.3f).setEaseOutBack();
        Singleton<CoroutineUtil>.shared.StartCoroutine(this.UpdateImageAlphaDelay());
        return go;
    }

    public virtual void RemoveImage(int imageIndex)
    {
        // Only TheGrid's child count is checked; the same index is then destroyed in every grid.
        if (imageIndex < 0 || imageIndex >= this.TheGrid.transform.childCount)
        {
            return;
        }
        foreach (GridLayoutGroup group in this.Grids)
        {
            UnityEngine.Object.Destroy(group.transform.GetChild(imageIndex).gameObject);
        }
        Singleton<CoroutineUtil>.shared.StartCoroutine(this.UpdateImageAlphaDelay());
    }

    public virtual void SetFocusIndex(int index)
    {
        // An out-of-range index is ignored and the previous focus stays.
        if (index < 0 || index >= this.TheGrid.transform.childCount)
        {
            return;
        }
        this._lastIndex = index;
        foreach (GridLayoutGroup group in this.Grids)
        {
            this.ScrollTo(index, group);
        }
    }

    public void Switch(int from, int to)
    {
        foreach (GridLayoutGroup group in this.Grids)
        {
            // Both transforms are fetched before either moves, because moving one shifts sibling
            // indices. Example: [A,B,C] with 0 and 2 becomes [B,C,A] and then [C,B,A]. No restyle
            // runs here.
            Transform preObj = group.transform.GetChild(@from);
            Transform newObj = group.transform.GetChild(to);
            preObj.SetSiblingIndex(to);
            newObj.SetSiblingIndex(@from);
        }
    }

    public void ClearAll()
    {
        foreach (GridLayoutGroup group in this.Grids)
        {
            // Goes backwards over the children; because Destroy is deferred, they all remain until
            // the end of the frame.
            for (int i = group.transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(group.transform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Only a grid whose start axis is vertical scrolls. Its target y is the centre of the indexed
    /// cell, scaled. Example: cell 100, spacing 20, index 2 and scale 1 give 120*2 + 50 = 290. Any
    /// other grid is only restyled at once.
    /// </summary>
    private void ScrollTo(int index, GridLayoutGroup group)
    {
        if (group.startAxis == GridLayoutGroup.Axis.Vertical)
        {
            Vector2 anchoredPos = group.GetComponent<RectTransform>().anchoredPosition;
            this._ease.StartValue = anchoredPos;
            anchoredPos.y = ((group.cellSize.y + group.spacing.y) * (float)index + group.cellSize.y / 2f) * group.transform.localScale.y;
            this._ease.TargetValue = anchoredPos;
            this._ease.StartEasing(this.AnimDuration, SCBEase.EaseType.linear);
            return;
        }
        this.UpdateImageAlpha();
    }
}
