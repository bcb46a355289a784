// Stand-in for the host compiler, which is not to be had here: only the members that the macros,
// their impls and the example call. Loading macros, parsing and typing are the host's, not rebuilt.
using System.Collections.Generic;
using Nemerle.Builtins;
using Nemerle.Compiler.Parsetree;
using Nemerle.Core;

namespace Nemerle.Compiler
{
  public interface IMacro
  {
    list<SyntaxElement> CallTransform(list<PExpr> trans_p);
    PExpr Run(Typer typer, list<SyntaxElement> parms);
    Tuple<GrammarElement, Function<list<SyntaxElement>, list<SyntaxElement>>> SyntaxExtension();
  }

  public sealed class Location
  {
    private static readonly List<string> files = new List<string>();
    public static readonly Location Default = new Location(0, 0, 0);
    public readonly int file, line, column;

    public Location(int file, int line, int column) { this.file = file; this.line = line; this.column = column; }

    public static int GetFileIndex(string name)
    {
      if (!files.Contains(name))
        files.Add(name);
      return files.IndexOf(name);
    }
  }

  public static class Message
  {
    /// <summary>
    /// This stub ignores the location argument, unlike the host compiler's Message.Error, which
    /// puts the source position ahead of the message.
    /// </summary>
    public static void Error(Location location, string message)
    {
      System.Console.Error.WriteLine("error: " + message);
    }
  }

  public sealed class Recovery : System.Exception
  {
  }

  public sealed class Typer
  {
    // The classes defined while typing, as the host shows them.
    public readonly List<string> classes = new List<string>();

    public string DefineClass(list<string> fields)
    {
      string name = "_N_AnonymousObject" + classes.Count;
      classes.Add("class " + name + " { " + fields.ToString("; ") + " }");
      return name;
    }
  }

  public abstract class GrammarElement
  {
    public readonly GrammarElement next;

    protected GrammarElement(GrammarElement next) { this.next = next; }

    public sealed class Keyword : GrammarElement
    {
      public readonly string name;

      public Keyword(GrammarElement next, string name) : base(next) { this.name = name; }
    }

    public sealed class Expression : GrammarElement
    {
      public Expression(GrammarElement next) : base(next) { }
    }
  }
}

namespace Nemerle.Compiler.Parsetree
{
  public abstract class SyntaxElement
  {
    public sealed class Expression : SyntaxElement
    {
      public readonly PExpr body;

      public Expression(PExpr body) { this.body = body; }

      public override string ToString() { return body.ToString(); }
    }
  }

  // Each node prints as its source text.
  public abstract class PExpr
  {
    public sealed class Ref : PExpr
    {
      public readonly string name;

      public Ref(string name) { this.name = name; }

      public override string ToString() { return name; }
    }

    public sealed class Member : PExpr
    {
      public readonly PExpr obj;
      public readonly string name;

      public Member(PExpr obj, string name) { this.obj = obj; this.name = name; }

      public override string ToString() { return obj + "." + name; }
    }

    public sealed class Call : PExpr
    {
      public readonly PExpr func;
      public readonly list<PExpr> parms;

      public Call(PExpr func, list<PExpr> parms) { this.func = func; this.parms = parms; }

      public override string ToString() { return func + "(" + parms.ToString(", ") + ")"; }
    }

    public sealed class Assign : PExpr
    {
      public readonly PExpr target;
      public readonly PExpr source;

      public Assign(PExpr target, PExpr source) { this.target = target; this.source = source; }

      public override string ToString() { return target + " = " + source; }
    }

    public sealed class Define : PExpr
    {
      public readonly PExpr pattern;
      public readonly PExpr val;

      public Define(PExpr pattern, PExpr val) { this.pattern = pattern; this.val = val; }

      public override string ToString() { return "def " + pattern + " = " + val; }
    }

    public sealed class Sequence : PExpr
    {
      public readonly list<PExpr> body;

      public Sequence(list<PExpr> body) { this.body = body; }

      public override string ToString() { return "{ " + body.ToString("; ") + " }"; }
    }
  }
}
