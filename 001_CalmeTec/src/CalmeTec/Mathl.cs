using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{

public static class Mathl 
{
    public static int WrappingMod( int x, int m )
    {
        // The result lies in [0, m) for positive m; for example, WrappingMod(-1, 5) is 4. m must
        // not be zero.
        return (x % m + m) % m;
    }

    public static System.Collections.Generic.IEnumerable<float> DividedEvenly( float len, float interval, bool returnNormalized = false )
    {
        // Lazily yields sectionCount + 1 points, including both ends. len 10 with interval 3
        // rounds to 3 sections: 0, 3.33, 6.67, 10. There is always at least one section, so len 0
        // still yields 0 twice.
        int sectionCount = Mathf.RoundToInt( len / interval );
        sectionCount = Mathf.Max( 1, sectionCount );

        for (int i = 0; i <= sectionCount; i++)
        {
            float t = (float)i / sectionCount;
            yield return t * (returnNormalized ? 1f : len);
        }
    }      

    /// <summary>
    /// Mathf.Round sends halves to the even integer. 7.3 with increment 0.5 gives 7.5, but 0.25
    /// with 0.5 gives 0.
    /// </summary>
    public static float RoundToPrecision( this float value, float increment ) =>
        Mathf.Round( value / increment ) * increment;
}

public static class RectExtensions
{
    public static bool IntersectRay( this Rect value, Ray2D ray, out float distance )
    {
        // A zero direction component gives an infinite inverse rather than an exception, since
        // this is float division.
        Vector2 inverseRayDir = new Vector2( 1 / ray.direction.x, 1 / ray.direction.y );

        float tx1;
        float tx2;
        // The bounds are swapped for a negative direction so that tx1 is the entry and tx2 the
        // exit.
        if (inverseRayDir.x > 0)
        {
            tx1 = (value.xMin - ray.origin.x) * inverseRayDir.x;
            tx2 = (value.xMax - ray.origin.x) * inverseRayDir.x;
        }
        else
        {
            tx1 = (value.xMax - ray.origin.x) * inverseRayDir.x;
            tx2 = (value.xMin - ray.origin.x) * inverseRayDir.x;
        }

        float ty1;
        float ty2;
        if (inverseRayDir.y > 0)
        {
            ty1 = (value.yMin - ray.origin.y) * inverseRayDir.y;
            ty2 = (value.yMax - ray.origin.y) * inverseRayDir.y;
        }
        else
        {
            ty1 = (value.yMax - ray.origin.y) * inverseRayDir.y;
            ty2 = (value.yMin - ray.origin.y) * inverseRayDir.y;
        }

        if (value.Contains( ray.origin ))
        {
            distance = Mathf.Min( tx2, ty2 ) * ray.direction.magnitude; // when we want to allow points inside, this is the distance to the last point along the ray, which makes a little more sense
            return true;
        }

        // Entering one slab after leaving the other means the ray misses the rect, and so does an
        // exit behind the origin.
        if (ty1 > tx2 || tx1 > ty2 || tx2 < 0 || ty2 < 0)
        {
            distance = -1;
            return false;
        }

        // t is measured in units of ray.direction, so multiplying by its length gives the world
        // distance.
        if (tx1 < 0)
            distance = ty1 * ray.direction.magnitude;
        else if (ty1 < 0)
            distance = tx1 * ray.direction.magnitude;
        else
            distance = Mathf.Max( tx1, ty1 ) * ray.direction.magnitude;

        return true;
    }
}

public static class SceneExtensions
{
    public static T GetComponentInRootGameObjects<T>( this UnityEngine.SceneManagement.Scene value ) where T : Component
    {
        // Only root objects are searched, not their children. Returns the first match in root
        // order, or null if there is none.
        foreach (GameObject obj in value.GetRootGameObjects())
        {
            T theT = obj.GetComponent<T>();
            if (theT != null)
            {
                return theT;
            }
        }

        return null;
    }

    public static IEnumerable<T> GetComponentsInRootGameObjects<T>( this UnityEngine.SceneManagement.Scene value ) where T : Component
    {
        // Lazy; the root objects are fetched only when enumeration starts.
        foreach (GameObject obj in value.GetRootGameObjects())
        {
            foreach (T theT in obj.GetComponents<T>())
            {
                yield return theT;
            }
        }
    }
}

public static class stringExtensions
{
    public static string Scramble( this string value, string codeword )
    {
        // codeword must not be empty, or i % codeword.Length divides by zero. Scrambling again
        // with the same codeword restores input that contains no \0 characters.
        System.Text.StringBuilder scrambled = new System.Text.StringBuilder( "", value.Length );
        for (int i = 0; i < value.Length; i++)
        {
            int charXOR = ( value[ i ] ^ codeword[ i % codeword.Length ] );
            // Special case: can't produce \0 characters. So if the codeword character is the same
            // as the source, just use the source character.
            if (charXOR == 0)
                charXOR = value[ i ];
            scrambled.Append( (char)charXOR );
        }

        return scrambled.ToString();
    }
}

public static class Vector2Extensions
{  
    /// <summary>
    /// This is a ref extension, so it changes the caller's variable. It needs a variable or field,
    /// not a property.
    /// </summary>
    public static void Clamp( this ref Vector2 vector, Vector2 min, Vector2 max )
    {
        vector.x = Mathf.Clamp( vector.x, min.x, max.x );
        vector.y = Mathf.Clamp( vector.y, min.y, max.y );
    }

    /// <summary>
    /// Top-down y becomes world z at height 0. ToTopDownSpace drops the height, so a round trip
    /// loses y.
    /// </summary>
    public static Vector3 FromTopDownToWorldSpace( this Vector2 value ) =>
        new Vector3( value.x, 0f, value.y );

    public static Vector3Int FromTopDownToWorldSpace( this Vector2Int value ) =>
        new Vector3Int( value.x, 0, value.y );

    /// <summary>
    /// A quarter turn seen from above, changing the caller's variable: down becomes left, left
    /// becomes up, up becomes right and right becomes down.
    /// </summary>
    public static void RotateClockwise( this ref Vector2Int value ) =>
        value = new Vector2Int( value.y, -value.x );

    /// <summary>
    /// The reverse of RotateClockwise: down becomes right, right becomes up.
    /// </summary>
    public static void RotateCounterClockwise( this ref Vector2Int value ) =>
        value = new Vector2Int( -value.y, value.x );

    /// <summary>
    /// "Up", "Down", "Left", "Right" or "Zero"; other vectors give their components, e.g. "1,1".
    /// </summary>
    public static string DirectionName( this Vector2Int value )
    {
        if (value == Vector2Int.up) return "Up";
        if (value == Vector2Int.down) return "Down";
        if (value == Vector2Int.left) return "Left";
        if (value == Vector2Int.right) return "Right";
        if (value == Vector2Int.zero) return "Zero";
        return value.x + "," + value.y;
    }
}

public static class Vector3Extensions
{  
    public static Vector2 ToTopDownSpace( this Vector3 value ) =>
        new Vector2( value.x, value.z );

    public static Vector2Int ToTopDownSpace( this Vector3Int value ) =>
        new Vector2Int( value.x, value.z );
}

public static class BoundsIntExtensions
{
    /// <summary>
    /// Grows the caller's box to hold the point on its max face, as the inclusive grid queries
    /// count it. From a zero-size box at a, the result spans a to the point.
    /// </summary>
    public static void Encapsulate( this ref BoundsInt bounds, Vector3Int point ) =>
        bounds.SetMinMax( Vector3Int.Min( bounds.min, point ), Vector3Int.Max( bounds.max, point ) );

    public static void Encapsulate( this ref BoundsInt bounds, BoundsInt other ) =>
        bounds.SetMinMax( Vector3Int.Min( bounds.min, other.min ), Vector3Int.Max( bounds.max, other.max ) );

    /// <summary>
    /// The overlap of the two boxes. Boxes that only touch give a zero size on that axis, and
    /// boxes apart give zero size too, never a negative one.
    /// </summary>
    public static BoundsInt GetIntersection( this BoundsInt a, BoundsInt b )
    {
        Vector3Int min = Vector3Int.Max( a.min, b.min );
        return new BoundsInt( min, Vector3Int.Max( Vector3Int.Min( a.max, b.max ) - min, Vector3Int.zero ) );
    }
}

}
