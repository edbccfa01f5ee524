/*
 * Reflection helpers: setting a non-public instance field, checking whether a type appears among
 * another type's base classes, finding an instance method up the inheritance chain, locating and
 * caching the loaded game assembly, and binding a non-public method as a coroutine-producing
 * delegate. TypeComparer supplies Type equality for hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class ReflectionUtilities
{
    private static Assembly gameAssembly;

    /// <summary>
    /// Equality is Type's == operator, with hashing from the Type itself.
    /// </summary>
    public struct TypeComparer : IEqualityComparer<Type>
    {
        public static readonly TypeComparer Comparer = new TypeComparer();

        bool IEqualityComparer<Type>.Equals(Type x, Type y)
        {
            return x == y;
        }

        int IEqualityComparer<Type>.GetHashCode(Type obj)
        {
            return obj.GetHashCode();
        }
    }

    public static void SetPrivateFieldOnObject(object target, string fieldName, object value, bool getFromBaseType)
    {
        // With getFromBaseType, only the direct base type is searched; if no field matches,
        // GetField returns null and the SetValue call throws.
        var mi = (getFromBaseType) ? target.GetType().BaseType : target.GetType();
        mi.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Only base types are compared, so a type equal to typeToFind but not derived from it returns
    /// false.
    /// </summary>
    public static bool ContainsType(System.Type type, System.Type typeToFind)
    {
        var tmpType = type;

        while (true)
        {
            if (tmpType.BaseType == typeToFind)
                return true;

            if (tmpType.BaseType == null)
                break;

            tmpType = tmpType.BaseType;
        }

        return false;
    }

    public static MethodInfo FindMethod(Type type, string methodName)
    {
        var tmpType = type;

        while (true)
        {
            // GetMethod does not return private methods declared on base types, hence the walk
            // upward; the match nearest to type wins.
            var method = tmpType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (method != null)
                return method;

            if (tmpType.BaseType == null)
                break;

            tmpType = tmpType.BaseType;
        }

        return null;
    }

    public static Assembly GetGameAssembly()
    {
        if (gameAssembly == null)
        {
            // The trailing comma matches only the assembly named exactly Assembly-CSharp, not
            // names such as Assembly-CSharp-firstpass; if none is loaded, the field stays null and
            // the search repeats on the next call.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.FullName.StartsWith("Assembly-CSharp,")).ToList();

            if (assemblies.Count > 0)
                gameAssembly = assemblies[0];
        }

        return gameAssembly;
    }

    // https://stackoverflow.com/a/19708364
    public static Func<System.Collections.IEnumerator> GetCoroutineWithReflection<T>(T obj, string name)
    {
        // The lookup uses the static type T, not obj's runtime type, and finds only non-public
        // instance methods; the delegate is bound to obj.
        var method = typeof(T).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);

        if (method != null)
            return (Func<System.Collections.IEnumerator>)Delegate.CreateDelegate(typeof(Func<System.Collections.IEnumerator>), obj, method.Name);

        return null;
    }
}
