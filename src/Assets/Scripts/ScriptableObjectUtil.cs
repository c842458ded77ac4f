/*
 * Empty generic ScriptableObject base whose type parameter must itself be a ScriptableObject.
 */
using UnityEngine;

namespace Mivador {
	public class ScriptableObjectUtil<T> : ScriptableObject where T : ScriptableObject {
	}
}
