/*
 * Converts between types with a checked expression-tree cast, compiled once per source and target
 * pair and cached in a nested generic static class.
 */
using System;
using System.Linq.Expressions;
public static class Cast<T>
{
    public static T From<S>(S s)
    {
        return Cache<S>.caster(s);
    }

    static class Cache<S>
    {
        public static readonly Func<S, T> caster = Get();
        const string param = "";
        static Func<S, T> Get()
        {
            var p = Expression.Parameter(typeof(S), param);
            // Numeric overflow throws OverflowException when the cast runs.
            var c = Expression.ConvertChecked(p, typeof(T));
            return Expression.Lambda<Func<S, T>>(c, p).Compile();
        }
    }
}
