/*
 * Turns AreaRestrictionObject on when a Player-tagged collider touches this trigger, and off once
 * the player moves away. Leaving is detected in Update, not OnTriggerExit2D. The player counts as
 * away when its center is farther from the box center than half the box size plus the player's
 * circle radius on either axis.
 */
using UnityEngine;
public class CameraRestrictionTrigger : MonoBehaviour {
    [SerializeField] private GameObject AreaRestrictionObject;
	[SerializeField] public BoxCollider2D Collider;
	[SerializeField]private Transform t_player;
	[SerializeField]private float radius_player_collider;
    private bool PlayerIsNear;
	private void StartRestriction(Collider2D collision){
		if(collision.tag == "Player"){
			AreaRestrictionObject.SetActive(true);
			PlayerIsNear = true;
			t_player = collision.transform;
			// The player's collider is read as a CircleCollider2D to get its radius.
			radius_player_collider = (collision as CircleCollider2D).radius;
		}
	}
	private void StopRestriction(){
		AreaRestrictionObject.SetActive(false);
	}
    private void OnTriggerEnter2D(Collider2D collision)
    {
		StartRestriction(collision);
    }
	private void OnTriggerStay2D(Collider2D collision) {
		if(collision.tag == "Player" && !PlayerIsNear){
			// Restarts the restriction if the player still overlaps after Update switched it off,
			// using the same box-plus-radius test.
			float distance_x = Mathf.Abs(transform.position.x+Collider.offset.x-t_player.position.x);
			float distance_y = Mathf.Abs(transform.position.y+Collider.offset.y-t_player.position.y);
			if(distance_x<Collider.size.x*0.5f+radius_player_collider&&distance_y<Collider.size.y*0.5f+radius_player_collider){
				StartRestriction(collision);
			}
		}
	}
	private void OnTriggerExit2D(Collider2D collision) {
	}
	private void Update() {
		if(PlayerIsNear){
			float distance_x = Mathf.Abs(transform.position.x+Collider.offset.x-t_player.position.x);
			float distance_y = Mathf.Abs(transform.position.y+Collider.offset.y-t_player.position.y);
			// Example: a box width of 4 and a radius of 0.5 put the x threshold at 2.5 units from
			// the center.
			if(distance_x>Collider.size.x*0.5f+radius_player_collider||distance_y>Collider.size.y*0.5f+radius_player_collider){
				StopRestriction();
				PlayerIsNear = false;
			}
		}
	}
}
