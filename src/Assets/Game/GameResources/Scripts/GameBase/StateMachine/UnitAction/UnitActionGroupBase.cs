/*
 * Plays named unit actions on a Spine skeleton, mapping each action name and orientation to a
 * Spine animation through cached config assets. It mirrors the chosen animation onto associated
 * skeletons and onto detached effect copies. Init fills the cache. Activate, or the first
 * DoAction, hooks the Spine state events. DoAction switches animations and marks one-shot actions
 * pending through _IsComplete and _waitForEnd, which the complete and end handlers clear.
 * InsertAction plays a one-shot over the current track and then restores the saved animation at
 * its saved time. TimeScale is shared by the main, associated and detached skeletons, and Freeze
 * sets it to zero.
 */
using System;
using System.Collections.Generic;
using LORVIRAUtility;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;

namespace SeldaVan
{
    /// <summary>
    /// Data handed to Init: the animation configs, the main skeleton, the associated skeletons, and
    /// the skeletons that get copied as detached effects.
    /// </summary>
    public class IUnitActionGroupInit
    {
        public List<UnitSpineAnimScriptObject> anims;
        public SkeletonAnimation spineAnim;
        public List<SkeletonAnimation> listSpineAnimAssociated;
        public List<SkeletonAnimation> listSpineAnimAssociatedDetachOwner;
        public SODirection2Orientation D2O;
    }

    public class UnitActionGroupBase : IUnitActionGroup
    {
        /// <summary>
        /// Set by Activate. DoAction calls Activate(true) itself the first time if Activate was
        /// never called.
        /// </summary>
        protected bool _Init = false;
        public SkeletonAnimation SpineAnim;
        public List<SkeletonAnimation> ListSpineAnimAssociated;
        public List<SkeletonAnimation> ListSpineAnimAssociatedDetachOwner;
        protected SODirection2Orientation _D2O = null;
        protected UnitController _uc = null;
        /// <summary>
        /// Used when DoAction receives UnitOrientation.None before any orientation has been given.
        /// </summary>
        protected UnitOrientation _lastOrientation = UnitOrientation.UP;
        protected string _lastActionName = string.Empty;
        /// <summary>
        /// The Spine animation name, not the action name. OnComplete compares against it so that
        /// completions from older animations are ignored.
        /// </summary>
        private string _lastAnimationName = string.Empty;
        /// <summary>
        /// True when no one-shot action is pending. Looping actions never set it to false.
        /// </summary>
        protected bool _IsComplete = true;
        /// <summary>
        /// Keyed by config Key. A later config with the same Key overwrites an earlier one.
        /// </summary>
        protected Dictionary<string, UnitSpineAnimScriptObject> _cache = new Dictionary<string, UnitSpineAnimScriptObject>();
        protected Action<string> OnCompleteEvent;
        private uint soundId = 0;
        protected float stunDuration = 0;

        protected AnimationState.TrackEntryEventDelegate _theEvent = null;

        protected bool playerAnimationOnly = false;

        /// <summary>
        /// The animation that InsertAction interrupted. While it is set, OnComplete ignores all
        /// completions.
        /// </summary>
        private PausedAction curPausedAction = null;

        /// <summary>
        /// Owner must be set before calling this, because the UnitController is read from it.
        /// Configs that are null or have a null Key are skipped.
        /// </summary>
        public void Init(IUnitActionGroupInit initData)
        {
            this.TimeScale = 1;
            this.SpineAnim = initData.spineAnim;
            this.ListSpineAnimAssociated = initData.listSpineAnimAssociated;
            this.ListSpineAnimAssociatedDetachOwner = initData.listSpineAnimAssociatedDetachOwner;
            foreach (var asset in initData.anims)
            {
                if (asset == null || asset.Key == null) continue;
                _cache[asset.Key] = asset;
            }

            _D2O = initData.D2O;
            _uc = Owner.GetComponent<UnitController>();
        }

        public SODirection2Orientation D2O
        {
            get
            {
                return _D2O;
            }
        }

        public virtual float BuffPercent
        {
            get { return 0; }
        }

        public UnityEngine.GameObject Owner { get; set; }

        public bool HasAnimation(string animation)
        {
            return _cache.ContainsKey(animation);
        }

        public bool IsActionLoop { get; protected set; }

