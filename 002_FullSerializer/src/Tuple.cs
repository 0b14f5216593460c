/*
 * Small tuple types for two or three values. Their constructors are internal, so code outside the
 * assembly creates them through Tuple.New. The two-value form can be changed after creation with
 * SetItem1 and SetItem2; the three-value form cannot.
 */
using System;
using UnityEngine;

public class Tuple<T1, T2>{
    public T1 Item1 { get; private set; }
    public T2 Item2 { get; private set; }

    internal Tuple(T1 first, T2 second){
        Item1 = first;
        Item2 = second;
    }

    public void SetItem1(T1 item1){
        Item1 = item1;
    }

    public void SetItem2(T2 item2){
        Item2 = item2;
    }
}

public class Tuple<T1, T2, T3>{
    public T1 Item1 { get; private set; }
    public T2 Item2 { get; private set; }
    public T3 Item3 { get; private set; }

    internal Tuple(T1 first, T2 second, T3 third){
        Item1 = first;
        Item2 = second;
        Item3 = third;
    }
}

public static class Tuple{
    /// <summary>
    /// The type arguments are inferred from the arguments, so Tuple.New("--", 0d) gives a
    /// Tuple&lt;string,double&gt;.
    /// </summary>
    public static Tuple<T1, T2> New<T1, T2>(T1 first, T2 second){
        var tuple = new Tuple<T1, T2>(first, second);
        return tuple;
    }

    public static Tuple<T1, T2, T3> New<T1, T2, T3>(T1 first, T2 second, T3 third){
        var tuple = new Tuple<T1, T2, T3>(first, second, third);
        return tuple;
    }
}
