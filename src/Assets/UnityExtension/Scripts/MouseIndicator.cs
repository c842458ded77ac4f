/*
 * Each frame, points an arrow from the screen centre toward the mouse, and hides it while a
 * joystick is in use.
 */
using UnityEngine;
using SCBInput;


namespace SeldaVan
{
    public class MouseIndicator : MonoBehaviour
    {
        [SerializeField]
        private Transform arrow;

        private Vector2 center = new Vector2(0.5f, 0.5f);

        void LateUpdate()
        {
            bool show = InputMgr.shared.JoystickInUse == false;
            arrow.gameObject.SetActive(show);

            if(show && Camera.main)
            {
                // Works in viewport coordinates, so the centre is (0.5, 0.5). Without a main
                // camera the arrow stays visible but is not rotated.
                Vector2 p = Camera.main.ScreenToViewportPoint(Input.mousePosition);
                Vector2 delta = p - center;

                Quaternion rot = Quaternion.FromToRotation(Vector2.right, delta);
                arrow.localRotation = rot;
            }
        }
    }
}
