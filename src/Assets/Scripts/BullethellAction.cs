using UnityEngine;

namespace Mivador
{
	/// <summary>
	/// Component with empty Start and Update; it does nothing per frame.
	/// </summary>
	public class BullethellAction : MonoBehaviour
	{
		// Use this for initialization
		void Start ()
		{
		
		}
	
		// Update is called once per frame
		void Update ()
		{
		
		}
	}
}
