/*
 * Drives a grass object's behavior tree through its integer 'index' variable, writing a new state
 * and restarting the tree when trigger contacts arrive. Freezing contacts set 5, treads set 1,
 * leaving treads or player offence set 2, offence hits set 3 (6 when frozen) and explosions set 8.
 * Fire raisers and units with the 'Ignite' property start a burn instead. Ignite runs
 * IgniteCoroutine on CoroutineUtil.shared, which shows a fire effect, later enables the
 * IgniteOthers spreader and finally plays state 4. PutOutFire stops that coroutine; it runs at the
 * start of each burn, when a burning grass is frozen, and in Extinguish.
 */
using System.Collections;
using UnityEngine;

public class BombGrassBehaviourOptimized : MonoBehaviour,Ignitable
{
    /// <summary>
    /// Spreader object that is activated two seconds into a burn and hidden by PutOutFire; its
    /// IFireRaiser receives the grade passed on to neighbours. When it is null, Ignite searches
    /// this object's children for a raiser instead.
    /// </summary>
    public GameObject IgniteOthers;
    public GameObject FreezeObstacle;
    public GameObject GemPrefab;
    /// <summary>
    /// Burn time range in seconds, with the minimum in x and the maximum in y, counted after the
    /// optional two-second spreader delay.
    /// </summary>
    public Vector2 BurnDuration;

    private BehaviorDesigner.Runtime.BehaviorTree _bt;
    private bool _alive = true;

    private GameObject _LastFireParticle;
    /// <summary>
    /// Handle of the running IgniteCoroutine, kept so PutOutFire can stop it; it is null when no
    /// burn is running.
    /// </summary>
    private Coroutine _LastFireCoroutine;
    void Awake()
    {
        _bt = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();

        // Every handler reads the 'index' variable without a null check, so the component removes
        // itself when the tree or that variable is missing.
        if (_bt == null || _bt.GetVariable("index") == null)
        {
            Destroy(this);
            return;
        }
    }

    void StartBT()
    {
        // The Spine animation speed is reset to normal, and toggling the tree off and on is how
        // each newly written index is handed to it.
        this.GetComponent<Spine.Unity.SkeletonAnimation>().timeScale = 1;
        _bt.enabled = false;
        _bt.enabled = true;
    }

    void OnEnable()
    {

        
    }

