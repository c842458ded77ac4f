/*
 * Drives the player's aim guide. Each frame it reads the aim from player 0's stick axes or from
 * the mouse, turns this transform to face that aim and places the aim's end point. The end point
 * goes on the line renderer, or on the damage circle and its spline arc, and in launcher mode the
 * crosshair is moved as well. Every Show method passes through Activate, which toggles the object
 * and reparents the bow charge marker. SetBowAnim and SetLauncherAnim choose which Spine animation
 * ShowAnim plays and whether mouse aim also turns the owner. Charge timing is handed to the
 * PlayerAccumulator on the same object, and Awake requires a parent, which becomes the owner.
 */
using UnityEngine;
using Dreamteck.Splines;
using Spine.Unity;
using LORVIRAUtility;
using SCBUtility;
using Mivador;
using SCBInput;
using Rewired;

namespace SeldaVan
{
    /// <summary>
    /// Aim guide attached under the owning unit, which is taken from the transform's parent; the
    /// base class supplies _render and GetTargetPos.
    /// </summary>
    public class PlayerAimGuideLine : UnitAimLine
    {
        //-------- bow ----------
        [Header("弓箭瞄准线动画")]
        [SerializeField]
        private SkeletonAnimation _bow_aiming_anim;

        [Header("弓箭会心蓄力标识动画")]
        [SerializeField]
        private SkeletonAnimation _bow_accumulate_anim;

        [Header("弓箭会心蓄力标识形变组件")]
        public Transform BowAccumulateTransform;

        //--------- launcher ----------
        [Header("枪械准心")]
        [SerializeField]
        private SkeletonAnimation launcherAim;
        [SerializeField]
        GameObject launcherDotLine;
        [SerializeField]
        SplineComputer spline;
        [SerializeField]
        GameObject damageCircle;

        /// <summary>
        /// World point the aim ends at, rewritten by SetTargetPos on every aim update from this
        /// transform, AimAssistantDirection, maxLineLength and, with the mouse, the cursor's world
        /// point.
        /// </summary>
        public Vector3 TargetPos = Vector3.zero;
        /// <summary>
        /// Cosine of the assist cone half-angle, computed once in Awake; with the default 15
        /// degrees it is about 0.966, and UpdateAimAssistantDirection skips any target whose
        /// direction dot the aim falls below it.
        /// </summary>
        private float _AimAssistantAngleCos;
        /// <summary>
        /// Read as the assist half-angle only in Awake; each aim update then overwrites it with the
        /// negated angle of the aim direction, which becomes the z rotation and picks the band in
        /// UpdatePlayerAimingOffset.
        /// </summary>
        public float AimAssistantAngle = 15f;
        /// <summary>
        /// Length cap passed to GetTargetPos, set by Show and ShowDamageCircle.
        /// </summary>
        private float maxLineLength = 0f;

        private PlayerAccumulator _accum;
        private UnityEngine.GameObject owner;
        private UnitController uc_owner;
        private SkeletonAnimation curSpineAnim = null;
        /// <summary>
        /// When true and the mouse is used, the aim direction also turns the owner; SetBowAnim sets
        /// it, SetLauncherAnim clears it.
        /// </summary>
        private bool mouseAutoUpdate = true;
        /// <summary>
        /// Spine animation that ShowAnim plays on curSpineAnim, and the one PauseAnim checks for on
        /// the bow.
        /// </summary>
        private string animName = "aim";

        // 弓箭会心蓄力标识部分数值
        private Vector3 _bow_accumulate_offset;
        /// <summary>
        /// Length along _bow_facing_direction in PlayerAimingOffset, chosen per angle band.
        /// </summary>
        private float _bow_accumulate_direction_offset_value;
        private Vector3 _bow_facing_direction;

        // accumulator
        public float ShowTimeElapsed
        {
            get { return this._accum.ShowTimeElapsed; }
            set { this._accum.ShowTimeElapsed = value; }
        }

        // accumulator
        public float ShowTimeMax
        {
            get { return this._accum.ShowTimeMax; }
            set { this._accum.ShowTimeMax = value; }
        }

        // player , monster
        Collider2D[] _aadColliders = new Collider2D[100];

        /// <summary>
        /// Raw aim from input, kept between frames so the aim holds when the stick is released.
        /// </summary>
        public Vector3 AimDirection { get; protected set; }

        /// <summary>
        /// Copied from AimDirection on every update; it drives the rotation and the target point.
        /// </summary>
        public Vector3 AimAssistantDirection { get; protected set; }

        // Player Launcher
        public Vector3 MuzzlePosition { get; private set; }

