/*
 * Moves the main camera each LateUpdate toward a target built from this object's position (the
 * player), plus an offset from recent movement and aim direction. A deadzone holds the camera
 * still until the player leaves a small box around it. Other modes take priority in a fixed order:
 * screen-shake and duel messages, a one-off focus point, a running ease coroutine, then the top of
 * a stack of CameraAreaRestriction entries. Nothing moves until EnableCameraFollower succeeds, and
 * every camera position this class writes has its z locked to -5.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mivador;
using UnityEngine;
using LordeTo;
using SeldaVan;
using UnityEngine.Serialization;

public class CameraFollower : MonoBehaviour
{
	/// <summary>
	/// Set to the last instance that ran Awake; it is never cleared here.
	/// </summary>
	public static CameraFollower active;
	private const float camera_lock_z = -5f;
	public Camera cam;
	public bool SnapPixel;
	public float speed = 1f;
	[Header("场景边缘检测距离")]
	public float lookAhead = 1.2f;
	[Header("镜头偏移速度补正")]
	public float VelocityFocusFix = 30f;
	[Header("镜头偏移速度补正插值系数")]
	public float VelocityLerpSpeed = 1.5f;
	[Header("镜头偏移瞄准补正")]
	public float AimingFocusFix = 3f;
	[Header("镜头偏移瞄准补正插值系数")]
	public float AimingLerpSpeed = 1.2f;
	[Header("镜头最大偏量")]
	public float MaxFixedRange = 1.1f;
	/// <summary>
	/// Returns the player position plus a look-ahead offset capped at MaxFixedRange. Each read also
	/// advances the velocity and aiming smoothing. It is read several times per frame: the deadzone
	/// test, the focus release and the gizmos.
	/// </summary>
	private Vector3 FixedPlayerPos {
		get {
			Vector3 fixed_position = Vector3.zero;
			if(uc_player==null){
				velocity_fix = Vector3.zero;
			} else {
				// Per-frame displacement, scaled up. last_player_pos is refreshed at the end of
				// LateUpdate, so a 0.04-unit step gives a 1.2-unit target offset with the default
				// factor of 30.
				var velocity = (t_player.position-last_player_pos)*VelocityFocusFix;
				// A zero displacement leaves velocity_fix unchanged, so the offset holds its last
				// value when the player stops. This blend uses unscaled time, while the aiming
				// blend uses scaled time.
				if(velocity.magnitude !=0) velocity_fix = Vector3.Lerp(velocity_fix,velocity,VelocityLerpSpeed*Time.unscaledDeltaTime);
			}
			if(aim_player==null) {
				aiming_fix = Vector3.zero;
			} else {
				// Only the direction from this object to the aim target is kept; the length comes
				// from current_aiming_focus_fix.
				var target_aiming = aim_player.TargetPos-transform.position;
				target_aiming = target_aiming.normalized;
				// While the owner's position is fixed, the aim offset grows toward AimingFocusFix
				// and the velocity offset fades out; otherwise the aim offset shrinks back toward
				// zero.
				if(aim_player.OwnerPositionFixed) {
					current_aiming_focus_fix =Mathf.Lerp(current_aiming_focus_fix,AimingFocusFix,Time.deltaTime*AimingLerpSpeed);
					velocity_fix = Vector3.Lerp(velocity_fix,Vector3.zero,VelocityLerpSpeed*Time.unscaledDeltaTime);
				}else {
					current_aiming_focus_fix =Mathf.Lerp(current_aiming_focus_fix,0,Time.deltaTime*AimingLerpSpeed);
				}

				aiming_fix = target_aiming*current_aiming_focus_fix;
			}
			fixed_position =velocity_fix+aiming_fix;
			// Caps the combined length but keeps its direction: a 2.0-unit sum becomes 1.1 units
			// with the default MaxFixedRange, and a zero sum stays zero.
			fixed_position = fixed_position.normalized*Mathf.Clamp(fixed_position.magnitude,0,MaxFixedRange);
			// With no player transform there is no offset, and the follower's own position is
			// returned.
			if (!t_player) return transform.position;
			return t_player.position + fixed_position;
    	}
	}

	private Transform t_player;
	private UnitController uc_player;
	private Vector3 last_player_pos;
	private Vector3 velocity_fix;
	private float current_aiming_focus_fix;

	private PlayerAimGuideLine aim_player;
	private Vector3 aiming_fix;
	
	private bool _EnableCameraFollower = false;

	//for debug
	private Ray? dbgRay = null;
	private Vector3? dbgPos = null;
	private Bounds? dbgBounds = null;
	private Color dbgColor;
	
	/// <summary>
	/// Clears both offsets and re-bases the velocity sample, so the next frame does not read a
	/// teleport as movement.
	/// </summary>
	public void ResetCameraFix(){
		velocity_fix = Vector3.zero;
		aiming_fix = Vector3.zero;
		if(t_player != null){
			last_player_pos = t_player.position;
		}
	}
	
	/// <summary>
	/// Used as a stack: the last entry is the active restriction.
	/// </summary>
	private List<CameraAreaRestriction> Restrictions = new List<CameraAreaRestriction>();
	/// <summary>
	/// Pushing a restriction makes it active at once and restarts the ease toward it, cancelling
	/// any ease already running.
	/// </summary>
	public void AddRestriction(CameraAreaRestriction new_restriction){
		Restrictions.Add(new_restriction);
		StopAllEase();
		easeCoroutine = StartCoroutine(EaseToRestriction());
	}
	public void RemoveRestriction(CameraAreaRestriction target_restriction){
		// Only removing the active entry changes camera behaviour: the ease then targets the next
		// restriction, or goes back to free following when the stack is empty.
		if(GetRestriction()==target_restriction){
			StopAllEase();
			Restrictions.Remove(target_restriction);
			// Coroutines are not started while this object is inactive in the hierarchy.
			if(!gameObject.activeInHierarchy) return;
			if(Restrictions.Count>0)
				easeCoroutine = StartCoroutine(EaseToRestriction());
			else
				easeCoroutine = StartCoroutine(EaseToFollower());
		} else {
			Restrictions.Remove(target_restriction);
		}
	}
	public void RemoveRestriction(int target_index){
		Restrictions.RemoveAt(target_index);
	}
	/// <summary>
	/// Pops null or destroyed entries off the top first, so callers get either a live restriction
	/// or null.
	/// </summary>
	public CameraAreaRestriction GetRestriction(){
		if(Restrictions.Count>0){
			//获取下一个valid的限位器
			if(Restrictions[Restrictions.Count-1]!=null){
				return Restrictions[Restrictions.Count-1];
			} else {
				RemoveRestriction(Restrictions.Count-1);
				return GetRestriction();
			}
		} else {
			return null;
		}
	}
	
	[Header("相机限位聚焦过渡时间")]
	public float EaseTime = 1f;
	[Header("相机位移过渡最大速度")]
	public float EaseMaxSpeed = 6.5f;
	/// <summary>
	/// Runs alongside LateUpdate, which copies ease_pos to the camera while IsEasing is set.
	/// SmoothDamp starts from the camera's current velocity. It runs for EaseTime seconds, or with
	/// ForceEaseToArea until the camera is within StopForceEaseDistance. Losing every restriction
	/// ends it early.
	/// </summary>
	public IEnumerator EaseToRestriction(float delayTime = 0){
		//没时间，不执行
		if(EaseTime == 0){
			yield break;
		}
		//没目标限位器，不执行
		if(GetRestriction()==null){
			yield break;
		}
		//目标限位器强制重置，不执行
		if(GetRestriction().ResetOnEnable){
			yield break;
		}
		
		
		if(delayTime>0){
			while(delayTime>0){
				delayTime-=Time.deltaTime;
				yield return null;
			}
		}
		ease_pos = CamTransform.position;
		IsEasing = true;
		var ease_time_counter = 0f;
		var ease_velocity = cam.velocity;
		
		while(GetRestriction()!=null && (ease_time_counter<EaseTime || GetRestriction().ForceEaseToArea)){
			// The restriction maps the follower's normal target (Center) into its area; reading
			// Center also advances the deadzone state and speed.
			var pos = GetRestriction().GetRestrictionPosition(Center);
			pos.z = camera_lock_z;
			ease_pos = Vector3.SmoothDamp(CamTransform.position,pos,ref ease_velocity,EaseTime*0.75f);
			
			ease_time_counter+=Time.deltaTime;
			
			if(Vector3.Distance(CamTransform.position,pos)<GetRestriction().StopForceEaseDistance){
				break;
			}
			yield return null;
		}
		
		//过度到下一个限位器
		yield return null;
		IsEasing = false;
	}
	
	/// <summary>
	/// Works like EaseToRestriction but targets the free-follow point. It always runs the full
	/// EaseTime, with a smoothing time of half of EaseTime.
	/// </summary>
	public IEnumerator EaseToFollower(float delayTime = 0){
		if(EaseTime == 0 || !CamTransform){
			yield break;
		}
		if(delayTime>0){
			while(delayTime>0){
				delayTime-=Time.deltaTime;
				yield return null;
			}
		}
		ease_pos = CamTransform.position;
		IsEasing = true;
		var ease_time_counter = 0f;
		var ease_velocity = cam.velocity;
		while(ease_time_counter<EaseTime){
			var pos = Center;
			pos.z = camera_lock_z;
			ease_pos = Vector3.SmoothDamp(CamTransform.position,pos,ref ease_velocity,EaseTime*0.5f);
			ease_time_counter+=Time.deltaTime;
			yield return null;
		}
		yield return null;
		IsEasing = false;
	}
	
	[HideInInspector]
	public bool IsEasing;
	private Vector3 ease_pos;
	private Coroutine easeCoroutine;
	/// <summary>
	/// Cancels only the coroutine tracked in easeCoroutine and clears IsEasing, so LateUpdate
	/// switches branches on the same frame.
	/// </summary>
	public void StopAllEase(){
		if(easeCoroutine != null) StopCoroutine(easeCoroutine);
		easeCoroutine = null;
		IsEasing = false;
	}
	
	private Vector3 Center
	{
		get
		{
			return PointRelativeToCameraArea();
		}
	}
	
	// 目标点
	private Transform camTransform;
	
	/// <summary>
	/// Re-fetches Camera.main when the cached camera or its transform is missing or destroyed; it
	/// can still return null when no main camera exists.
	/// </summary>
	private Transform CamTransform
	{
		get
		{
			if (cam == null || camTransform == null)
			{
				cam = Camera.main;
				if (cam) camTransform = cam.transform;
			}

			return camTransform;
		}
	}

	/// <summary>
	/// 获取中心点
	/// 算法：取当前玩家最近的几个敌手算平均值再与玩家算平均值
	/// </summary>
	/// <returns></returns>
	private Vector3 PointInNearestUnits(int count)
	{
		// Averages this position with up to count nearest living units in the current area that
		// lie within twice the orthographic size. The divisor counts the player, so a player at
		// (0,0) and one unit at (4,0) give (2,0).
		Vector3 player = this.transform.position;
		if (LordeTo.Area.Current && LordeTo.Area.Current.Units.Count() > 0)
		{

			var nearest = LordeTo.Area.Current.Units.Where(m => m != null && m.Alive).Select(m => new { Position = m.transform.position, Distance = Vector2.Distance(m.transform.position, player) })
					.Where(m => m.Distance < cam.orthographicSize * 2)
					.OrderBy(m => m.Distance)
					.Take(count)
					.Select(m => m.Position)
					.ToArray();

			foreach (Vector3 pos in nearest)
			{
				player += pos;
			}
			player /= nearest.Length + 1;
		}
		return player;
	}

	/// <summary>
	/// 以侦测区域的中心为目标
	/// </summary>
	/// <returns></returns>
	private Vector3 PointInRoomCenter()
	{
		// Targets the center of the area's BoxCollider2D while any unit is alive. If the point 2
		// units beyond the player, away from that center, falls outside a view-sized box around
		// the center, the result moves along the center-to-player ray instead. With no area, no
		// living unit or no collider, the player position is returned.
		Vector3 player = this.transform.position;
		if (LordeTo.Area.Current)
		{
			if (LordeTo.Area.Current.Units.Any(m => m != null && m.Alive))
			{
				BoxCollider2D collider = LordeTo.Area.Current.GetComponent<BoxCollider2D>();
				if (collider)
				{
					// collider 的中心点区域
					Vector2 center = collider.transform.position;
					center += collider.offset;
					// 从中心到玩家坐标的偏移向量
					Vector2 raydir = (Vector2)player - center;

					Vector2 maxray = (Vector2)player + raydir.normalized * 2;		//以玩家为中心，尽量满足不超出边界

					float viewHeight = Camera.main.orthographicSize * 2;
					float viewWidth = Camera.main.aspect * viewHeight;
					float viewDepth = Camera.main.farClipPlane - Camera.main.nearClipPlane;
					// 视野范围为计算后的宽高深
					Bounds visibleallgos = new Bounds(center, new Vector3(viewWidth, viewHeight, viewDepth));

					dbgRay = new Ray(center, raydir);
					float distance;
					if (!visibleallgos.Contains(maxray) && visibleallgos.IntersectRay(dbgRay.Value, out distance))
					{
						Vector3 maxpos = visibleallgos.ClosestPoint(maxray);
						dbgPos = maxpos;
						distance = Vector2.Distance(center, maxray) - Mathf.Abs(distance);
						player = center + raydir.normalized * distance;
					}
					else
					{
						player = center;
					}
					dbgBounds = visibleallgos;
				}
			}
		}
		return player;
	}
  
	/// <summary>
	/// 计算玩家的焦点距离，以判定摄像机位置
	/// </summary>
	/// <returns></returns>
	private Vector3 PointInRoomBounds()
	{
		// Clamps the player's x and y into the area's collider bounds, shrunk by camSize; each
		// edge moves in by half of it. With orthographic size 5 and aspect 1.6, camSize is (8,5),
		// so the x edges move in by 4 and the y edges by 2.5.
		Vector3 player = this.transform.position;
		if (LordeTo.Area.Current)
		{
			if (LordeTo.Area.Current.Units.Any(m => m != null && m.Alive))
			{
				BoxCollider2D collider = LordeTo.Area.Current.GetComponent<BoxCollider2D>();
				if (collider)
				{
					//当前房间的所有基础碰撞区域
					Bounds area = collider.bounds;
					//获取焦距的所有区域
					Vector2 camSize = new Vector2(cam.aspect * cam.orthographicSize, cam.orthographicSize);
					//清除所有坐标
					area.Expand(Vector2.zero - camSize);
					//获取当前玩家的坐标偏移
					player.x = Mathf.Clamp(player.x, area.min.x, area.max.x);
					player.y = Mathf.Clamp(player.y, area.min.y, area.max.y);
				}
			}
		}

		return player;
	}
	
	[Header("相机位移速度参数")]
	[SerializeField]
	private float lowSpeed=3f;
	[SerializeField]
	private float midSpeed=6f;
	[SerializeField]
	private float highSpeed= 8f;
	[Header("相机跟随玩家自动停止距离")]
	[SerializeField]
	private float AutoBreakDistance = 0.2f;
	[Header("相机Deadzone大小")]
	[SerializeField]
	private float innerBorder = 2.5f;
	[Header("相机缓冲区大小")]
	[SerializeField]
	private float outerBorder = 1.2f;
	/// <summary>
	/// When not chasing, the camera's own position is the target while FixedPlayerPos stays inside
	/// the inner box, so the camera holds still. Leaving that box switches to chasing, but that
	/// frame still returns the raw player position.
	/// </summary>
	private Vector3 PointRelativeToCameraArea() {
		Vector3 player = this.transform.position;
		Vector2 cameraPosition = CamTransform.position;

		if (chasePlayer) {
			//处于玩家跟随状态下（无法移动）
			player = ChasePlayer(FixedPlayerPos, cameraPosition);
		}
		else {
			//不处于跟随状态下（可移动）
			if(CameraArea(cameraPosition, innerBorder).Contains(FixedPlayerPos))
				player = cameraPosition;
			else {
				//追踪玩家
				chasePlayer = true;
			}
		}
		return player;
	}
	 //定义所谓的deadzone
	private bool chasePlayer;
  // 玩家跟随机制
	private Vector2 ChasePlayer(Vector2 playerPos, Vector2 cameraPos)
	{
        // Always returns playerPos; it only tunes speed, which LateUpdate uses as its lerp rate,
        // and decides when chasing ends.
        Vector2 player = playerPos;
		
		// This compares a squared distance, so the default 0.2 means about 0.45 units. Inside it,
		// speed decays, and once it drops below 1.5 chasing stops and speed resets to 0.
		if (Vector2.SqrMagnitude(playerPos - cameraPos) < AutoBreakDistance)
		{
			speed = Mathf.Lerp(speed, 0, Time.deltaTime);
			if (speed < 1.5f)
			{
				chasePlayer = false;
				speed = 0;
				return player;
			}
		}
		else if (CameraArea(cameraPos,outerBorder).Contains(playerPos))
		{
			//玩家位于摄像机的缓冲区域
			if (CheckVisibleArea(playerPos))
			{
                // 相机速度
                speed = Mathf.Lerp(speed, lowSpeed, Time.deltaTime);
			}
			else
			{
				// An edge decoration within lookAhead of the player brakes speed toward 0 ten
				// times faster. Otherwise speed eases to lowSpeed inside the buffer box, or to
				// midSpeed outside it.
				speed = Mathf.Lerp(speed, 0, Time.deltaTime * 10);
				return player;
			}
		}
		else
		{
			speed = Mathf.Lerp(speed, midSpeed, Time.deltaTime);
		}

		return player;
	}
	
	[Header("相机区域修正")]
	[SerializeField]
	private float AreaXFix = 3;
	[SerializeField]
	private float AreaYFix = 3;
	/// <summary>
	/// 根据摄像机的位置计算出可移动区域的范围
	/// </summary>
	/// <param name="center"></param>
	/// <returns></returns>
	private Bounds CameraArea(Vector2 center, float borderSize)
	{
		// The box is 2*AreaXFix by 2*AreaYFix, shrunk by 2*borderSize on each axis. With defaults,
		// innerBorder gives a 1x1 deadzone and outerBorder a 3.6x3.6 buffer. The center's z is 0
		// from the Vector2, and depth spans the clip range.
		if (!cam) cam = Camera.main;
		float cameraHeight = AreaYFix * 2f;
		float cameraWidth = AreaXFix * 2f;
		float cameraDepth = cam.farClipPlane - cam.nearClipPlane;
		float topSpace = borderSize * 2f;
		Vector3 size = new Vector3(cameraWidth - topSpace, cameraHeight - topSpace, cameraDepth);
		return new Bounds(center, size);
	}
	/// <summary>
	/// 判断当前摄像机区域内的视野是否超出边缘，如果超出则返回最近的边缘
	/// </summary>
	/// <param name="position"></param>
	/// <returns></returns>
	private Vector3 NearestPositionInOuterArea(Vector3 position)
	{
		// If the player lies outside the buffer box of the proposed position, the position shifts
		// so the player sits on the box edge. Example: half-width 1.8, position x 0, player x 5
		// gives closest x 1.8, offset -1.8, result x 3.2.
		Vector3 nearest;
		if (CameraArea(position, outerBorder).Contains(transform.position))
			nearest = position;
		else {
			nearest = CameraArea(position, outerBorder).ClosestPoint(transform.position);
			Vector3 dist_vec = position-nearest;
			nearest = transform.position+dist_vec;
		}
		nearest.z = camera_lock_z;
		return nearest;
	}

	private Collider2D[] foregroundResults = new Collider2D[1];
	private int foregroundMask;
	private Vector3? focusPosition = null;
	private ContactFilter2D foregroundFilter;
	private bool dbgOverlap;
	/// <summary>
	/// 检查玩家附近是否有边缘装饰物，确定焦距是否会溢出
	/// </summary>
	/// <param name="playerPos"></param>
	/// <returns></returns>
	private bool CheckVisibleArea(Vector2 playerPos)
	{
		// Returns true when no active edge decoration lies within lookAhead of playerPos; the
		// opposite result is kept in dbgOverlap for the gizmo colour.
		bool collided = false;
		float radius_sqr = lookAhead * lookAhead; 
		foreach (var gobj in DrawEdgeDecoration.GetInstance().decorations){
			if(gobj == null || !gobj.activeInHierarchy) continue;
			if(Vector2.SqrMagnitude((Vector2)gobj.transform.position-playerPos)< radius_sqr){
				collided = true;break;
			}
		}
		dbgOverlap = collided;
		return !dbgOverlap;
	}

	/// <summary>
	/// 取贴近像素点的位置坐标
	/// </summary>
	/// <param name="position"></param>
	/// <returns></returns>
	private Vector3 SnapPosition(Vector3 position)
	{
		// Rounds x and y to a 0.01 grid, so 1.236 becomes 1.24; z is untouched.
		float xm = Mathf.Round(position.x / 0.01f);
		float ym = Mathf.Round(position.y / 0.01f);
		position.x = xm * 0.01f;
		position.y = ym * 0.01f;
		return position;
	}

	/// <summary>
	/// 开始聚焦位置
	/// </summary>
	/// <param name="position"></param>
	public void Focus(Vector3 position,bool hardReset = false)
	{
		// hardReset moves the camera at once, keeping the player inside the buffer box. Otherwise
		// LateUpdate pans toward the point at midSpeed until the player leaves the buffer box
		// around the camera.
		if(hardReset){
			CamTransform.position = NearestPositionInOuterArea(position);
		} else {
			position.z = CamTransform.position.z;
			focusPosition = position;
		}
	}

    #region unity 基础生命周期
    private void Awake() {
		// The component is expected on the player: its own transform is the follow target, and the
		// unit controller and aim guide line (inactive children included) switch the two offsets
		// on.
		active = this;
		cam = Camera.main;
		t_player = this.transform;
		uc_player = GetComponent<UnitController>();
		aim_player = GetComponentInChildren<PlayerAimGuideLine>(true);
		last_player_pos = t_player.position;
		// Registers the OnMessage handlers below; OnDestroy unregisters them.
		MessageCenter.shared.Register(this);

		foregroundMask = LayerMask.GetMask("EdgeFog");
        foregroundFilter.useTriggers = true;
        foregroundFilter.SetLayerMask(foregroundMask);
	}

    private void OnEnable()
    {
		ResetCameraFix();
		// Each enable starts in chase mode, so the camera catches up before the deadzone applies.
		chasePlayer = true;
	}
	private void LateUpdate()
    {
		// Nothing happens until EnableCameraFollower has succeeded.
		if(!_EnableCameraFollower || !CamTransform){
			return;
		}

		var pos = CamTransform.position;
		// During screen shake the camera is left to other code. last_player_pos is not refreshed
		// either, so the first frame afterward measures the movement over the whole shake.
		if (is_screenshake) return;
		if(is_duel) {
			pos = playerDuelPos;
		} else if(focusPosition!=null){

			var target = NearestPositionInOuterArea(focusPosition.Value);
			target.z = CamTransform.position.z;
			//强制聚焦时，目标移动迅速
			speed = midSpeed;
			pos = Vector3.Lerp(CamTransform.position,target,Time.deltaTime*speed);
			// The focus point is released once the player leaves the buffer box around the camera.
			if(!CameraArea(CamTransform.position,outerBorder).Contains(FixedPlayerPos)){
				focusPosition = null;
			}
		}
		else if(IsEasing){
			pos = ease_pos;
		}
		else if(Restrictions.Count>0) {
			if(!is_duel){
		 		var restriction_pos = Center;
				restriction_pos.z = camera_lock_z;
				// With a restriction active, the normal target is mapped through it and followed
				// at that restriction's own LerpSpeed.
				pos = Vector3.Lerp(CamTransform.position,GetRestriction().GetRestrictionPosition(restriction_pos),Time.deltaTime*GetRestriction().LerpSpeed);
			}
		}
		else {
			Vector3 target = Center;
			target.z = camera_lock_z;
			pos = Vector3.Lerp(CamTransform.position, target, Time.deltaTime * speed);
		}
		pos.z = camera_lock_z;
		
		if(SnapPixel) pos = SnapPosition(pos);
		CamTransform.position = pos;

		// Sampled last, so the next frame's FixedPlayerPos measures this frame's movement.
		last_player_pos = t_player.position;
	}
	
	private void OnDisable()
	{
		StopAllEase();
	}
	
	private void OnDestroy() {
		MessageCenter.shared.UnRegister(this);
	}
	#endregion

	#region 通知消息处理部分
	private bool is_duel = false;
	private Vector3 playerDuelPos = Vector3.zero;
	[OnMessage("WM.PLAYER.DUEL.FOCUSCAMERA.START")]
    private void FocusPlayerDuel(object w,object l) {
		// The first argument must be a boxed Vector3. The camera jumps there, and LateUpdate holds
		// it until the end message.
		is_duel = true;
		speed = highSpeed;
		playerDuelPos = (Vector3)w;
		playerDuelPos.z = camera_lock_z;
		cam.transform.position = playerDuelPos;
		//向玩家聚焦
	}
	[OnMessage("WM.PLAYER.DUEL.FOCUSCAMERA.END")]
    private void EndPlayerDuel(object w,object l) {
		//取消向玩家聚焦
		is_duel = false;
		// speed starts high for the handover, and ChasePlayer eases it from there.
		speed = highSpeed;
	}
	private bool is_screenshake = false;
	[OnMessage("WM.SCREENSHAKE.START")]
    private void ScreenShakeStart(object w = null,object l = null) {
		is_screenshake = true;
	}
	[OnMessage("WM.SCREENSHAKE.END")]
    private void ScreenShakeEnd(object w = null,object l = null) {
		is_screenshake = false;
	}
	#endregion
	
	[Header("是否绘制相机边框")]
	public bool DrawCameraGizmos;
	private void OnDrawGizmos()
	{
		//调试画面
		if (DrawCameraGizmos)
		{
			// Reading FixedPlayerPos below also advances its smoothing state.
			Gizmos.color = Color.magenta;
			if (dbgBounds != null)
				Gizmos.DrawWireCube(dbgBounds.Value.center, dbgBounds.Value.size);
			
			if (dbgPos != null)
				Gizmos.DrawWireSphere(dbgPos.Value, 0.1f);
			
			if (dbgRay != null)
			{
				Ray r = dbgRay.Value;
				Gizmos.DrawLine(r.origin, r.origin + r.direction * lookAhead);
			}

			if (cam)
			{
				Color c = dbgColor;
				Bounds area = CameraArea(CamTransform.position, innerBorder);
				Gizmos.color = c;
				Gizmos.DrawWireCube(area.center, area.size);

				area = CameraArea(CamTransform.position, outerBorder);
				c.a = 0.2f;
				Gizmos.color = c;
				Gizmos.DrawCube(area.center, area.size);
			}

			Gizmos.color = dbgOverlap ? Color.yellow : Color.white;
			Gizmos.DrawWireSphere(FixedPlayerPos, lookAhead);
		}

	}
	
	/// <summary>
	/// Must be called before the follower moves anything; if there is no main camera, the component
	/// removes itself.
	/// </summary>
	public void EnableCameraFollower(){
		if(cam == null){
			cam = Camera.main;
		}
		if(cam == null){
			Destroy(this);
			return;
		}
		_EnableCameraFollower = true;
	}

	public void HardReset(){
		// Places the camera straight on the player without smoothing; offsets and deadzone state
		// are left as they were.
		var position = transform.position;
		position.z = camera_lock_z;
		CamTransform.position = position;
	}
}
