/*
 * Supplies minimap colors from a serialized palette, with fixed fallbacks when the palette is too
 * short for a role.
 */
using UnityEngine;

public class MapPalette : MonoBehaviour
{
    // 0 for base, 1 for current, 2 for selected.
    [SerializeField]
    private Color[] colors;

    /// <summary>
    /// Static, so every palette shares one cycling position; Awake sets it to a random start.
    /// </summary>
    private static int index;

    private void Awake()
    {
        index = Random.Range(0, colors.Length);
    }

    public Color GetNext()
    {
        var color = new Color(Random.value, Random.value, Random.value);
        
        // Cycles through colors: with three colors and index 2, it returns colors[2] and wraps
        // index to 0. An empty palette gives a random color.
        if (colors.Length > 0)
        {
            color = this.colors[index % this.colors.Length];
            index = (index + 1) % this.colors.Length;
        }

        return color;
    }

    public Color Normal
    {
        get
        {
            if (colors.Length == 0)
            {
                return Color.gray;
            }
            return colors[0];
        }
    }

    public Color Current
    {
        get
        {
            if (colors.Length <= 1)
            {
                return Color.blue;
            }
            return colors[1];
        }
    }

    public Color Selected
    {
        get
        {
            if (colors.Length <= 2)
            {
                return Color.white;
            }
            return colors[2];
        }
    }
}