        /// <summary>
        /// True only while the guide is shown and mouse aim is allowed to turn the owner.
        /// </summary>
        public bool OwnerPositionFixed
        {
            get { return this.mouseAutoUpdate && this.gameObject.activeSelf; }
        }

        /// <summary>
        /// Caches the assist cosine and the accumulator, takes the parent as owner, and destroys
        /// this component when there is no renderer or no parent; otherwise it starts hidden
        /// through Show(false).
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            this._AimAssistantAngleCos = Mathf.Cos(Mathf.Deg2Rad * this.AimAssistantAngle);

            this._accum = this.GetComponent<PlayerAccumulator>();

            if (!(null == base.transform.parent))
                this.owner = base.transform.parent.gameObject;

            if (_render == null || !owner)
            {
                GameObject.Destroy(this);
            }
            else
            {
                this.Show(false);
            }

            this._accum.ShowAccum(false, 1f);
        }

        /// <summary>
        /// Only an actual state change does any work, so calling it repeatedly with the same value
        /// leaves the rotation and the marker parent alone.
        /// </summary>
        private void Activate(bool active)
        {
            // 当先前的状态与要切换的状态一致时，不用刷新。
            if (this.gameObject.activeSelf == active)
                return;

            this.gameObject.SetActive(active);
            // Clears any aim rotation left over from the last time the guide was shown.
            this.transform.localRotation = Quaternion.identity;

            if (active)
            {
                this._accum.ShowTimeElapsed = 0f; // reset

                // While shown, the charge marker moves under the owner so the per-frame z rotation
                // of this transform does not swing it around.
                this.BowAccumulateTransform.SetParent(this.transform.parent);
            }
            else
            {
                this.BowAccumulateTransform.SetParent(this.transform);
            }

            this.launcherDotLine.SetActive(active);
        }

        /// <summary>
        /// Line mode: the offsets place the guide relative to the owner, the renderer follows show,
        /// and the circle and arc are hidden.
        /// </summary>
        public void Show(bool show, float xOffset = 0, float yOffset = 0, float maxLength = 20f)
        {
            this.Activate(show);

            // Offsets are set on every call, hiding included.
            this.gameObject.transform.localPosition = new Vector3(xOffset, yOffset, 0);

            if (null != this._render)
                this._render.enabled = show;

            this.damageCircle.SetActive(false);
            this.spline.gameObject.SetActive(false);

            this.maxLineLength = maxLength;

            if (show)
                this.InitiateAimDirection();
        }

        /// <summary>
        /// Circle mode: the circle is scaled to 0.8 of radius (radius 2.5 gives scale 2).
        /// SetTargetPos places the circle only while _render is disabled, so this mode relies on an
        /// earlier Show(false) or an equivalent having turned the renderer off.
        /// </summary>
        public void ShowDamageCircle(bool show, float maxLength = 20, float radius = 1f)
        {
            this.Activate(show);
            this.maxLineLength = maxLength;
            damageCircle.transform.localScale = Vector3.one * radius * 0.8f;

            if (show)
                this.InitiateAimDirection();

            this.damageCircle.SetActive(show);
            this.spline.gameObject.SetActive(show);
        }

        /// <summary>
        /// Places the charge marker at this transform plus PlayerAimingOffset and plays anim_name
        /// on it; when that animation is already current it is not restarted. Hiding clears the
        /// marker's Spine state.
        /// </summary>
        public void ShowBowAccumulateCircle(bool show, string anim_name = null, bool loop = false)
        {
            this.Activate(show);
            if (show)
            {
                // The offset band has to be refreshed from the current angle before the marker is
                // positioned.
                this.UpdatePlayerAimingOffset();

                this.BowAccumulateTransform.position = base.transform.position + this.PlayerAimingOffset;
            }

            if (show)
            {
                var current = this._bow_accumulate_anim.AnimationState.GetCurrent(0);
                if (null != current && current.Animation.Name.Equals(anim_name))
                {
                    return;
                }
                else
                {
                    this._bow_accumulate_anim.AnimationState.SetAnimation(0, anim_name, loop);
                }
            }
            else
            {
                if (null != this._bow_accumulate_anim.AnimationState)
                {
                    this._bow_accumulate_anim.ClearState();
                }
            }
        }

        /// <summary>
        /// Switches to bow mode; a null or empty name is ignored and changes nothing.
        /// </summary>
        public void SetBowAnim(string animName)
        {
            if (string.IsNullOrEmpty(animName))
                return;

            this.animName = animName;
            this.mouseAutoUpdate = true;
            this.curSpineAnim = _bow_aiming_anim;
        }

