/*
 * On Awake, passes the text of each assigned TextAsset to BulletHellManager.shared.AddBulletHell.
 * It skips null entries and swallows any exception so the remaining assets still load, then
 * removes itself.
 */
using Mivador;
using UnityEngine;
[AddComponentMenu("SylaRia/BulletHell PreLoader(弹幕预加载)")]
public class MivadorBulletHellPreLoader : MonoBehaviour
{
	public TextAsset[] TheBulletHellTextArray;
	private void Awake()
	{
		if(TheBulletHellTextArray != null)
		{
			foreach (TextAsset t in TheBulletHellTextArray)
            {
            	if (t == null)
            	{
            		continue;
            	}
            	try
            	{
            		BulletHellManager.shared.AddBulletHell(t.text);
            	}
            	catch {}
			}
		}
		TheBulletHellTextArray = null;
		Destroy(this);
	}
}
