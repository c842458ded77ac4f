/*
 * InputMgrHelper polls the first Rewired player every frame and writes filtered axes, button flags
 * and time-stamped button caches into the InputMgr singleton, which other code reads. The helper
 * advances Timer on every frame, even while input is disabled, and each cache entry is stamped
 * with that clock, so the GetButton, GetButtonDown, GetButtonUp and GetButtonHoldDuration queries
 * all measure ages against it. RegisterEvents must be called once to load joystick glyph configs,
 * hook cursor switching and watch for disconnects; until then GetJoystickGlyph returns null.
 * Setting bEnable to false stops polling and clears the per-frame fields through Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using Mivador;

namespace SCBInput {
	/// <summary>
	/// Per-frame poller; the _lastDirection flag fields hold the sign (-1, 0 or +1) of the previous
	/// frame's axis after reversal filtering.
	/// </summary>
	[MELRAVEX]
	public class InputMgrHelper : MonoBehaviour {
		private InputMgr _mgr;
		/// <summary>
		/// Seconds since this component started updating, summed from Time.deltaTime and copied
		/// into InputMgr.Timer.
		/// </summary>
		private float _timer;

		private int _lastDirectionXFlag;
		private int _lastDirectionYFlag;

		private float _lastDirectionX;
		private float _lastDirectionY;

		/// <summary>
		/// Bounds for MiniZoom while the minimap button is held.
		/// </summary>
		public const float MinimapZoomMin = 10f;
		public const float MinimapZoomMax = 50f;
		

		/// <summary>
		/// Awake runs before any Update, so _mgr is set before polling starts; the
		/// RewiredInputManager prefab from Resources is instantiated and kept across scene loads.
		/// </summary>
		void Awake () {
			_mgr = InputMgr.shared;

			DontDestroyOnLoad (Instantiate(Resources.Load("Autoload/RewiredInputManager") as GameObject));
		}

		void Update () {
			// The clock advances before the ready and enabled check so that cache ages keep
			// growing while input is off; a frozen clock would let an old press still read as
			// fresh after re-enabling.
			_timer += Time.deltaTime;
			_mgr.Timer = _timer;

			if (!ReInput.isReady || !_mgr.bEnable)
				return;
			
			Player player = ReInput.players.GetPlayer(0);
			_mgr.Horizontal = player.GetAxis("Horizontal");
			_mgr.Vertical = player.GetAxis("vertical");

			//拒绝 切换方向图标索引的时候输入 不响应输入
			if (_lastDirectionXFlag != 0 && _lastDirectionXFlag != Mathf.Sign(_mgr.Horizontal))
			{
				// A frame whose sign differs from the previous nonzero sign is zeroed, so a direct
				// reversal yields one frame of 0: -0.9 then +0.9 gives 0 and a flag of 0, and +0.9
				// passes on the next frame. Mathf.Sign(0) is 1, so releasing from a positive push
				// never trips this.
				_mgr.Horizontal = 0;
			}
			if (_lastDirectionYFlag != 0 && _lastDirectionYFlag != Mathf.Sign(_mgr.Vertical))
			{
				_mgr.Vertical = 0;
			}
			
			// Flags are taken before the dead zone, so a small push such as 0.2 still sets a sign
			// that can block the opposite direction on the next frame.
			if (Mathf.Approximately(_mgr.Horizontal,0))
			{
				_lastDirectionXFlag = 0;
			}else
			{
				_lastDirectionXFlag = (int)Mathf.Sign(_mgr.Horizontal);
			}
			
			if (Mathf.Approximately(_mgr.Vertical,0))
			{
				_lastDirectionYFlag = 0;
			}else
			{
				_lastDirectionYFlag = (int)Mathf.Sign(_mgr.Vertical);
			}
			
			// Dead zone: magnitudes up to and including 0.3 become 0.
			if (Mathf.Abs(_mgr.Horizontal) <= .3f) {
				_mgr.Horizontal = 0;
			}
			if (Mathf.Abs(_mgr.Vertical) <= .3f) {
				_mgr.Vertical = 0;
			}

			
	        
	        // Each pressed action stamps DictBtnDownCached, and each stamp empties that dictionary
	        // first. After this block only the last pressed action in call order stays cached:
	        // pressing Atk and Roll together leaves only Roll there, though both flags are true.
	        _mgr.Atk = GetButtonDown(player, "Atk");
	        _mgr.Roll = GetButtonDown(player, "Roll");
	        _mgr.Consume = GetButtonDown(player, "Consume");
	        _mgr.WeaponSkill = GetButtonDown(player, "WeaponSkill");
	        _mgr.PreWeapon = GetButtonDown(player, "PreWeapon");
	        _mgr.NextWeapon = GetButtonDown(player, "NextWeapon");
	        _mgr.PreItem = GetButtonDown(player, "PreItem");
	        _mgr.NextItem = GetButtonDown(player, "NextItem");
	        _mgr.Interact = GetButtonDown(player, "Interact");
	        _mgr.MiniMap = GetButton(player, "MiniMap");


	        // These calls only update the caches; their results are not stored in any field.
	        GetButtonDown(player, "SpecialSkill");
	        GetButtonDown(player, "Item1");
	        GetButtonDown(player, "Item2");
	        GetButtonDown(player, "Item3");
	        GetButtonDown(player, "Item4");

	        GetButtonDown(player, "ArrowU");
	        GetButtonDown(player, "ArrowD");
	        GetButtonDown(player, "ArrowL");
	        GetButtonDown(player, "ArrowR");

			_mgr.TeleportL = GetButtonDown(player, "TeleportL");
	        _mgr.TeleportR = GetButtonDown(player, "TeleportR");
	        _mgr.OK = GetButton(player, "OK");
	        _mgr.Cancel = GetButton(player, "Cancel");

	        // Release stamps fill DictBtnUpCached and also move the end time of that action's hold
	        // entry to now.
	        GetButtonUp(player, "Aim");
	        GetButtonUp(player, "Atk");
	        GetButtonUp(player, "Roll");
	        GetButtonUp(player, "Consume");
	        GetButtonUp(player, "WeaponSkill");
	        GetButtonUp(player, "PreItem");
	        GetButtonUp(player, "NextItem");
	        GetButtonUp(player, "PreWeapon");
	        GetButtonUp(player, "NextWeapon");
	        GetButtonUp(player, "Interact");
	        GetButtonUp(player, "Consume");
	        GetButtonUp(player, "MiniMap");
	        GetButtonUp(player, "OK");
	        GetButtonUp(player, "Cancel");
	        GetButtonUp(player, "SpecialSkill");
	        GetButtonUp(player, "Item1");
	        GetButtonUp(player, "Item2");
	        GetButtonUp(player, "Item3");
	        GetButtonUp(player, "Item4");
	        GetButtonUp(player, "ArrowU");
	        GetButtonUp(player, "ArrowD");
	        GetButtonUp(player, "ArrowL");
	        GetButtonUp(player, "ArrowR");



	        // Held stamps leave DictBtnCached holding only the last held action in this order, or
	        // a later zoom call; holding Atk and OK leaves OK. Each call also moves the action's
	        // hold end time to now, which makes GetButtonHoldDuration grow while held.
	        GetButton(player, "Aim");
	        GetButton(player, "Atk");
	        GetButton(player, "Roll");
	        GetButton(player, "Consume");
	        GetButton(player, "WeaponSkill");
	        GetButton(player, "PreItem");
	        GetButton(player, "NextItem");
	        GetButton(player, "PreWeapon");
	        GetButton(player, "NextWeapon");
	        GetButton(player, "Interact");
	        GetButton(player, "Consume");
	        GetButton(player, "MiniMap");
	        GetButton(player, "OK");
	        GetButton(player, "Cancel");
	        GetButton(player, "SpecialSkill");
	        GetButtonUp(player, "TeleportL");
	        GetButtonUp(player, "TeleportR");




			// Minimap category maps are active only while MiniMap is held this frame.
			player.controllers.maps.SetMapsEnabled(_mgr.MiniMap, "Minimap");
			if(_mgr.MiniMap) {
				// A joystick uses the MinimapH and MinimapV axes with a dead zone of strictly
				// below 0.3; a mouse uses raw Mouse X and Mouse Y deltas clamped to ±5.
				if(_mgr.JoystickInUse) {
					_mgr.MinimapH = player.GetAxis("MinimapH");
					_mgr.MinimapV = player.GetAxis("MinimapV");
					if (Mathf.Abs(_mgr.MinimapH) < 0.3f) {
						_mgr.MinimapH = 0;
					}
					if (Mathf.Abs(_mgr.MinimapV) < 0.3f) {
						_mgr.MinimapV = 0;
					}
				} else {
					_mgr.MinimapH = Mathf.Clamp( Input.GetAxis("Mouse X"), -5, 5);
					_mgr.MinimapV = Mathf.Clamp( Input.GetAxis("Mouse Y"), -5, 5);
				}

				// Zoom moves by 1 per held frame, so holding for 10 frames from 15 reaches 25; the
				// clamp keeps it within 10 to 50.
				if (GetButton(player, "MinimapZoomIn")) {
					_mgr.MiniZoom = Mathf.Clamp(_mgr.MiniZoom+1, MinimapZoomMin, MinimapZoomMax);
				}
				
				if (GetButton(player, "MinimapZoomOut")) {
					_mgr.MiniZoom = Mathf.Clamp(_mgr.MiniZoom-1,  MinimapZoomMin, MinimapZoomMax);
				}
			} else {
				// Releasing the map clears the pan and puts zoom back to 15.
				_mgr.MinimapH = 0;
				_mgr.MinimapV = 0;
				_mgr.MiniZoom = 15;
			}
		}

		
		/// <summary>
		/// These wrappers return Rewired's result and, when it is true, stamp the matching InputMgr
		/// cache with _timer. In this class every call uses the default clearOthersCache of true,
		/// so every stamp empties its dictionary first.
		/// </summary>
		bool GetButtonDown(Player player, string btnName, bool clearOthersCache = true) {
			bool ret = player.GetButtonDown(btnName);
			if (ret) {
				_mgr.CacheButtonDown(btnName, _timer, clearOthersCache);
			}
			return ret;
		}
		
		bool GetButton(Player player, string btnName, bool clearOthersCache = true) {
			bool ret = player.GetButton(btnName);
			if (ret) {
				_mgr.CacheButton(btnName, _timer, clearOthersCache);
			}
			return ret;
		}
		
		bool GetButtonUp(Player player, string btnName, bool clearOthersCache = true) {
			bool ret = player.GetButtonUp(btnName);
			if (ret) {
				_mgr.CacheButtonUp(btnName, _timer, clearOthersCache);
			}
			return ret;
		}
	}


	/// <summary>
	/// Shared input state: InputMgrHelper overwrites the public fields each frame, and the Dict
	/// caches keep the time of the last down, held and up event, so callers can accept a press that
	/// happened up to cacheDuration seconds ago.
	/// </summary>
	public class InputMgr : Singleton<InputMgr> {

		/// <summary>
		/// Clock for all cache age checks, written by InputMgrHelper; cache stamps use the same
		/// value.
		/// </summary>
		public float Timer;

		/// <summary>
		/// Makes RegisterEvents a one-time setup; later calls return at once.
		/// </summary>
		private bool registerd;
		/// <summary>
		/// Keyed by the parsed Guid of each config asset; null until RegisterEvents runs.
		/// </summary>
		private Dictionary<System.Guid,JoystickGlyphConfig> joystickGlyphConfigs;

		public float Horizontal;
		public float Vertical;

		public float MinimapH;
		public float MinimapV;
		public float MiniZoom;

		public bool Aim;

		public bool Atk;

		public bool Roll;

		public bool Consume;

		public bool WeaponSkill;

		public bool PreItem;

		public bool NextItem;

		public bool PreWeapon;

		public bool NextWeapon;

		public bool Interact;

		public bool MiniMap;

		public bool TeleportL;

		public bool TeleportR;

		public bool OK;

		public bool Cancel;
		
		/// <summary>
		/// Action name to the Timer value of its last press; emptied whenever a new press is cached
		/// with clearOthersCache.
		/// </summary>
		protected Dictionary<string, float> DictBtnDownCached = new Dictionary<string, float>();

		protected Dictionary<string, float> DictBtnUpCached = new Dictionary<string, float>();
		protected Dictionary<string, float> DictBtnCached = new Dictionary<string, float>();

		/// <summary>
		/// For each action, x is the press time and y the latest time it was seen held or released;
		/// clearOthersCache never empties this, only ClearButtonHold does, and a new press replaces
		/// the entry.
		/// </summary>
		protected Dictionary<string, Vector2> DictBtnHoldCached = new Dictionary<string, Vector2>();

		private bool _enabled = true;

		private InputMgr() {
		}

		/// <summary>
		/// Disabling calls Reset at once and stops the helper's polling; enabling again only
		/// resumes polling.
		/// </summary>
		public bool bEnable {
			get {
				return _enabled;
			}
			set { 
				_enabled = value;
				if (!value)
					Reset();
			}
		}

		public bool DialogMode {
			get;
			set;
		}

		/// <summary>
		/// True whenever a joystick is connected, whether or not it is being used.
		/// </summary>
		public bool JoystickAvailable {
			get {
				return ReInput.controllers.joystickCount > 0;
			}
		}

		/// <summary>
		/// Set from the source device of the latest button event received through the delegates
		/// added in RegisterEvents.
		/// </summary>
		public bool JoystickInUse {
			get;
			private set;
		}

		public bool UseCustomCursor {
			get;
			set;
		}

		/// <summary>
		/// Sets zoom to the minimum of 10; while the map is not held, the helper's next update puts
		/// it back to 15.
		/// </summary>
		public void MinimapZoomOut() {
			MiniZoom = 10f;
		}
		
		/// <summary>
		/// Clears the axes and the listed flags but leaves OK, Cancel, MiniZoom and every button
		/// cache as they are, then re-enables all of player 0's category-0 maps if any is disabled.
		/// </summary>
		protected void Reset() {
			Horizontal =0;
			Vertical = 0;

			MinimapH = 0;
			MinimapV = 0;

			//视角
			Aim = false;
	        //攻击
	        Atk = false;
	        //闪避
			Roll = false;
	        //使用药物
			Consume = false;
			//战技
			WeaponSkill = false;
			// 上个物品
			PreItem = false;
	        // 下个物品
	        NextItem = false;

	        // 上个武器
	        PreWeapon = false;
	        // 下个武器
	        NextWeapon = false;
	        //点击互动
			Interact = false;
	        //按住地图
			MiniMap = false;
			TeleportL = false;
			TeleportR = false;

			Player player = ReInput.players.GetPlayer(0);
			if (player != null) {
				if (player.controllers.maps.GetAllMapsInCategory(0).Any(m=> !m.enabled)) {
					player.controllers.maps.SetMapsEnabled(true, 0);
				}
			}
		}

		/// <summary>
		/// The cursor starts visible only when no joystick is connected, and the custom cursor is
		/// software-drawn with its hotspot at (13,13).
		/// </summary>
		public void RegisterEvents(Texture2D cursor) {
			if(registerd) {
				return;
			}
			registerd = true;

			UpdateCursorState(!JoystickAvailable);
			Cursor.SetCursor(cursor, new Vector2(13, 13), CursorMode.ForceSoftware);
			
			Player player = ReInput.players.GetPlayer(0);
			if (player != null) {
				// Both the joystick-active event and any just-pressed event go to
				// OnButtonJustPressed, so the cursor follows whichever device gave the latest
				// button input.
				player.AddInputEventDelegate(OnButtonJustPressed, UpdateLoopType.Update, InputActionEventType.ButtonActiveFromAnyJoystick);
				player.AddInputEventDelegate(OnButtonJustPressed, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed);
			}

			joystickGlyphConfigs = new Dictionary<System.Guid, JoystickGlyphConfig>();
			// Configs whose Guid string does not parse are skipped; two configs with the same Guid
			// make Dictionary.Add throw.
			var assets = Resources.LoadAll<JoystickGlyphConfig>("Joysticks/Opaque");
			foreach(var cfg in assets) {
				System.Guid guid;
				if(System.Guid.TryParse(cfg.Guid, out guid)) {
					joystickGlyphConfigs.Add(guid, cfg);
				}
			}

			ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
		}
		/// <summary>
		/// The disconnect message is sent only when a joystick was the active device.
		/// </summary>
		private void OnControllerDisconnected(ControllerStatusChangedEventArgs obj) {
			if(JoystickInUse) {
				MessageCenter.shared.SendMessage("Joystick_Disconnect");
			}
		}
		private void OnButtonJustPressed(InputActionEventData data) {
			JoystickInUse = data.IsCurrentInputSource(ControllerType.Joystick);
			UpdateCursorState(!JoystickInUse);
		}
		/// <summary>
		/// Returns the Glyph of the first entry with the given element Id in that Guid's config, or
		/// null when configs are not loaded, the Guid is unknown or no entry matches.
		/// </summary>
		public UnityEngine.Texture2D GetJoystickGlyph(System.Guid guid, int elementId) {
			JoystickGlyphConfig config;
			if(joystickGlyphConfigs != null && joystickGlyphConfigs.TryGetValue(guid, out config)) {
				var glyphs = config.Glyphs.Where(m => m.Id == elementId);
				if(glyphs.Any()) {
					return glyphs.First().Glyph;
				}
			}
			return null;
		}
		/// <summary>
		/// The custom cursor counts only if the first keyboard map in category 0 is enabled, or if
		/// no such map exists. The cursor shows only when visible is requested and no custom cursor
		/// counts, but the lock follows visible alone: UseCustomCursor with an enabled keyboard map
		/// and visible set to true hides the cursor yet leaves it Confined.
		/// </summary>
		private void UpdateCursorState(bool visible) {
			var useCustomCursor = UseCustomCursor;
			var maps = ReInput.players.GetPlayer(0).controllers.maps.GetAllMapsInCategory(0, ControllerType.Keyboard);
			if(maps.Any()) {
				useCustomCursor &= maps.First().enabled;
			}

			Cursor.visible = visible && !useCustomCursor;
			Cursor.lockState = visible ? CursorLockMode.Confined : CursorLockMode.Locked;
		}


		/// <summary>
		/// With clearOthersCache, the up cache is emptied before the null or empty check, so an
		/// empty name just clears it. The hold end time takes this.Timer, not the timer argument.
		/// </summary>
		public void CacheButtonUp(string btnName, float timer, bool clearOthersCache = true) {
			if (clearOthersCache) {
				DictBtnUpCached.Clear();
			}
			if (string.IsNullOrEmpty(btnName)) {
				return;
			}
			DictBtnUpCached[btnName] = timer;
			Vector2 timerHold = Vector2.zero;
			if (DictBtnHoldCached.TryGetValue(btnName, out timerHold)) {
				timerHold.y = this.Timer;
				DictBtnHoldCached[btnName] = timerHold;
			}
		}

		public void CacheButton(string btnName, float timer, bool clearOthersCache = true) {
			if (clearOthersCache) {
				DictBtnCached.Clear();
			}
			if (string.IsNullOrEmpty(btnName)) {
				return;
			}
			DictBtnCached[btnName] = timer;
			Vector2 timerHold = Vector2.zero;
			if (DictBtnHoldCached.TryGetValue(btnName, out timerHold)) {
				timerHold.y = this.Timer;
				DictBtnHoldCached[btnName] = timerHold;
			}
		}

		/// <summary>
		/// Starts a fresh hold entry of (timer, 0) for the action, replacing any earlier one. If
		/// timer is omitted it is 0, so the stamp looks Timer seconds old.
		/// </summary>
		public void CacheButtonDown(string btnName, float timer = 0f, bool clearOthersCache = true) {
			if (clearOthersCache) {
				DictBtnDownCached.Clear();
			}
			if (string.IsNullOrEmpty(btnName)) {
				return;
			}
			DictBtnDownCached[btnName] = timer;
			Vector2 timerHold = Vector2.zero;
			timerHold.x = timer;
			DictBtnHoldCached[btnName] = timerHold;
		}

		/// <summary>
		/// True only if the last release stamp for btnName is no older than cacheDuration. With the
		/// default 0 it must be stamped at the current Timer, that is this frame, and a negative
		/// duration always gives false. E.g. stamped at 12.0, a query with 0.2 at 12.15 is true and
		/// at 12.25 false.
		/// </summary>
		public bool GetButtonUp(string btnName, float cacheDuration = 0) {
			bool isDown = false;
			float timer = 0;
			
			if (isDown == false) {
				if (cacheDuration >= 0 && DictBtnUpCached.TryGetValue(btnName, out timer)) {
					if (this.Timer - timer <= cacheDuration) {
						isDown = true;
					}
				}
			}
			return isDown;
		}

		/// <summary>
		/// Same age test on the held cache; since that cache keeps only the last held action of a
		/// frame, another action stamped later in the frame makes this false.
		/// </summary>
		public bool GetButton(string btnName, float cacheDuration = 0) {
			bool isDown = false;
			float timer = 0;
			
			if (isDown == false) {
				if (cacheDuration >= 0 && DictBtnCached.TryGetValue(btnName, out timer)) {
					if (this.Timer - timer <= cacheDuration) {
						isDown = true;
					}
				}
			}
			return isDown;
		}

		/// <summary>
		/// Returns the release or last-held time minus the press time: pressed at 3.0 and last seen
		/// at 4.5 gives 1.5. It becomes 0 once Timer is more than cacheDuration past y, and a
		/// negative cacheDuration skips that check.
		/// </summary>
		public float GetButtonHoldDuration(string btnName, float cacheDuration = 0) {
			float isDown = 0;
			Vector2 timerHold = Vector2.zero;
			
			if (DictBtnHoldCached.TryGetValue(btnName, out timerHold)) {
				isDown = timerHold.y - timerHold.x;
				if (cacheDuration >= 0 && this.Timer - timerHold.y > cacheDuration) {
					isDown = 0;
				}
			}
			return isDown;
		}

		/// <summary>
		/// Removing the entry makes GetButtonHoldDuration return 0 for that action until its next
		/// press; absent names are ignored.
		/// </summary>
		public void ClearButtonHold(string btnName) {
			if (DictBtnHoldCached.ContainsKey(btnName)) {
				DictBtnHoldCached.Remove(btnName);
			}
		}

		/// <summary>
		/// Lets a caller consume a press so that later GetButtonDown queries inside the same window
		/// return false.
		/// </summary>
		public void ClearButtonDown(string btnName) {
			if (DictBtnDownCached.ContainsKey(btnName)) {
				DictBtnDownCached.Remove(btnName);
			}
		}

		public void ClearButtonUp(string btnName) {
			if (DictBtnUpCached.ContainsKey(btnName)) {
				DictBtnUpCached.Remove(btnName);
			}
		}

		public void ClearButton(string btnName) {
			if (DictBtnCached.ContainsKey(btnName)) {
				DictBtnCached.Remove(btnName);
			}
		}

		/// <summary>
		/// A wider cacheDuration lets a press buffered some frames ago still count, as long as no
		/// other press has replaced it in the cache.
		/// </summary>
		public bool GetButtonDown(string btnName, float cacheDuration = 0) {
			bool isDown = false;
			float timer = 0;
			
			if (isDown == false) {
				if (cacheDuration >= 0 && DictBtnDownCached.TryGetValue(btnName, out timer)) {
					if (this.Timer - timer <= cacheDuration) {
						isDown = true;
					}
				}
			}
			return isDown;
		}

		/// <summary>
		/// True when either filtered axis is nonzero or the last cached press falls within
		/// cacheDuration; held buttons and releases are not checked.
		/// </summary>
		public bool GetAnyButton(float cacheDuration = 0) {
			if (!Mathf.Approximately(this.Horizontal, 0) || !Mathf.Approximately(this.Vertical, 0)) {
				return true;
			}
			if (cacheDuration >= 0 && this.DictBtnDownCached.Values.Any(m=> this.Timer - m <= cacheDuration)) {
				return true;
			}
			return false;
		}
	}
}

namespace SCBInput {
	/// <summary>
	/// Plain holder of movement and action flags, including Item1 to Item4; Reset returns every
	/// field to zero or false.
	/// </summary>
	public class InputItem
	{
		public float Horizontal;
		public float Vertical;

		//视角
		public bool Aim;
		//攻击
		public bool Atk;
		
		//闪避
		public bool Roll;
		
		//使用药物
		public bool Consume;
		
		//战技
		public bool WeaponSkill;
		
		// 上个物品
		public bool PreItem;
		// 下个物品
		public bool NextItem;
		
		// 上个武器
		public bool PreWeapon;
		// 下个武器
		public bool NextWeapon;
		
		//点击互动
		public bool Interact;

		public bool Item1;

		public bool Item2;

		public bool Item3;

		public bool Item4;

		public void Reset()
		{
			Horizontal = 0;
			Vertical = 0;

			//视角
			Aim = false;
			//攻击
			Atk = false;
			//闪避
			Roll = false;
			//使用药物
			Consume = false;
			//战技
			WeaponSkill = false;
			// 上个物品
			PreItem = false;
			// 下个物品
			NextItem = false;
			// 上个武器
			PreWeapon = false;
			// 下个武器
			NextWeapon = false;
			//点击互动
			Interact = false;
			Item1 = false;
			Item2 = false;
			Item3 = false;
			Item4 = false;
		}
	}
}