        /// <summary>
        /// Switches to launcher mode and stops mouse aim from turning the owner; a null or empty
        /// name is ignored.
        /// </summary>
        public void SetLauncherAnim(string animName)
        {
            if (string.IsNullOrEmpty(animName))
                return;

            this.animName = animName;
            this.mouseAutoUpdate = false;
            this.curSpineAnim = launcherAim;
        }

        /// <summary>
        /// Affects only the bow aiming animation, whatever mode is active.
        /// </summary>
        public void SetAnimTimeScale(float target_timescale)
        {
            this._bow_aiming_anim.timeScale = target_timescale;
        }


        /// <summary>
        /// wasActive is read before Activate changes it. When the same animation is already current
        /// and the guide was already visible, the method returns at once and skips the aim refresh.
        /// When the guide was hidden, the animation keeps playing but the aim is re-initialised.
        /// isCritical is passed as the loop flag.
        /// </summary>
        public void ShowAnim(bool show, bool isCritical = false)
        {
            bool wasActive = this.gameObject.activeSelf;
            this.Activate(show);
            if (show)
            {
                var current = this.curSpineAnim.AnimationState.GetCurrent(0);
                if (null != current && current.Animation.Name.Equals(this.animName))
                {
                    if (wasActive)
                        return;
                }
                else
                {
                    this.curSpineAnim.AnimationState.SetAnimation(0, this.animName, isCritical);
                }
            }
            else
            {
                if (null != this.curSpineAnim.AnimationState)
                {
                    this.curSpineAnim.ClearState();
                }
            }

            if (show) this.InitiateAimDirection();
            // The dotted line is shown only in launcher mode.
            this.launcherDotLine.SetActive(show && curSpineAnim == this.launcherAim);
        }

        // 暂停当前瞄准线动画播放
        public void PauseAnim()
        {
            // Freezes the bow track in place by setting its time scale to zero, and only when the
            // current animation is animName.
            var current = this._bow_aiming_anim.AnimationState.GetCurrent(0);
            if (null != current && current.Animation.Name.Equals(this.animName))
            {
                current.TimeScale = 0f;
            }
        }

        public void ShowAccum(bool showAccum, float showTimeMax = 1f)
        {
            this._accum.ShowAccum(showAccum, showTimeMax);
        }

        public void UpdateAccum(float percent)
        {
            this._accum.UpdateAccum(percent);
        }

        public void ResetAccum()
        {
            this._accum.ResetTimer();
        }

        public void ToggleMouseAutoUpdate(bool autoUpdate)
        {
            this.mouseAutoUpdate = autoUpdate;
        }

        /// <summary>
        /// Puts the muzzle 1.5 units from the owner along AimDirection. With the mouse, a cursor
        /// closer than that in XY becomes the muzzle itself: with the owner at (0,0), a cursor at
        /// (1,0) gives (1,0), while a cursor at (3,0) aiming right gives (1.5,0).
        /// </summary>
        private void UpdateLauncher()
        {
            Vector3 ownerPos = this.uc_owner.transform.position;
            float launcherHeight = 1.5f;
            if (Mivador.Singleton<InputMgr>.shared.JoystickInUse)
            {
                ownerPos = ownerPos + this.AimDirection * launcherHeight;
            }
            else
            {
                Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                mousePosition.z = ownerPos.z;
                ownerPos = ((Vector2)(mousePosition - ownerPos)).magnitude < launcherHeight ? mousePosition : ownerPos + this.AimDirection * launcherHeight;
            }
            this.MuzzlePosition = ownerPos;
            this.launcherAim.transform.position = ownerPos;
            // Keeps the crosshair upright even though this transform is rotated.
            this.launcherAim.transform.rotation = Quaternion.identity;
        }

        protected override void Update()
        {
            UpdateAimDirection();
        }
        // 弓箭会心蓄力标识部分
        public Vector3 PlayerAimingOffset
        {
            get
            {
                return _bow_facing_direction.normalized * _bow_accumulate_direction_offset_value + _bow_accumulate_offset;
            }
        }