        public virtual float Accumulation
        {
            get { return 0; }
        }

        public virtual void ResetAccumulation()
        {
        }

        public virtual bool DisableRollRecovery
        {
            get { return false; }
        }

        public virtual bool CanTriggerDuel
        {
            get { return false; }
        }

        protected virtual void OnComplete(TrackEntry entry)
        {
            // The name check filters out completions of animations that were replaced since.
            if (curPausedAction != null || !entry.Animation.Name.Equals(this._lastAnimationName))
            {
                return;
            }
            this._IsComplete = true;
            this._waitForEnd = false;
            StopSoundEvent();
            OnCompleteEvent?.Invoke(_lastActionName);
        }

        private void OnEnd(TrackEntry entry)
        {
            // Both End and Interrupt route here. A one-shot cut off before completing is still
            // marked complete, so IsComplete does not stay false forever.
            if (_waitForEnd && !_IsComplete)
            {
                _waitForEnd = false;
                _IsComplete = true;
            }
        }

        /// <summary>
        /// Only stores the duration. DoAction uses it and clears it when the chosen config has
        /// StunTimePosition above zero. Always returns false.
        /// </summary>
        public bool Stun(float duration)
        {
            this.stunDuration = duration;
            return false;
        }

        protected virtual void OnEvent(TrackEntry trackEntry, Event e)
        {
            _theEvent?.Invoke(trackEntry, e);
        }

        public string LastAction
        {
            get { return this._lastActionName; }
        }

        public string CurAction
        {
            // For a looping action this is always the last action name. For a one-shot it becomes
            // empty once that action completes.
            get { return this.IsActionLoop ? this._lastActionName : (this._IsComplete ? String.Empty : this._lastActionName); }
        }

        /// <summary>
        /// Restarts the current action in the new orientation while keeping its track time, so
        /// turning does not reset the animation. For example, a walk at 0.4 s resumes at 0.4 s
        /// facing the other way. Actions named with the "attack" prefix are refused.
        /// </summary>
        public virtual bool ChangeOrientation(UnitOrientation orientation)
        {
            if (string.IsNullOrEmpty(_lastActionName) || _lastActionName.StartsWith("attack"))
                return false;
            if (SpineAnim.state == null || SpineAnim.state.Tracks == null || SpineAnim.state.Tracks.Count == 0)
                return false;
            // Captured before DoAction, since DoAction may clear and reset track 0.
            var time = SpineAnim.state.Tracks.Items[0].TrackTime;
            this.DoAction(_lastActionName, orientation, SpineAnim.loop, _theEvent);
            SpineAnim.state.Tracks.Items[0].TrackTime = time;
            // Update(0) applies the restored time to the pose at once without advancing it.
            SpineAnim.Update(0f);
            for (var a = 0; a < this.ListSpineAnimAssociated.Count; a++)
            {
                var assAnim = this.ListSpineAnimAssociated[a];
                if (assAnim.gameObject.activeSelf == false) continue;
                // Returning here leaves the main skeleton already switched while later associated
                // skeletons stay unsynced.
                if (assAnim.state == null || assAnim.state.Tracks == null || assAnim.state.Tracks.Count == 0)
                    return false;
                assAnim.transform.localScale = SpineAnim.transform.localScale;
                assAnim.state.Tracks.Items[0].TrackTime = time;
                assAnim.Update(0f);
            }

            return true;
        }

        public void Activate(bool active)
        {
            if (SpineAnim == null || SpineAnim.state == null)
                return;
            if (active)
            {
                // Unregistering first prevents the handlers from being added twice when
                // Activate(true) repeats. OnEnd(null) clears any pending one-shot; the entry
                // argument is not read.
                this.UnregisterEvents();
                this.OnEnd(null);
                this.RegisterEvents();
            }
            else
                this.UnregisterEvents();
            this.OnActivate(active);
            this._Init = true;
        }

        private void RegisterEvents()
        {
            SpineAnim.state.End += this.OnEnd;
            SpineAnim.state.Event += this.OnEvent;
            SpineAnim.state.Complete += this.OnComplete;
            SpineAnim.state.Interrupt += this.OnEnd;
        }

