using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the scene named by scene as soon as its animator state is entered.
/// </summary>
public class DreamEnd : StateMachineBehaviour
{
    [SerializeField] string scene;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SceneManager.LoadScene(scene);
    }
}
