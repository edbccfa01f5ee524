/*
 * Describes a partition layout whose floor plan arrives as text and is turned into a grid of
 * PlacesTemplateManager.PartitionZones values on demand. LoadRawPlan stores the text. The first
 * call to GetPlan parses it through the root template manager's symbol lookup and caches the grid,
 * then returns it enlarged by an integer scale. GetPlanAsReadableString turns a grid back into
 * text with the reverse lookup, one line per row.
 */
using System;

public class PartitionLayout
{
    public int id
    {
        get;set;
    }

    public string name
    {
        get;set;
    }

    public string desc
    {
        get;set;
    }

    public PlacesTemplateManager.PartitionLayouts layoutType // this is a pointer to the derived sub-class's type - helps avoid switch statements etc
    {
        get;set;
    }

    /// <summary>
    /// Holds the text exactly as passed to LoadRawPlan; it is only read when plan is still null.
    /// </summary>
    private string rawPlan
    {
        get;set;
    }

    private PlacesTemplateManager.PartitionZones[,] plan
    {
        get;set;
    }

    /// <summary>
    /// This must be called before the first GetPlan. Once plan has been built, a new raw plan is
    /// stored but never parsed.
    /// </summary>
    public void LoadRawPlan(string rawPlan)
    {
        this.rawPlan = rawPlan;
    }

    private PlacesTemplateManager.PartitionZones[,] ConvertRawPlan(string rawPlan)
    {
        // Rows are split only on "\r\n", and blank lines are dropped. Text using bare "\n"
        // therefore stays as a single row.
        string[] rows = rawPlan.Split(crlf, StringSplitOptions.RemoveEmptyEntries);

        // The grid width comes from the first row. A longer later row throws
        // IndexOutOfRangeException, and a shorter one leaves its trailing cells at the enum's
        // default value.
        plan = new PlacesTemplateManager.PartitionZones[rows.Length, rows[0].Length];

        for (int i = 0; i < rows.Length; i++)
        {
            for (int j = 0; j < rows[i].Length; j++)
            {
                char c = rows[i][j];

                // Each character is looked up as a one-character string. A symbol that is not in
                // the dictionary throws KeyNotFoundException.
                plan[i, j] = Singleton<RootTemplateManager>.Instance.places.PartitionZoneSymbolLookup[c.ToString()];
            }
        }

        return plan;
    }

    /// <summary>
    /// Parses lazily and only once, then caches the result in plan. When scale is 1, the cached
    /// array itself is returned rather than a new one.
    /// </summary>
    public PlacesTemplateManager.PartitionZones[,] GetPlan(int scale = 1)
    {
        if (plan == null)
        {
            plan = ConvertRawPlan(rawPlan);
        }
        return Scale(plan, scale);
    }

    /// <summary>
    /// Reverse of ConvertRawPlan. It maps each zone back to its symbol and ends every row with
    /// AppendLine, so the output line endings follow Environment.NewLine.
    /// </summary>
    public static string GetPlanAsReadableString(PlacesTemplateManager.PartitionZones[,] plan)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        for (int i = 0; i < plan.GetLength(0); i++)
        {
            for (int j = 0; j < plan.GetLength(1); j++)
            {
                sb.Append(Singleton<RootTemplateManager>.Instance.places.PartitionZoneTypeLookup[plan[i, j]].symbol);
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }

    /// <summary>
    /// Repeats each source cell as a scale-by-scale block. A 2x3 plan at scale 2 becomes 4x6, with
    /// cell [i, j] filling rows 2i to 2i+1 and columns 2j to 2j+1.
    /// </summary>
    private PlacesTemplateManager.PartitionZones[,] Scale(PlacesTemplateManager.PartitionZones[,] matrix, int scale, bool restrictWalls = true)
    {
        if (scale == 1)
        {
            return matrix;
        }

        PlacesTemplateManager.PartitionZones wall = PlacesTemplateManager.PartitionZones.WALL;
        PlacesTemplateManager.PartitionZones vacant = PlacesTemplateManager.PartitionZones.VACANT;

        int rows = plan.GetLength(0) * scale;
        int cols = plan.GetLength(1) * scale;
        PlacesTemplateManager.PartitionZones[,] scaledMatrix = new PlacesTemplateManager.PartitionZones[rows, cols];

        for (int i = 0; i < plan.GetLength(0); i++)
        {
            for (int j = 0; j < plan.GetLength(1); j++)
            {
                // this is our tile
                PlacesTemplateManager.PartitionZones p = plan[i, j];

                // paint this tile as a square of the new bigger plan according to scale

                int maxRow = i * scale + scale;
                int maxCol = j * scale + scale;

                for (int row = i * scale; row < maxRow; row++)
                {
                    for (int col = j * scale; col < maxCol; col++)
                    {
                        scaledMatrix[row, col] = p;

                        // With restrictWalls set, wall cells survive only on the outer border of
                        // the scaled grid. For a wall at [0,0] with scale 2, cells (0,0), (0,1)
                        // and (1,0) stay wall and (1,1) becomes vacant.
                        if (restrictWalls && p == wall)
                        {
                            if ((row == 0 || row == rows - 1 || col == 0 || col == cols - 1))
                            {
                                scaledMatrix[row, col] = p;
                            }
                            else
                            {
                                scaledMatrix[row, col] = vacant;
                            }
                        }
                    }
                }
            }
        }

        return scaledMatrix;
    }

    /// <summary>
    /// Separator used by ConvertRawPlan.
    /// </summary>
    static readonly string[] crlf = new[] { "\r\n" };
}
