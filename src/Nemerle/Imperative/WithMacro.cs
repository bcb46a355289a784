using Nemerle;
using Nemerle.Builtins;
using Nemerle.Collections;
using Nemerle.Compiler;
using Nemerle.Compiler.Parsetree;
using Nemerle.Core;
using Nemerle.Utility;

namespace Nemerle.Imperative
{
  public sealed class withMacro : IMacro
  {
    private static MacroUsageAttribute my_usage;
    private static readonly list<string> keywords;

    public withMacro()
    {
    }

    static withMacro()
    {
      // The last MacroUsageAttribute found wins; with none, Usage stays null and IsInherited is
      // false.
      object[] attributes = typeof(withMacro).GetCustomAttributes(false);
      for (int i = 0; i < attributes.Length; i++)
      {
        MacroUsageAttribute usage = attributes[i] as MacroUsageAttribute;
        if (usage != null)
          my_usage = usage;
      }
      keywords = list<string>.Nil._N_constant_object;
    }

    public Location Location
    {
      get { return new Location(Location.GetFileIndex("WithMacro.n"), 16, 3); }
    }

    public bool IsInherited
    {
      get { return my_usage != null && my_usage.Inherited; }
    }

    public list<string> Keywords
    {
      get { return keywords; }
    }

    public MacroUsageAttribute Usage
    {
      get { return my_usage; }
    }

    public bool IsTailRecursionTransparent
    {
      get { return false; }
    }

    public string GetName()
    {
      return "with";
    }

    public string Name
    {
      get { return "with"; }
    }

    public string Namespace
    {
      get { return "Nemerle.Imperative"; }
    }

    public string GetNamespace()
    {
      return "Nemerle.Imperative";
    }

    public list<SyntaxElement> CallTransform(list<PExpr> trans_p)
    {
      list<SyntaxElement> result = list<SyntaxElement>.Nil._N_constant_object;
      list<PExpr> rest = trans_p;
      // At most three arguments are wrapped; a longer list fails the match, and three still reach
      // Run and fail its two-argument check with a count of 3.
      for (int i = 0; i < 3; i++)
      {
        list<PExpr>.Cons cons = rest as list<PExpr>.Cons;
        if (cons == null)
          break;
        result = new list<SyntaxElement>.Cons(new SyntaxElement.Expression(cons.hd), result);
        rest = cons.tl;
      }
      // A longer list, or a tail that is neither a cons cell nor the shared Nil instance, is not
      // matched, so the match fails instead of it being treated as empty.
      if (rest != list<PExpr>.Nil._N_constant_object)
        throw new MatchFailureException();
      // Elements were prepended, so reversing restores the original argument order.
      return NList.Rev(result);
    }

    public PExpr Run(Typer typer, list<SyntaxElement> parms)
    {
      list<SyntaxElement>.Cons first = parms as list<SyntaxElement>.Cons;
      if (first != null)
      {
        SyntaxElement.Expression obj = first.hd as SyntaxElement.Expression;
        list<SyntaxElement>.Cons second = first.tl as list<SyntaxElement>.Cons;
        if (obj != null && second != null)
        {
          SyntaxElement.Expression block = second.hd as SyntaxElement.Expression;
          // Exactly two expressions are accepted; the list must end after the second, compared by
          // identity with the shared Nil.
          if (block != null && second.tl == list<SyntaxElement>.Nil._N_constant_object)
            return WithMacroImpl.Run(obj.body, block.body);
        }
      }

      Message.Error(Location.Default,
        "macro `with' expects following list of arguments: (PExpr, PExpr) "
        + "got some " + parms.Length.ToString() + " parameters [" + parms.ToString(", ") + "]");
      // Recovery is thrown after the error is reported so compilation can continue past this call.
      throw new Recovery();
    }

    public Tuple<GrammarElement, Function<list<SyntaxElement>, list<SyntaxElement>>> SyntaxExtension()
    {
      // No custom grammar is added; the parsed elements pass through unchanged.
      return new Tuple<GrammarElement, Function<list<SyntaxElement>, list<SyntaxElement>>>(
        null,
        new Identity<list<SyntaxElement>, list<SyntaxElement>>());
    }
  }

  internal static class WithMacroImpl
  {
    // Evaluates obj once into _N_with, runs the block (or the one statement) with each `name = value`
    // set on that member of _N_with, and ends with _N_with.
    public static PExpr Run(PExpr obj, PExpr block)
    {
      PExpr temp = new PExpr.Ref("_N_with");
      list<PExpr> result = new list<PExpr>.Cons(new PExpr.Define(temp, obj), list<PExpr>.Nil._N_constant_object);
      for (list<PExpr>.Cons cons = Statements(block) as list<PExpr>.Cons; cons != null; cons = cons.tl as list<PExpr>.Cons)
      {
        PExpr.Assign assign = cons.hd as PExpr.Assign;
        PExpr.Ref name = assign?.target as PExpr.Ref;
        result = new list<PExpr>.Cons(name == null ? cons.hd : new PExpr.Assign(new PExpr.Member(temp, name.name), assign.source), result);
      }
      return new PExpr.Sequence(NList.Rev(new list<PExpr>.Cons(temp, result)));
    }

    // The statements of a block, or the one statement that stands in its place.
    public static list<PExpr> Statements(PExpr block)
    {
      PExpr.Sequence sequence = block as PExpr.Sequence;
      return sequence != null ? sequence.body : new list<PExpr>.Cons(block, list<PExpr>.Nil._N_constant_object);
    }
  }
}
