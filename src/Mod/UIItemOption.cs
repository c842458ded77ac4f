/*
 * An abstract base for item entries in a UI list. It holds the text fields, sets an icon at native
 * size with its aspect preserved, and reports its height from the RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;


namespace SeldaVan
{
public abstract class UIItemOption : MonoBehaviour
{
      [SerializeField] protected Image icon;
      
      public long Id { get; set; }
      public string Name { get; set; }
      public string Desc { get; set; }
      
      public string Story { get; set; }

    
    /// <summary>
    /// Absolute value, so a negative sizeDelta.y still yields a positive height.
    /// </summary>
    public float Height => Mathf.Abs(GetComponent<RectTransform>().sizeDelta.y);

    
    public void SetIcon(Sprite sprite)
    {
        icon.sprite = sprite;
        icon.preserveAspect = true;
        icon.SetNativeSize();
    }
  

 
}
}