        /// <summary>
        /// Chooses a facing and offsets from |AimAssistantAngle| in bands 30 or 60 degrees wide;
        /// the first and last bands share the same values. An angle above 360 matches no band and
        /// keeps the previous values.
        /// </summary>
        public void UpdatePlayerAimingOffset()
        {
            float direction = Mathf.Abs(AimAssistantAngle);
            if (direction <= 30f)
            {
                _bow_facing_direction = new Vector3(1f, 0f, 0f);
                _bow_accumulate_offset = new Vector3(0f, 0.35f, 0f);
                _bow_accumulate_direction_offset_value = 0.37f;
            }
            else if (direction <= 60f)
            {
                _bow_facing_direction = new Vector3(1f, -1f, 0f);
                _bow_accumulate_offset = new Vector3(0f, 0.46f, 0f);
                _bow_accumulate_direction_offset_value = 0.38f;
            }
            else if (direction <= 120f)
            {
                _bow_facing_direction = new Vector3(0f, -1f, 0f);
                _bow_accumulate_offset = new Vector3(-0.05f, 0.45f, 0f);
                _bow_accumulate_direction_offset_value = 0.42f;
            }
            else if (direction <= 150f)
            {
                _bow_facing_direction = new Vector3(-1f, -1f, 0f);
                _bow_accumulate_offset = new Vector3(0f, 0.48f, 0f);
                _bow_accumulate_direction_offset_value = 0.39f;
            }
            else if (direction <= 210f)
            {
                _bow_facing_direction = new Vector3(-1f, 0f, 0f);
                _bow_accumulate_offset = new Vector3(0f, 0.37f, 0f);
                _bow_accumulate_direction_offset_value = 0.37f;
            }
            else if (direction <= 240f)
            {
                _bow_facing_direction = new Vector3(-1f, 1f, 0f);
                _bow_accumulate_offset = new Vector3(-0.02f, 0.28f, 0f);
                _bow_accumulate_direction_offset_value = 0.36f;
            }
            else if (direction <= 300f)
            {
                _bow_facing_direction = new Vector3(0f, 1f, 0f);
                _bow_accumulate_offset = new Vector3(0.03f, 0.35f, 0f);
                _bow_accumulate_direction_offset_value = 0.36f;
            }
            else if (direction <= 330f)
            {
                _bow_facing_direction = new Vector3(1f, 1f, 0f);
                _bow_accumulate_offset = new Vector3(0f, 0.24f, 0f);
                _bow_accumulate_direction_offset_value = 0.49f;
            }
            else if (direction <= 360f)
            {
                _bow_facing_direction = new Vector3(1f, 0f, 0f);
                _bow_accumulate_offset = new Vector3(0f, 0.35f, 0f);
                _bow_accumulate_direction_offset_value = 0.37f;
            }
        }

        /// <summary>
        /// Looks for enemy trigger colliders within 10 units of this transform that carry a
        /// UnitHit, and aims at the hit point (position plus UnitHit.Offset) whose direction best
        /// matches the aim and lies inside the cone. With no such target it returns the normalised
        /// input aim.
        /// </summary>
        private Vector3 UpdateAimAssistantDirection(Vector3 actualAimDirection)
        {
            actualAimDirection.Normalize();
            Vector3 aadLastDirection = actualAimDirection;

            // hit physics collider and minus monster from colliders.
            int nums = Physics2D.OverlapCircleNonAlloc((Vector2)this.transform.position, 10f, this._aadColliders, LayerMask.GetMask("EnemyUnitDefence", "EnemyUnit"));
            nums = Mathf.Min(nums, _aadColliders.Length);
            float maxAngleCos = 0f;
            for (int i = 0; i < nums; ++i)
            {
                Collider2D t_com = _aadColliders[i];

                if (t_com == null)
                    continue;

                if (!t_com.isTrigger)
                    continue;

                if (null == t_com.gameObject)
                    continue;

                UnitHit uh = t_com.gameObject.GetComponentInChildren<UnitHit>();
                if (null == uh)
                    continue;

                Vector3 t_ep = t_com.transform.position + (Vector3)uh.Offset - this.transform.position;

                Vector3 t_nep = t_ep.normalized;

                float dot = Vector3.Dot(t_nep, actualAimDirection);

                // A candidate must lie inside the cone and beat the best dot found so far; because
                // maxAngleCos starts at 0, the cone check alone decides the first candidate.
                if (dot < _AimAssistantAngleCos || dot <= maxAngleCos)
                    continue;

                maxAngleCos = dot;
                aadLastDirection = t_nep;
            }

            return aadLastDirection;
        }

