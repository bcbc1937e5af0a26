using TickShared;
using UnityEngine;

/// <summary>
/// This class defines a way of layout items in a fixed-size grid format. This class will
/// attempt to fit as many items as possible on a single "page" (a rectangle of size containerSize).
/// The space around the list items will be abstracted into spacing between each element, for simple
/// layouts of items without a need for much positioning outside managing the desired size of the element
/// and the container size.
///
/// This class does not actually manage lists of elements. It simply provides coordinate positions given
/// an element size and a container size, as well as a unique id.
/// </summary>
public class GridLayout
{
    /// <summary>
    /// The minimum number of pixels allowed between columns.
    /// </summary>
    private const float kMinimumGridSpacing = 7f;

    /// <summary>
    /// All values below are derived from the container size and the item size, and are recomputed
    /// only when the container size changes.
    /// </summary>
    private Vector2 itemSize;
    private Vector2 gridSpacing;
    private Vector2i gridSize;
    private int maxItemsInGrid;
    private Rect gridRect;
    private Vector2 _containerSize;

    public GridLayout(Vector2 containerSize, Vector2 inItemSize)
    {
        itemSize = inItemSize;
        UpdateContainerSize(containerSize);
    }

    public int MaxItemsInGrid
    {
        get { return maxItemsInGrid; }
    }

    public Vector2i GridSize
    {
        get { return gridSize; }
    }

    public Rect GridRect
    {
        get { return gridRect; }
    }

    public bool UpdateContainerSize(Vector2 containerSize)
    {
        if (_containerSize != containerSize)
        {
            _containerSize = containerSize;

            // The first estimate is the number of whole items that fit with no spacing. For
            // example, 300 / 64 gives 4 columns.
            gridSize = Vector2iUtility.FloorToInt(new Vector2(containerSize.x / itemSize.x, containerSize.y / itemSize.y));

            // Calculate endcap horizontal padding.
            float gridSpacingX = gridSize.X <= 1 ? 0.0f : Mathf.Round((containerSize.x - (gridSize.X * itemSize.x)) / (gridSize.X - 1));
            // Drops columns until the gap between columns is at least the minimum. For example, 4
            // columns of 64 in 300 leave 44 / 3, which rounds to 15, so 4 columns stay. A single
            // column always gets zero spacing.
            while (gridSize.X > 1 && gridSpacingX < kMinimumGridSpacing)
            {
                // too narrow! reduce the number of columns in the grid.
                gridSize.X--;
                gridSpacingX = gridSize.X <= 1 ? 0.0f : Mathf.Round((containerSize.x - (gridSize.X * itemSize.x)) / (gridSize.X - 1));
            }

            maxItemsInGrid = gridSize.X * gridSize.Y;

            // No endcap vertical padding.
            float gridSpacingY = Mathf.Round((containerSize.y - (gridSize.Y * itemSize.y)) / (gridSize.Y + 1));

            gridSpacing = new Vector2(gridSpacingX, gridSpacingY);
            // The rect is centred horizontally on x = 0 and is inset vertically by one gap at the
            // top and at the bottom.
            gridRect = new Rect(-(0.5f * containerSize.x), gridSpacing.y, containerSize.x, containerSize.y - (2 * gridSpacing.y));

            // Returns true only when the size really changed, so callers know they need to
            // reposition items.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Items fill row by row. Row 0 is placed at the highest y, so the list reads from the top
    /// down.
    /// </summary>
    public Vector3 CalculateLayoutPosition(int index)
    {
        // index == x + y * gridSize.x, fill out x and y
        Vector2i gridIndex = new Vector2i(index % gridSize.X, index / gridSize.X);

        // start at the top-left corner, and work our way down and to the right
        Vector2 pos = new Vector2(gridRect.x + (0.5f * itemSize.x), gridRect.y + (0.5f * itemSize.y));
        pos += new Vector2((itemSize.x + gridSpacing.x) * gridIndex.X, (itemSize.y + gridSpacing.y) * (gridSize.Y - 1 - gridIndex.Y));

        // Round these values to the nearest integer to reduce sub-pixel artifacts in UI positions.
        // Sub-pixel artifacts appear due to the fact that e.g. (1/3) * 100 = 33.33333.  The decimal part
        // makes things look blurry.
        pos.x = Mathf.Round(pos.x);
        pos.y = Mathf.Round(pos.y);

        return pos;
    }
}
