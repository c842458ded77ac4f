/*
 * Runs a souvenir choice: ShowSouvenirs builds the menu and keeps the dialog, then SelectSouvenir,
 * called afterwards, spawns the prefab matching the chosen index after a short animation.
 */
using System.Collections;
using Fungus;
using UnityEngine;

namespace ProceduralDungeon {
public class SylariaStudio : MonoBehaviour {
    [SerializeField]
    private GameObject[] prefabs;
    [SerializeField]
    private Transform developer;
    [SerializeField]
    private Transform spawnPoint;

    private MenuDialog dialog;

    public void ShowSouvenirs(Flowchart flowchart, string block) {
        var failedBlock = flowchart.FindBlock(block);
        // A missing block ends the conversation through the "End" block instead of showing the
        // menu.
        if (!failedBlock) {
            flowchart.ExecuteBlock("End");
            return;
        }

        var words = new [] {"怡情", "伤身", "灰飞烟没"};
        dialog = MenuDialog.GetMenuDialog();
        dialog.Clear();
        foreach (var word in words) {
            dialog.AddOption(word, true, false, failedBlock);
        }
            
        var backBlock = flowchart.FindBlock("End");
        dialog.AddOption("别介，咱消受不起", true, false, backBlock);
        dialog.gameObject.SetActive(true);

        dialog.SelectFirstActiveOption();
    }

    public void SelectSouvenir() {
        if (!dialog) {
            return;
        }
        // Clamp keeps the index within prefabs; with an empty array it gives -1, which the check
        // below rejects.
        var index = Mathf.Clamp(dialog.LastSelected, 0, prefabs.Length - 1);
        if (index >= 0 && index < prefabs.Length) {
            StartCoroutine(CoSpawn(index));
        }
    }

    IEnumerator CoSpawn(int index) {
        yield return new WaitForSeconds(0.5f);
        var scale = developer.localScale;
        // Flips the developer horizontally; the second negation restores the captured scale.
        scale.x *= -1;
        developer.localScale = scale;
        yield return new WaitForSeconds(0.5f);

        var obj = Instantiate(prefabs[index]);
        SpawnItem.ThrowOut(obj, transform, spawnPoint, false);
        yield return new WaitForSeconds(0.5f);
        // Clears the spawned object's parent after the throw.
        obj.transform.parent = null;
        scale.x *= -1;
        developer.localScale = scale;
    }
}
}
