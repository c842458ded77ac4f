/*
 * Drives the pause menu. Whether the menu counts as shown is read from its CanvasGroup alpha, and
 * that decides background music volume, whether the system UI is active, and event-system focus.
 * Navigation and submit events are forwarded to the system UI. Cancel plays the fade-out and gives
 * control back to the player.
 */
using SCBUtility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SCBUI
{
    [RequireComponent(typeof(Animator), typeof(BgmUtil))]
    public class Home_PauseMenu : MonoBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler
    {
       [SerializeField] UISystem systemUI;
        Animator animator;
        CanvasGroup group;
        [SerializeField] BgmUtil bgmUtil;

        public void OnCancel(UnityEngine.EventSystems.BaseEventData eventData) {
            Cancel();
        }
 
        public void OnMove(AxisEventData eventData) {
            systemUI.HandleMove(eventData.moveDir);
            eventData.Use();
        }
        
        /// <summary>
        /// Alpha above 0.5 counts as shown. When shown, this object takes selection so it receives
        /// move, submit and cancel events; otherwise selection is cleared. The component lookups
        /// are cached here.
        /// </summary>
        public void OnStage() {
            if(!group) group = GetComponent<CanvasGroup>();
            if(!animator) animator = GetComponent<Animator>();
            var show = group.alpha > 0.5f;
            bgmUtil.ToggleVolume(show);
            systemUI.gameObject.SetActive(show);
            EventSystem.current.SetSelectedGameObject(show ? gameObject:null);
		}

        public void OnSubmit(BaseEventData eventData) {
            eventData.Use();
            systemUI.HandleSubmit();
        }

        /// <summary>
        /// The animator is only fetched in OnStage, so Cancel does nothing until OnStage has run
        /// once. Otherwise it re-enables dialog input and player control.
        /// </summary>
        public void Cancel() {
            if(!animator) return;
            animator.SetTrigger("FadeOut");
            UnitUtility.EnableInput(true, "Dialog");
            UnitUtility.EnablePlayer(true);
            AkSoundEngine.PostEvent("Play_UI_ESC", this.gameObject);
        }
    }
}