        private void UnregisterEvents()
        {
            SpineAnim.state.End -= this.OnEnd;
            SpineAnim.state.Event -= this.OnEvent;
            SpineAnim.state.Complete -= this.OnComplete;
            SpineAnim.state.Interrupt -= this.OnEnd;
        }

        protected virtual void OnActivate(bool active)
        {

        }

        /// <summary>
        /// Example: speed 3 with TranslateSpeed 1.5 sets timeScale to 2. A TranslateSpeed of zero
        /// or less leaves timeScale unchanged. Writes SpineAnim.timeScale directly without changing
        /// TimeScale.
        /// </summary>
        public void UpdateActionSpeed(string actionName, float speed)
        {
            if (this._cache.TryGetValue(actionName, out var config))
            {
                if (config.TranslateSpeed > 0f)
                    SpineAnim.timeScale = speed / config.TranslateSpeed;
            }
        }

        /// <summary>
        /// Hides the associated skeletons and destroys detached effects. TimeScale stays zero until
        /// it is set again, and later DoAction calls apply that zero to newly started animations.
        /// </summary>
        public virtual void Freeze()
        {
            TimeScale = 0;
            SpineAnim.timeScale = 0;

            foreach (var asso in ListSpineAnimAssociated)
            {
                asso.timeScale = TimeScale;
                asso.gameObject.SetActive(false);
            }
            DestroyListDetachedSpecialEffectInstantiated();

        }

        void DestroyListDetachedSpecialEffectInstantiated()
        {
            if (ListDetachedSpecialEffectInstantiated != null && ListDetachedSpecialEffectInstantiated.Count > 0)
            {
                foreach (var go in ListDetachedSpecialEffectInstantiated)
                {
                    if (go != null)
                    {
                        UnityEngine.Object.Destroy(go);
                    }
                }
                ListDetachedSpecialEffectInstantiated.Clear();
            }
        }

        /// <summary>
        /// Always returns true, even when the action or orientation has no config. Effects left
        /// from the previous action are destroyed first.
        /// </summary>
        public virtual bool DoAction(string actionName, UnitOrientation orientation, bool loop, AnimationState.TrackEntryEventDelegate theEvent = null)
        {
            DestroyListDetachedSpecialEffectInstantiated();
            if (!_Init)
            {
                Activate(true);
                _Init = true;
            }

            // Reset to complete here. It turns false only below, when a one-shot actually starts.
            _IsComplete = true;
            IsActionLoop = loop;
            _theEvent = theEvent;
            _lastActionName = actionName;

            UnitSpineAnimScriptObject tmp = null;
            if (orientation == UnitOrientation.None)
                orientation = _lastOrientation;
            if (!string.IsNullOrWhiteSpace(actionName) && _cache.TryGetValue(actionName, out tmp))
            {
                UnitSpineAnimScriptObjectItem targetItem =
                    tmp.Values.Find(e => e.Orientation == orientation);
                if (targetItem != null)
                {
                    if (SpineAnim != null)
                    {
                        SpineAnim.transform.localScale = targetItem.Scale;
                        TrackEntry current = null;
                        if (SpineAnim.AnimationState != null)
                            current = SpineAnim.AnimationState.GetCurrent(0);
                        // A one-shot always restarts. A looping action restarts only if the loop
                        // flag changed, the track is empty or the animation differs. Calling the
                        // same looping walk every frame therefore keeps it playing without
                        // restarting it.
                        if (!loop || SpineAnim.loop != loop || current == null ||
                            !current.Animation.name.Equals(targetItem.SpineAnimName))
                        {
                            SpineAnim.loop = loop;
                            _lastAnimationName = targetItem.SpineAnimName;
                            this.curPausedAction = null;
                            BeforeSpineAnim(actionName, this._lastAnimationName, orientation);
                            // Without a current track, the animation is started through
                            // AnimationName. Setting it to null first forces a reload even when
                            // the name is unchanged.
                            if (SpineAnim.state == null || current == null)
                            {
                                SpineAnim.AnimationName = null;
                                SpineAnim.AnimationName = this._lastAnimationName;

                            }
                            else
                            {
                                // Clearing the track first means the new animation starts without
                                // mixing from the old one.
                                SpineAnim.state.ClearTrack(0);
                                SpineAnim.state.SetAnimation(0, this._lastAnimationName, loop);
                            }
                            SpineAnim.timeScale = TimeScale;
                            for (var a = 0; !this.playerAnimationOnly && a < this.ListSpineAnimAssociated.Count; a++)
                            {
                                SkeletonAnimation assAnim = this.ListSpineAnimAssociated[a];
                                // Associated skeletons that lack this animation are hidden, not
                                // left showing a stale one.
                                if (assAnim.skeleton.Data.FindAnimation(this._lastAnimationName) == null)
                                {
                                    assAnim.gameObject.SetActive(false);
                                    continue;
                                }

                                assAnim.transform.localScale = this.SpineAnim.transform.localScale;
                                assAnim.gameObject.SetActive(true);
                                assAnim.loop = loop;
                                // Subclasses can let associated skeletons ignore TimeScale by
                                // overriding DontScaleAssociatedAnim.
                                assAnim.timeScale = DontScaleAssociatedAnim ? 1f : TimeScale;
                                assAnim.AnimationName = null;
                                assAnim.AnimationName = this._lastAnimationName;
                            }

                            CreateDetachedSpecialEffect(targetItem, loop);

                            if (!loop)
                            {
                                // Both flags mark the one-shot as pending. OnComplete, OnEnd or
                                // the next DoAction clears them.
                                _waitForEnd = true;
                                _IsComplete = false;
                            }

                            PostSoundEvent(tmp);
                        }

                        // This runs whenever a config item exists, even when the animation did not
                        // restart. Configs with StunTimePosition above zero freeze the unit for
                        // the stored stun duration; all others unfreeze it.
                        if (PlayerFrameFreeze.shared)
                        {
                            if (tmp.StunTimePosition > 0)
                            {
                                PlayerFrameFreeze.shared.FreezeUnit(_uc, stunDuration);
                                stunDuration = 0;
                            }
                            else
                            {
                                PlayerFrameFreeze.shared.UnfreezeUnit(_uc);
                            }
                        }
                    }
                }
            }

            // Orientation is remembered even when the action was not found. The Update(0) calls
            // apply the current pose at once.
            _lastOrientation = orientation;
            this.SpineAnim.Update(0);
            for (var a = 0; a < this.ListSpineAnimAssociated.Count; a++)
            {
                this.ListSpineAnimAssociated[a].Update(0);
            }

            return true;
        }

