using UnityEngine;

public class TestPolygon : MonoBehaviour
{
    private int i;
    private PolygonCollider2D polygon;
    // Start is called before the first frame update
    void Start()
    {
        polygon = GetComponent<PolygonCollider2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Diamond with corners one world unit from the click.
            Vector2[] pos = { mousePos + Vector2.left, mousePos + Vector2.up, mousePos +Vector2.right, mousePos + Vector2.down };

            // Each click grows pathCount by one and fills only the new last path, keeping earlier
            // diamonds.
            polygon.pathCount = ++i;

            polygon.SetPath(i-1, pos);
        }

    }
}
