/*
 * Simulates a thrown fragment with a 3D Rigidbody on the Phy object, which is placed at the world
 * origin. Each frame it maps the body's offset from that origin onto a 2D sprite and its shadow.
 * Start randomises the sprite, size, launch direction, speeds and spin, and Update projects depth
 * and height through a foreshortening ratio. When the body sleeps the fragment lands: colliders
 * are switched on, Phy is destroyed, and either the whole object or only this component is
 * removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class StoneFragment : MonoBehaviour, ISimulation
{
    public List<Sprite> RandomTexture = new List<Sprite>();
    /// <summary>
    /// Shadow scales matched to RandomTexture by index; if a texture has no entry, the shadow keeps
    /// its own scale.
    /// </summary>
    public List<Vector3> ShadowSize = new List<Vector3>();
    public Vector2 RandomSize = new Vector2(0.5f, 1.1f);

    public Vector2 SpeedHorizontal = new Vector2(2, 6);
    public Vector2 SpeedVertical = new Vector2(3, 5);

    /// <summary>
    /// Share of depth and height kept on screen when the launch direction points straight along z;
    /// see the ratio in Update.
    /// </summary>
    public float VerticalRatio = 0.5f;

    public Collider2D PickUpCollider = null;

    public Vector2 RandomTorque = new Vector2(0, 1);

    public GameObject Phy;
    public GameObject DisplaySprite;
    public GameObject Shadow;

    public string LayerInAir = "Default";
    public string LayerOnGround = "Ground";

    /// <summary>
    /// Returns only x and y of the 3D velocity, and zero before Start has fetched the body.
    /// </summary>
    public Vector2 Velocity
    {
        get
        {
            return _rb ? _rb.velocity : Vector3.zero;
        }
    }

    protected float Degree;
    protected Vector3 SimPos;
    protected Rigidbody _rb;

    IEnumerator Start()
    {
        SimPos = new Vector3(0f, 0f, 0f);
        Vector3 OrgShadowSize = Shadow.transform.localScale;

        collidersOfDisplay = new List<Collider2D>();
        // Includes inactive children; these colliders stay off while the fragment is airborne and
        // are switched on at landing.
        DisplaySprite.GetComponentsInChildren(true, collidersOfDisplay);
        foreach (Collider2D coll in collidersOfDisplay)
            coll.enabled = false;

        if (RandomTexture.Count > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, RandomTexture.Count);
            DisplaySprite.GetComponent<SpriteRenderer>().sprite = RandomTexture[randomIndex];

            if (randomIndex >= 0 && randomIndex < ShadowSize.Count)
                OrgShadowSize = ShadowSize[randomIndex];
        }

        // The body flies near the world origin, and Update uses only its offset from SimPos, so
        // the fragment's own position does not affect the flight.
        Phy.transform.position = SimPos;

        Degree = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
        float speed = UnityEngine.Random.Range(SpeedHorizontal.x, SpeedHorizontal.y);
        float speedVer = UnityEngine.Random.Range(SpeedVertical.x, SpeedVertical.y);
        // The vertical speed is made non-negative so the launch always goes upward or flat.
        speedVer = Mathf.Abs(speedVer);

        _rb = Phy.GetComponent<Rigidbody>();
        _rb.velocity = new Vector3(speed * Mathf.Cos(Degree), speedVer, speed * Mathf.Sin(Degree));
        _rb.AddTorque(new Vector3(UnityEngine.Random.Range(RandomTorque.x, RandomTorque.y),
                                    UnityEngine.Random.Range(RandomTorque.x, RandomTorque.y),
                                    UnityEngine.Random.Range(RandomTorque.x, RandomTorque.y)));

        DisplaySprite.SetActive(true);
        Shadow.SetActive(true);

        RandomSpriteSize(RandomSize.x, RandomSize.y, OrgShadowSize);

        yield return new WaitForSeconds(0.5f);
        DisplaySprite.GetComponent<Renderer>().sortingLayerName = LayerInAir;
    }

    void Update()
    {
        Vector3 deltaPos = Phy.transform.position - SimPos;
        Vector3 pos = Vector3.zero;

        // Example with VerticalRatio 0.5: a launch along x (|cos| 1) gives ratio 1, while one
        // along z (cos 0) gives 0.5, which halves depth and height on screen.
        float ratio = 1 - (1 - Mathf.Abs(Mathf.Cos(Degree))) * (1 - VerticalRatio);

        pos.x = deltaPos.x;
        pos.y = deltaPos.z * ratio;

        Shadow.transform.localPosition = pos;

        // 本体的位移量则完全表现在 Y 轴上
        pos.y += deltaPos.y * ratio;
        DisplaySprite.transform.localPosition = pos;

        // 本体会随着旋转（与位置无关）
        DisplaySprite.transform.localEulerAngles = Phy.transform.localEulerAngles;

        if (_rb.IsSleeping())
        {
            if (PickUpCollider != null)
            {
                // 掉落完成后可以允许被拾取
                PickUpCollider.offset = DisplaySprite.transform.localPosition;
                PickUpCollider.enabled = true;
                gameObject.layer = LayerMask.NameToLayer("Item");
            }

            if (DisplaySprite.GetComponent<SkeletonAnimation>())
            {
                Collider2D childCollider = DisplaySprite.GetComponentInChildren<Collider2D>();
                if (childCollider)
                {
                    var renderers = childCollider.GetComponentsInChildren<Renderer>(true);
                    foreach (Renderer r in renderers)
                        r.enabled = true;

                    // The collider's object is detached to the scene root at unit scale, so it
                    // stays in the scene when the fragment object is destroyed.
                    childCollider.transform.SetParent(null);
                    childCollider.transform.localScale = Vector3.one;
                    Destroy(gameObject);
                }
            }
            else
            {
                DisplaySprite.GetComponent<Renderer>().sortingLayerName = LayerOnGround;
                DisplaySprite.GetComponent<Renderer>().sortingOrder = 1;
            }

            foreach (Collider2D coll in collidersOfDisplay)
                coll.enabled = true;

            Destroy(Phy);

            // Sink decides whether the landed fragment is removed entirely. Otherwise only this
            // component goes, which stops Update from reading the destroyed Phy.
            if (ProgrammableObstacleWater.Sink(DisplaySprite.transform.position, 0.05f))
            {
                Destroy(gameObject);
            }
            else
            {
                Destroy(this);
            }
        }
    }

    List<Collider2D> collidersOfDisplay;

    /// <summary>
    /// Scales the sprite and shadow by one shared factor. For example, 0.8 with a shadow of (1,
    /// 0.5, 1) gives (0.8, 0.4, 0.8).
    /// </summary>
    void RandomSpriteSize(float min, float max, Vector3 orgShadowSize)
    {
        float randomSize = UnityEngine.Random.Range(min, max);

        DisplaySprite.transform.localScale = Vector3.one * randomSize;
        Shadow.transform.localScale = randomSize * orgShadowSize;
    }
}