        /// <summary>
        /// Plays a one-shot on track 0 and, on its Complete, restores the saved animation with its
        /// loop flag and track time. The saved animation is captured only when none is held, so
        /// nested inserts return to the first one. The action name and IsComplete are not changed.
        /// </summary>
        public void InsertAction(string actionName, UnitOrientation orientation)
        {
            UnitSpineAnimScriptObject tmp = null;
            if (string.IsNullOrWhiteSpace(actionName) || !_cache.TryGetValue(actionName, out tmp))
                return;

            UnitSpineAnimScriptObjectItem targetItem =
                tmp.Values.Find(e => e.Orientation == orientation);
            if (targetItem == null)
                return;
            if (this.SpineAnim == null)
                return;
            var listener = new AnimationState.TrackEntryDelegate((e) =>
            {
                var item = this.curPausedAction;
                this.SpineAnim.AnimationState.SetAnimation(0, item.Animation, item.Loop).TrackTime = item.ResumeTime;
                _lastAnimationName = item.Animation.Name;
                this.curPausedAction = null;
            });
            if (this.curPausedAction == null)
            {
                var trackEntry = this.SpineAnim.AnimationState.GetCurrent(0);
                this.curPausedAction = new PausedAction()
                {
                    Loop = trackEntry.Loop,
                    Animation = trackEntry.Animation,
                    ResumeTime = trackEntry.TrackTime,
                };
            }
            // _lastAnimationName still names the interrupted animation, so OnComplete does not
            // treat the inserted one-shot as the action finishing.
            this.SpineAnim.AnimationState.SetAnimation(0, targetItem.SpineAnimName, false).Complete += listener;
        }

