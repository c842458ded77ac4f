/*
 * Animates one dropped item as a 3D rigidbody toss projected onto a 2D sprite and its shadow.
 * Start picks a sprite, launches the Phy body from the world origin with random velocity and
 * torque, and scales the sprite and shadow. Update then copies the body's offset onto the shadow
 * and sprite every frame. Once the body sleeps, it enables pickup or releases the attached Dove,
 * then destroys this game object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DoveInChest : MonoBehaviour
{
    /// <summary>
    /// Entry i of ShadowSize gives the shadow scale for sprite i; sprites with no entry keep the
    /// prefab's shadow scale.
    /// </summary>
    public List<Sprite> RandomTexture = new List<Sprite>();
    public List<Vector3> ShadowSize = new List<Vector3>();
    /// <summary>
    /// Each Vector2 here is a min/max pair passed to Random.Range.
    /// </summary>
    public Vector2 RandomSize = new Vector2(0.5f, 1.1f);
    public Vector2 SpeedHorizontal = new Vector2(2f, 6f); //水平速度
    public Vector2 SpeedVertical = new Vector2(3f, 5f); //垂直速度
    public Vector2 RandomTorque = new Vector2(0f, 1f); //受力矩作用转速
    /// <summary>
    /// When the toss ends, this is shown and reparented, but only if the sprite carries a
    /// SkeletonAnimation.
    /// </summary>
    public GameObject Dove { get; set; } //小精灵
    /// <summary>
    /// The on-screen scale applied to depth and height, blended in Update by how far the heading
    /// points along z.
    /// </summary>
    public float VerticalRatio = 0.5f;
    public Collider2D PickUpCollider;
    public GameObject Phy; //物理实体
    public GameObject DisplaySprite;
    public GameObject Shadow;
    public string LayerInAir = "Default";
    public string LayerOnGround = "Ground";
    protected float Degree; //方向角度
    /// <summary>
    /// The simulation origin; Update measures the body's offset from it.
    /// </summary>
    protected Vector3 SimPos = new Vector3(0, 0, 0);
    protected Rigidbody _rb;

    IEnumerator Start()
    {

        SimPos = new Vector3(0, 0, 0);
        Vector3 orgShadowSize = Shadow.transform.localScale;

        if (RandomTexture.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, RandomTexture.Count);
            DisplaySprite.GetComponent<SpriteRenderer>().sprite = RandomTexture[index];
            if (index >= 0 && index < ShadowSize.Count)
            {
                orgShadowSize = ShadowSize[index];
            }
        }

        // Placing the body at SimPos makes its later position exactly the offset that Update
        // projects, wherever this object sits.
        Phy.transform.position = SimPos;
        // A random launch heading in radians, split into x and z velocity below, while y takes the
        // upward speed.
        Degree = UnityEngine.Random.Range(0f, 360f) * (Mathf.PI / 180);
        var speedHorizontal = UnityEngine.Random.Range(SpeedHorizontal.x, SpeedHorizontal.y);
        var speedVertical = Mathf.Abs(UnityEngine.Random.Range(SpeedVertical.x, SpeedVertical.y));
        _rb = Phy.GetComponent<Rigidbody>();
        _rb.velocity = new Vector3(speedHorizontal * Mathf.Cos(Degree),
            speedVertical, speedHorizontal * Mathf.Sin(Degree));
        _rb.AddTorque(new Vector3(UnityEngine.Random.Range(RandomTorque.x, RandomTorque.y),
            UnityEngine.Random.Range(RandomTorque.x, RandomTorque.y), UnityEngine.Random.Range(RandomTorque.x, RandomTorque.y)));


        DisplaySprite.SetActive(true);
        Shadow.SetActive(true);

        RandomSpriteSize(RandomSize.x, RandomSize.y, orgShadowSize);

        yield return new WaitForSeconds(0.5f);
        DisplaySprite.GetComponent<Renderer>().sortingLayerName = LayerInAir;
    }

    void Update()
    {
        var distance = Phy.transform.position - SimPos;
        var shadowDistance = Vector3.zero;
        // ratio is 1 for a heading along x and equals VerticalRatio along z. With VerticalRatio
        // 0.5 and a 90-degree heading, cos is 0 and ratio is 0.5, which halves depth and height on
        // screen.
        var ratio = 1 - (1 - Mathf.Abs(Mathf.Cos(Degree))) * (1 - VerticalRatio);
        //x完全同步，y加上z方向拉伸
        shadowDistance.x = distance.x;
        // The shadow stays on the ground, so it shows x and the scaled z depth only.
        shadowDistance.y = distance.z * ratio;
        Shadow.transform.localPosition = shadowDistance;
        //y加上物体在y上运动
        shadowDistance.y += distance.y * ratio;
        DisplaySprite.transform.localPosition = shadowDistance;
        DisplaySprite.transform.localEulerAngles = Phy.transform.localEulerAngles;
        // A sleeping body marks the end of the toss. Start has already set _rb before the first
        // Update.
        if (_rb.IsSleeping())
        {
            if (PickUpCollider != null)
            {
                PickUpCollider.offset = DisplaySprite.transform.localPosition;
                PickUpCollider.enabled = true;
                // The layer is changed only when a pickup collider exists.
                this.gameObject.layer = LayerMask.NameToLayer("Item");
            }

            if (DisplaySprite.GetComponent<Spine.Unity.SkeletonAnimation>())
            {
                if (Dove)
                {
                    Dove.SetActive(true);
                    Dove.transform.SetParent(LordeTo.Area.Current.transform);
                }
            }
            else
            {
                DisplaySprite.GetComponent<Renderer>().sortingLayerName = LayerOnGround;
                DisplaySprite.GetComponent<Renderer>().sortingOrder = 1;
            }
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Sprite scale is multiplied, while shadow scale is set from orgShadowSize, so both grow by
    /// the same random factor relative to their starting sizes.
    /// </summary>
    void RandomSpriteSize(float min, float max, Vector3 orgShadowSize)
    {
        float ratio = UnityEngine.Random.Range(min, max);
        DisplaySprite.transform.localScale *= ratio;
        Shadow.transform.localScale = ratio * orgShadowSize;
    }

}
