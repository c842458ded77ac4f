/*
 * Shows a radial launcher magazine. Each slot is a copy of the circle template holding two Images:
 * Item1 is the segment outline and Item2 its fill. The component listens for MessageCenter
 * messages to build segments, fill them from ammo values, flash one segment, or hide the display.
 * Visibility comes from a countdown timer that Update turns into the CanvasGroup alpha.
 */
using System;
using System.Collections.Generic;
using Mivador;
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI
{
    public class LauncherReloadUI : MonoBehaviour
    {
        [SerializeField] Image circle;

        CanvasGroup    group;
        List<Tuple<Image, Image>> magazine;
        float timer;

        void Awake() {
            group = GetComponent<CanvasGroup>();
            group.alpha = 0;
            circle.gameObject.SetActive(false);
            magazine = new List<Tuple<Image, Image>>();

            Share<MessageCenter>.shared.Register(this, true);
        }

        void OnDestroy() {
            Share<MessageCenter>.shared.UnRegister(this, false);
        }

        /// <summary>
        /// The timer drops by 2 per second while at or above 1 and by 5 per second below 1, and
        /// alpha is the clamped timer. With the default duration of 2, the display stays opaque for
        /// 0.5 s and then fades out over 0.2 s.
        /// </summary>
        void Update() {
            if(timer <= 0) return;
            timer -= Time.deltaTime * (timer < 1f ? 5:2);
            group.alpha = Mathf.Clamp01(timer);
        }

        /// <summary>
        /// Runs to the larger of count and the existing slots. Missing segments are instantiated,
        /// and surplus ones are deactivated but kept for reuse.
        /// </summary>
        void UpdateMagazine(int count) {
            for(int i=0;i<count || i<magazine.Count;++i) {
                if(i >= magazine.Count) {
                    var images = Instantiate(circle, transform).GetComponentsInChildren<Image>(true);
                    magazine.Add(Tuple.Create(images[0], images[1]));
                }
                magazine[i].Item1.gameObject.SetActive(i<count);
            }
            
            // Each segment covers 90% of its share of the circle, leaving a gap. With count 4,
            // each segment is rotated 90° further and filled 0.225.
            var angle = 360f / count;
            for(int i=0;i<count;++i) {
                var item = magazine[i];
                float val = 1f / count * 0.9f;
                item.Item1.fillAmount = val;
                item.Item2.fillAmount = 0;
                item.Item1.transform.localRotation = Quaternion.AngleAxis(angle * i, Vector3.back);
            }
        }
        [OnMessage("SYSTEM_PLAYER_INIT_LAUNCHER")]
        void OnInitLauncher(object w, object a) {
            if(w is int) {
                var count = (int) w;
                UpdateMagazine(count);
            }
        }

        [OnMessage("SYSTEM_PLAYER_RELOAD_LAUNCHER")]
        void OnReload(object w, object a) {
            Show((int) w);
        }

        /// <summary>
        /// Ammo may arrive as a float or an int. A float second argument becomes the display
        /// duration; otherwise Show uses its 2 s default.
        /// </summary>
        [OnMessage("SYSTEM_PLAYER_UPDATE_AMMO")]
        void OnUpdateAmmo(object w, object l) {
            if(w==null) return;
            float? ammo=null;
            if(w is float) {
                float val = (float) w;
                ammo = val;
            } else if(w is int) {
                int val = (int) w;
                ammo = (float) val;
            }
            if(ammo != null) {
                if(l is float) {
                    var lifeline = (float) l;
                    Show((float) ammo, lifeline);
                }
                else Show((float) ammo);
            }
        }

        [OnMessage("SYSTEM_PLAYER_FLASH_AMMO")]
        void OnFlashAmmo(object w, object a) {
            if(w is int) {
                int idx = (int) w;
                if(idx > 0) {
                    var item = magazine[idx-1];
                    var color = item.Item2.color;
                    item.Item2.color = Color.white;
                    var des = LeanTween.value(0,1,0.1f);
                    
                    des.setOnUpdate(val=>{
                        var current = Color.Lerp(Color.white, color, val);
                        item.Item2.color = current;
                    });
                    des.setOnComplete(()=>{
                        item.Item2.color = color;
                    });
                    des.setDelay(0.1f);
                }
            }
        }

        [OnMessage("SYSTEM_PLAYER_CANCEL_RELOAD")]
        void OnCancel(object a, object __) {
            timer = 0;
            group.alpha = 0;
        }

        /// <summary>
        /// cur is fractional ammo. Segments below floor(cur) are filled to their full size, and
        /// later ones are emptied, stopping at the first inactive segment. The segment at
        /// floor(cur) gets the fractional part times its size. Example with four 0.225 segments and
        /// cur 2.5: segments 0 and 1 get 0.225, segment 2 gets 0.1125, segment 3 gets 0.
        /// </summary>
        void Show(float cur, float duration = 2f) {
            timer = duration;
            int i;
            int ii = Mathf.FloorToInt(cur);
            for(i = 0; i < magazine.Count; ++i) {
                if(!magazine[i].Item1.gameObject.activeSelf) break;
                var amount = magazine[i].Item1.fillAmount;
                magazine[i].Item2.fillAmount = i < ii ? amount : 0;
            }

            i = ii;
            if(i >= magazine.Count) return;
            var val = cur - ii;
            val *= magazine[i].Item1.fillAmount;
            magazine[i].Item2.fillAmount = val;
        }
    }
}
