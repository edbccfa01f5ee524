/*
 * Turns a formation layout into world positions around a centre point. A subclass supplies either
 * raw 2D offsets through OnManualInitialisation or named grid slots through OnAutoInitialisation,
 * and a non-null manual result wins. The base constructor calls these virtual methods, so the
 * overrides run before the subclass constructor body and cannot rely on state that body sets.
 * ApplyFormation then scales each stored offset and maps it onto the XY or XZ plane.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Formation
{

    /// <summary>
    /// Built once on first use and shared by every formation.
    /// </summary>
    private static Dictionary<FormationPositions, Vector2> formationPositionDictionary;
    public enum FormationPositions
    {
        FrontLeft,
        FrontCentre,
        FrontRight,
        MiddleLeft,
        MiddleCentre,
        MiddleRight,
        BackLeft,
        BackCentre,
        BackRight
    }

    public enum FormationMatrix
    {
        XY,
        XZ
    }

    private Vector2[] formationPositions;

    public Formation()
    {
        Vector2[] manualPositions = OnManualInitialisation();

        if (manualPositions == null)
        {
            FormationPositions[] resultingPositions = OnAutoInitialisation();
            formationPositions = new Vector2[resultingPositions.Length];

            for (int i = 0, iMax = resultingPositions.Length; i < iMax; ++i)
            {
                FormationPositions item = resultingPositions[i];
                formationPositions[i] = defaultFormationPositions[item];
            }
        }
        else
        {
            // The offsets are copied element by element, so later edits to the returned array
            // don't change this formation.
            formationPositions = new Vector2[manualPositions.Length];

            for (int i = 0, iMax = manualPositions.Length; i < iMax; ++i)
            {
                Vector2 item = manualPositions[i];
                formationPositions[i] = item;
            }
        }
    }

    public abstract FormationPositions[] OnAutoInitialisation();

    public virtual Vector2[] OnManualInitialisation()
    {
        return null;
    }

    /// <summary>
    /// The slots sit on a 3x3 grid with half-unit spacing: x runs from -0.5 on the left to 0.5 on
    /// the right, and y from -0.5 at the front to 0.5 at the back.
    /// </summary>
    private static Dictionary<FormationPositions, Vector2> defaultFormationPositions
    {
        get
        {
            if (formationPositionDictionary == null)
            {
                formationPositionDictionary = new Dictionary<FormationPositions, Vector2>
                {
                    { FormationPositions.FrontLeft, new Vector2(-0.5f, -0.5f) },
                    { FormationPositions.FrontCentre, new Vector2(0.0f, -0.5f) },
                    { FormationPositions.FrontRight, new Vector2(0.5f, -0.5f) },

                    { FormationPositions.MiddleLeft, new Vector2(-0.5f, 0.0f) },
                    { FormationPositions.MiddleCentre, new Vector2(0.0f, 0.0f) },
                    { FormationPositions.MiddleRight, new Vector2(0.5f, 0.0f) },

                    { FormationPositions.BackLeft, new Vector2(-0.5f, 0.5f) },
                    { FormationPositions.BackCentre, new Vector2(0.0f, 0.5f) },
                    { FormationPositions.BackRight, new Vector2(0.5f, 0.5f) }
                };
            }

            return formationPositionDictionary;
        }
    }

    /// <summary>
    /// Each offset is multiplied by increment times scale. With XZ the offset's y moves along world
    /// z and height stays fixed: centre (10,0,10), scale 2, increment 1 and FrontLeft (-0.5,-0.5)
    /// give (9,0,9). With XY the offset's y moves along world y and z stays fixed.
    /// </summary>
    public List<Vector3> ApplyFormation(Vector3 position, float scale, float increment, FormationMatrix matrix = FormationMatrix.XZ)
    {
        List<Vector3> returnList = new List<Vector3>();

        foreach (Vector2 item in formationPositions)
        {
            float x = position.x + (item.x * increment * scale);
            float y = position.y + (item.y * increment * scale);
            float z = position.z;

            if (matrix == FormationMatrix.XZ)
            {
                y = position.y;
                z = position.z + (item.y * increment * scale);
            }


            returnList.Add(new Vector3(x, y, z));
        }

        return returnList;
    }

}

public class DefaultFormation : Formation
{
    /// <summary>
    /// The centre comes first, then the four corners, and ApplyFormation returns its positions in
    /// this order.
    /// </summary>
    public override FormationPositions[] OnAutoInitialisation()
    {
        return new FormationPositions[]
        {
            FormationPositions.MiddleCentre,
            FormationPositions.FrontLeft,
            FormationPositions.FrontRight,
            FormationPositions.BackLeft,
            FormationPositions.BackRight
        };
    }
}
