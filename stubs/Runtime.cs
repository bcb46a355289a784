// Stand-in for the host compiler's runtime library, which is not to be had here: only the members
// that the macros, their impls and the example call.
using System;
using Nemerle.Core;

namespace Nemerle
{
  public sealed class MacroUsageAttribute : Attribute
  {
    public bool Inherited;
  }
}

namespace Nemerle.Core
{
  public abstract class list<T>
  {
    public sealed class Cons : list<T>
    {
      public readonly T hd;
      public readonly list<T> tl;

      public Cons(T hd, list<T> tl) { this.hd = hd; this.tl = tl; }
    }

    public sealed class Nil : list<T>
    {
      public static readonly Nil _N_constant_object = new Nil();

      private Nil() { }
    }

    public int Length
    {
      get
      {
        int length = 0;
        for (Cons cons = this as Cons; cons != null; cons = cons.tl as Cons)
          length++;
        return length;
      }
    }

    public string ToString(string separator)
    {
      string text = "";
      for (Cons cons = this as Cons; cons != null; cons = cons.tl as Cons)
        text += (cons == this ? "" : separator) + cons.hd;
      return text;
    }
  }

  public sealed class MatchFailureException : Exception
  {
  }
}

namespace Nemerle.Collections
{
  public static class NList
  {
    public static list<T> Rev<T>(list<T> items)
    {
      list<T> result = list<T>.Nil._N_constant_object;
      for (var cons = items as list<T>.Cons; cons != null; cons = cons.tl as list<T>.Cons)
        result = new list<T>.Cons(cons.hd, result);
      return result;
    }
  }
}

namespace Nemerle.Builtins
{
  public sealed class Tuple<A, B>
  {
    public readonly A field0;
    public readonly B field1;

    public Tuple(A field0, B field1) { this.field0 = field0; this.field1 = field1; }
  }

  public abstract class Function<A, R>
  {
    public abstract R apply(A arg);
  }
}

namespace Nemerle.Utility
{
  public sealed class Identity<A, R> : Nemerle.Builtins.Function<A, R>
  {
    public override R apply(A arg) { return (R)(object)arg; }
  }
}