        //Owner 在 detach 之前需要 AddComponent<SpaceArrangement>
        //或者替换成 customdepth 的 meshrenderer
        public List<GameObject> ListDetachedSpecialEffectInstantiated = null;
        /// <summary>
        /// For each detach-owner skeleton that has the animation, it copies that object to the main
        /// skeleton's position and links the copy to this unit's controller and current weapon. It
        /// plays the animation on the copy and makes SpaceArrangement update sorting every frame.
        /// One-shot copies are destroyed after the animation's duration. Looping copies last until
        /// the next DoAction or Freeze destroys the list.
        /// </summary>
        private void CreateDetachedSpecialEffect(UnitSpineAnimScriptObjectItem tmp, bool loop)
        {
            if (ListDetachedSpecialEffectInstantiated == null) ListDetachedSpecialEffectInstantiated = new List<GameObject>();
            ListDetachedSpecialEffectInstantiated.Clear();
            foreach (var SpineAnim in ListSpineAnimAssociatedDetachOwner)
            {
                if (SpineAnim == null) continue;
                if (SpineAnim.Skeleton == null) continue;
                if (SpineAnim.Skeleton.Data == null) continue;
                var _spineAnimObj_detach = SpineAnim.Skeleton.Data.FindAnimation(tmp.SpineAnimName);
                if (_spineAnimObj_detach != null)
                {
                    var go = UnityEngine.Object.Instantiate(SpineAnim.gameObject);
                    go.transform.position = this.SpineAnim.gameObject.transform.position;
                    

                    

                    var uc = go.GetComponent<UnitController>();
                    if (uc)
                    {
                        uc.ReferenceUnitController = _uc;
                    }

                    var fw = go.GetComponentInChildren<NorviLor.FakeWeapon>();
                    if(fw)
                    {
                        fw.RealWeapon = _uc.Weapons.CurWeapon();
                    }

                    var _spineAnimComponent_detach_copy = go.GetComponentInChildren<SkeletonAnimation>();
                    _spineAnimComponent_detach_copy.transform.localScale = this.SpineAnim.transform.localScale;
                    _spineAnimComponent_detach_copy.gameObject.SetActive(true);
                    _spineAnimComponent_detach_copy.loop = loop;
                    _spineAnimComponent_detach_copy.timeScale = TimeScale;
                    _spineAnimComponent_detach_copy.AnimationName = null;
                    _spineAnimComponent_detach_copy.AnimationName = tmp.SpineAnimName;
                    SpaceArrangement sa = go.GetComponent<SpaceArrangement>();
                    if (sa == null) sa = go.AddComponent<SpaceArrangement>();
                    sa.UpdateEveryFrame = true;
                    sa.UpdateZ = false;
                    sa.UpdateSortingOrder = true;
                    ListDetachedSpecialEffectInstantiated.Add(go);
                    if (!loop)
                    {
                        UnityEngine.Object.Destroy(go, _spineAnimObj_detach.Duration);
                    }
                }
            }


        }


        public virtual void BeforeSpineAnim(string actionName, string spineAnimationName, UnitOrientation orientation)
        {
            // Subclasses override this to act before the switch. The base version clears the Spine
            // state of the main and associated skeletons.
            this.SpineAnim.ClearState();
            this.ClearAssociatedAnims();
        }

        protected void ClearAssociatedAnims()
        {
            for (var a = 0; a < this.ListSpineAnimAssociated.Count; a++)
            {
                this.ListSpineAnimAssociated[a].ClearState();
            }
        }

        public virtual bool CancelAction()
        {
            this.StopSoundEvent();
            return true;
        }

        
        private void PostSoundEvent(UnitSpineAnimScriptObject config)
        {
            // Posts the config's sound on the main skeleton's object and keeps the returned id in
            // soundId.
            this.soundId = config.Sound.Post(this.SpineAnim.gameObject);
        }

        private void StopSoundEvent()
        {
        }
        public float TimeScale { get; set; }

        protected virtual bool DontScaleAssociatedAnim { get { return false; } }
        public bool IsComplete
        {
            get
            {
                return _IsComplete;
            }
        }
        public virtual void CheckInput(float deltaTime)
        {
        }
     
        /// <summary>
        /// Set when a one-shot starts. It lets OnEnd mark completion when the animation ends or is
        /// interrupted without Complete firing.
        /// </summary>
        protected bool _waitForEnd = false;
        /// <summary>
        /// Snapshot of the track 0 animation taken by InsertAction, holding the animation, its loop
        /// flag and the track time to resume at.
        /// </summary>
        private class PausedAction
        {
            public Spine.Animation Animation;
            public bool Loop;
            public float ResumeTime;
        }
    }
}