        /// <summary>
        /// Stick: the old direction is kept unless the squared stick length is above 0.5, so
        /// (0.6,0.6) at 0.72 turns the aim but (0.5,0.5) at exactly 0.5 does not, and targetPos
        /// stays null. Mouse: the direction runs from this transform to the cursor at z 0, and that
        /// cursor point is returned as targetPos.
        /// </summary>
        private Vector3 GetInputDirection(Vector3 original_direction, out Vector3? targetPos)
        {
            targetPos = null;
            if (Mivador.Singleton<InputMgr>.shared.JoystickInUse)
            {
                Rewired.Player player = ReInput.players.GetPlayer(0);
                float x = player.GetAxis("Horizontal");
                float y = player.GetAxis("Vertical");
                Vector2 inputDir = new Vector2(x, y);

                if (inputDir.sqrMagnitude > 0.5f)
                {
                    original_direction = inputDir.normalized;
                }
            }
            else
            {
                Vector3 t_pPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                t_pPos.z = 0;
                targetPos = t_pPos;
                original_direction = Vector3.Normalize(t_pPos - transform.position);

                if (this.mouseAutoUpdate)
                    this.UpdatePlayer(original_direction);
            }
            return original_direction;
        }

        /// <summary>
        /// Points the owner along dir and picks its facing through the D2O of the active action
        /// category.
        /// </summary>
        private void UpdatePlayer(Vector3 dir)
        {
            uc_owner.UnitMovementDirection = dir;
            SODirection2Orientation d2o = uc_owner.ActionMgr.ActiveActionCategory.D2O;
            UnitOrientation cur_o = UnitUtility.Direction2UnitOrientation(dir, d2o);
            uc_owner.Orientation = cur_o;
        }

        /// <summary>
        /// Line mode sets the renderer's second point to (distance,0) in local space, which lies
        /// along the aim because this transform is rotated to face it; the distance is measured
        /// from the owner, not from this transform. Circle mode moves the circle and bends the arc
        /// through the midpoint raised 0.3, and any exception from the spline calls is swallowed,
        /// leaving the arc as it was.
        /// </summary>
        private void SetTargetPos(Vector3? mousePos)
        {
            TargetPos = this.GetTargetPos(transform.position, AimAssistantDirection, maxLineLength, mousePos);
            if (this._render.enabled == true)
            {
                _render.SetPosition(1, new Vector3(Vector2.Distance(TargetPos, owner.transform.position), 0));
            }
            else
            {
                this.damageCircle.transform.position = this.TargetPos;

                Vector3 targetCenter = (transform.position + TargetPos) * 0.5f;
                try
                {
                    this.spline.SetPointPosition(1, targetCenter + Vector3.up * 0.3f, SplineComputer.Space.World);
                    this.spline.SetPointPosition(2, TargetPos, SplineComputer.Space.World);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Starts from the owner's movement direction rather than the previous aim and also
        /// refreshes the bow offset; the owner's UnitController is fetched once and then cached.
        /// </summary>
        public void InitiateAimDirection(bool updateTargetPos = true)
        {
            if (null == uc_owner)
            {
                uc_owner = owner.GetComponent<UnitController>();
            }

            Vector2 t_dir = (Vector2)uc_owner.UnitMovementDirection;
            Vector3? targetPos = null;

            AimDirection = this.GetInputDirection(t_dir, out targetPos);

            AimAssistantDirection = AimDirection;

            // The rotation uses the negated angle from Vector2.right, and UpdatePlayerAimingOffset
            // buckets that same value.
            AimAssistantAngle = -1 * MathUtility.AngleBetween(AimAssistantDirection, Vector2.right, MathUtility.AngleSignFlag.Angle360);
            transform.localEulerAngles = new Vector3(0, 0, AimAssistantAngle);

            if (updateTargetPos)
            {
                SetTargetPos(targetPos);
            }

            this.UpdatePlayerAimingOffset();
        }

        /// <summary>
        /// Per-frame update that starts from the last aim, falling back to the owner's movement
        /// direction when that aim is zero, so a stick held below the threshold keeps the old aim.
        /// In launcher mode it also moves the crosshair.
        /// </summary>
        public void UpdateAimDirection(bool updateTargetPos = true)
        {
            if (null == uc_owner)
            {
                uc_owner = owner.GetComponent<UnitController>();
            }

            Vector3? targetPos = null;
            Vector2 t_dir = (Vector2)AimDirection;

            if (t_dir == Vector2.zero)
            {
                t_dir = (Vector2)uc_owner.UnitMovementDirection;
            }

            AimDirection = this.GetInputDirection(t_dir, out targetPos);

            AimAssistantDirection = AimDirection;

            AimAssistantAngle = -1 * MathUtility.AngleBetween(AimAssistantDirection, Vector2.right, MathUtility.AngleSignFlag.Angle360);
            transform.localEulerAngles = new Vector3(0, 0, AimAssistantAngle);

            if (updateTargetPos)
            {
                SetTargetPos(targetPos);
            }

            if (this.curSpineAnim == this.launcherAim)
                this.UpdateLauncher();
        }
    }
}