    public void Stop()
    {
        GetComponent<Spine.Unity.SkeletonAnimation>().enabled = false;
        this.enabled = false;
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        int currentBTIndex = (int)_bt.GetVariable("index").GetValue();
        if(currentBTIndex==5)
        {
            if (FreezeObstacle != null)
            {
                FreezeObstacle.SetActive(true);
            }
        }
        // States 3, 4, 6 and 8 ignore contacts. Unity still delivers trigger messages to disabled
        // behaviours, so later contacts come back to this same check.
        if (currentBTIndex == 6 || currentBTIndex == 3 || currentBTIndex == 4 || currentBTIndex == 8)
        {
            this.enabled = false;
            return;
        }

        // A freezing contact overrides fire: an active burn is stopped, the index becomes 5 and
        // the tree restarts.
        if (other.GetComponentInChildren<IFreezing>() != null)
        {
            try
            {
                if(currentBTIndex==3||currentBTIndex==4)
                {
                    return;
                }
                if (IsIgnited)
                {
                    PutOutFire();
                }
                Freeze(true);
                StartBT();
                return;
            }
            catch
            {
                       
            }
        }
        if (IsIgnited)
            return;

        // Explosions win over fire raisers and layers: the index becomes 8 and the component turns
        // itself off.
        if (other.GetComponentInChildren<IExplode>() != null)
        {
            _bt.GetVariable("index").SetValue(8);
            StartBT();
            this.enabled = false;
            return;
        }


        bool bModified = false;
        SeldaVan.UnitController controller = other.GetComponentInParent<SeldaVan.UnitController>();
        // Fire passes on with one grade less. A grade 2 raiser ignites this grass at grade 2, and
        // Ignite gives its own raiser grade 1. That raiser ignites the next grass at grade 1 and
        // passes on 0, and a grade 0 raiser fails the check below.
        if (other.GetComponent<IFireRaiser>() != null)
        {
            int grade = other.GetComponent<IFireRaiser>().FireRaiserGrade;
            if (!IsIgnited && grade >= 1)
            {
                Ignite(grade);
            }
            return;
        }
        else
        if (controller != null)
        {
            bool ig1 = false;
            bool ig2 = controller.SpecialProperties.Contains("Ignite");

            if ((ig1 || ig2) && !IsIgnited)
            {
                Ignite();
                return;
            }
        }

        // Treading sets state 1, except when the grass is frozen, in which case it stays at 5.
        if (other.gameObject.layer == LayerMask.NameToLayer("UnitTread"))
        {
            //如果生效中则不切换
            if(currentBTIndex!=5)
            {
                _bt.GetVariable("index").SetValue(1);
                bModified = true;
            }

        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("EnemyUnitOffence") || other.gameObject.GetComponent<ICommonDamage>() != null)
        {
            // An offence hit cuts the grass into state 6 if it is frozen, else state 3, and
            // switches off its collider so no further triggers come from it.
            if (!IsIgnited)
            {
                _alive = false;
                _bt.GetVariable("index").SetValue(currentBTIndex==5? 6:3);
                GetComponent<Collider2D>().enabled = false;
                bModified = true;
            }
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence") && !IsIgnited)
        {
            // Random.value must exceed 0.8, so this gives roughly a one-in-five chance of dropping
            // a gem.
            if (GemPrefab && UnityEngine.Random.value > 0.8f)
            {
                StartCoroutine(CoCreateGem());
            }
            _alive = false;
            GetComponent<Collider2D>().enabled = false;
            _bt.GetVariable("index").SetValue(currentBTIndex == 5 ? 6 : 3);
            bModified = true;
            
        }

        if (bModified)
            StartBT();
    }

    /// <summary>
    /// The gem is spawned as a child after a random delay of up to 0.2 s, then rescaled after the
    /// frame so it appears at 0.7 despite the grass's scale. For example, a grass scale of (2, 2,
    /// 1) gives the gem (0.35, 0.35, 0.7).
    /// </summary>
    IEnumerator CoCreateGem()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.2f));
        var gem = Instantiate(GemPrefab, transform);
        yield return new WaitForEndOfFrame();
        Vector3 vec = transform.localScale;
        Vector3 vec1 = Vector3.one;
        vec1.x = 0.7f / vec.x;
        vec1.y = 0.7f / vec.y;
        vec1.z = 0.7f / vec.z;
        gem.transform.localScale = vec1;
        gem.transform.localPosition = new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), UnityEngine.Random.Range(-0.3f, 0.3f));
    }

    void OnTriggerExit2D(Collider2D other)
    {
        int currentBTIndex = (int)_bt.GetVariable("index").GetValue();
        // Exits change nothing in states 3, 4, 5, 6 and 8, while burning, or after a hit.
        if (currentBTIndex==3 || currentBTIndex==4||currentBTIndex==5|| currentBTIndex == 6 || currentBTIndex==8)
        {
            return;
        }

        if(IsIgnited || !_alive)
        {
            return;
        }

        bool bModified = false;
        if (other.gameObject.layer == LayerMask.NameToLayer("UnitTread"))
        {
            bModified = true;
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence"))
        {
            bModified = true;
        }

        if (bModified && currentBTIndex!=5)
        {
            _bt.GetVariable("idle anim").SetValue("grass_stand_01");
            _bt.GetVariable("index").SetValue(2);
            StartBT();
        }
    }
    public bool IsIgnited { get; set; }
    /// <summary>
    /// PutOutFire runs first so that a second ignition replaces the earlier burn. Freeze(false)
    /// then hides the freeze obstacle and writes index 0.
    /// </summary>
    public void Ignite(int grade=1)
    {
        PutOutFire();
        Freeze(false);
        IFireRaiser raiser = null;
        if (IgniteOthers == null)
        {
            raiser = GetComponentInChildren<IFireRaiser>(true);
        }
        else
        {
            raiser = IgniteOthers.GetComponent<IFireRaiser>();       
        }


        if (raiser !=null)
        {
            raiser.FireRaiserGrade = grade-1;
        }
        IsIgnited = true;
        // The coroutine runs on CoroutineUtil.shared rather than on this component. Its first
        // part, which restarts the tree at state 0, runs inside this call.
        _LastFireCoroutine=Mivador.CoroutineUtil.shared.StartCoroutine(IgniteCoroutine(grade));
    }
    /// <summary>
    /// Only writes the index (5 when frozen, 0 otherwise) and sets the obstacle's visibility;
    /// callers restart the tree themselves.
    /// </summary>
    public void Freeze(bool bFreeze)
    {
        
        if (FreezeObstacle != null)
        {
            FreezeObstacle.SetActive(bFreeze);

        }
        if (bFreeze)
        {
          _bt.GetVariable("index").SetValue(5);
            
        }
        else
        {
            _bt.GetVariable("index").SetValue(0);
        }
        
    }

    /// <summary>
    /// Stops the burn coroutine, stops the last fire effect's particles and hides the spreader, but
    /// leaves the tree index unchanged.
    /// </summary>
    private void PutOutFire()
    {
        if (_LastFireCoroutine != null)
        {
            Mivador.CoroutineUtil.shared.StopCoroutine(_LastFireCoroutine);
            _LastFireCoroutine = null;
        }

        if (_LastFireParticle != null)
        {
            var particle = _LastFireParticle.GetComponent<ParticleSystem>();
            if (particle != null) 
                particle.Stop();
        }

        if (IgniteOthers != null)
        {
            IgniteOthers.SetActive(false);
        }

        IsIgnited = false;
    }
    public void Extinguish()
    {
        PutOutFire();
        
        _bt.GetVariable("index").SetValue(4);
        StartBT();
    }
    IEnumerator IgniteCoroutine(int igniteGrade)
    {
        _bt.GetVariable("index").SetValue(0);
        
        StartBT();
        string fireVisualEffect = "VisualEffect/grass_fire_grade1";
       
        if (igniteGrade>=2)
        {
            fireVisualEffect = "VisualEffect/grass_fire_grade2";
        }

        GameObject fireResource = Resources.Load<GameObject>(fireVisualEffect);
        GameObject fire = null;
        if (fireResource != null)
        {
            fire = Instantiate(fireResource);
        }

        _LastFireParticle = fire;

        if (fire != null)
        {
            Renderer fireRenderer = fire.GetComponentInChildren<Renderer>();
           
            Renderer renderer = GetComponent<Renderer>();
            if (fireRenderer != null && renderer != null)
            {
                fireRenderer.sortingLayerID = renderer.sortingLayerID;
                fireRenderer.sortingOrder = renderer.sortingOrder + 1;    // The fire is over the grass
            }
            Vector3 newPosition = transform.position;
            newPosition.z = newPosition.z - 1;    // The fire is over the grass
            fire.transform.position = newPosition;
        }
        if (IgniteOthers != null)
        {
            yield return new WaitForSeconds(2);
            IgniteOthers.SetActive(true);
        }
        // With BurnDuration (3, 5) and a spreader present, state 4 begins 5 to 7 seconds after
        // ignition.
        yield return new WaitForSeconds(UnityEngine.Random.Range(BurnDuration.x,BurnDuration.y));

        _bt.GetVariable("index").SetValue(4);
        StartBT();
        yield return new WaitForSeconds(.5f);
        if (fire != null)
        {
            fire.GetComponent<ParticleSystem>().Stop();
        }

        // IsIgnited stays true after burning out, because only PutOutFire clears it, so later
        // contacts other than freezing are still ignored.
        _LastFireCoroutine = null;
    }
}
