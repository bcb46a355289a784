/*
 * Adds a `newobj` expression keyword to the compiler. `NewObjectExpressionMacro` registers the
 * grammar and packs the parsed argument, then `Run` checks that it got exactly one expression and
 * hands it to `NewObjectImpl`. `NewObjectImpl` reads the field names from the body's assignments,
 * asks the typer to define a class with those fields, and expands to a `with` over a no-argument
 * construction of that class.
 */
using Nemerle.Collections;
using Nemerle.Compiler;
using PT = Nemerle.Compiler.Parsetree;
using SyntaxList = Nemerle.Core.list<Nemerle.Compiler.Parsetree.SyntaxElement>;
using ExprList = Nemerle.Core.list<Nemerle.Compiler.Parsetree.PExpr>;
using FieldList = Nemerle.Core.list<string>;
using SyntaxTransform = Nemerle.Builtins.Function<Nemerle.Core.list<Nemerle.Compiler.Parsetree.SyntaxElement>, Nemerle.Core.list<Nemerle.Compiler.Parsetree.SyntaxElement>>;

namespace Snippets
{
  public sealed class NewObjectExpressionMacro : IMacro
  {
    private static Nemerle.MacroUsageAttribute my_usage;
    private static readonly Nemerle.Core.list<string> keywords;

    public NewObjectExpressionMacro()
    {
    }

    static NewObjectExpressionMacro()
    {
      // If the type has several `MacroUsageAttribute`s, the last one wins; with none, `my_usage`
      // stays null and `IsInherited` reports false.
      object[] attributes = typeof(NewObjectExpressionMacro).GetCustomAttributes(false);
      for (int i = 0; i < attributes.Length; i++)
      {
        var usage = attributes[i] as Nemerle.MacroUsageAttribute;
        if (usage != null)
          my_usage = usage;
      }
      keywords = new Nemerle.Core.list<string>.Cons("newobj", Nemerle.Core.list<string>.Nil._N_constant_object);
    }

    public Location Location
    {
      get { return new Location(Location.GetFileIndex("NewObjectMacro.n"), 16, 3); }
    }

    public bool IsInherited
    {
      get { return my_usage != null && my_usage.Inherited; }
    }

    public Nemerle.Core.list<string> Keywords
    {
      get { return keywords; }
    }

    public Nemerle.MacroUsageAttribute Usage
    {
      get { return my_usage; }
    }

    public bool IsTailRecursionTransparent
    {
      get { return false; }
    }

    public string GetName()
    {
      return "NewObjectExpression";
    }

    public string Name
    {
      get { return "NewObjectExpression"; }
    }

    public string Namespace
    {
      get { return "Snippets"; }
    }

    public string GetNamespace()
    {
      return "Snippets";
    }

    public SyntaxList CallTransform(ExprList trans_p)
    {
      // The result is built by prepending, so it comes out reversed; the `NList.Rev` at the end
      // restores argument order.
      SyntaxList result = SyntaxList.Nil._N_constant_object;
      var first = trans_p as ExprList.Cons;
      if (first != null)
      {
        result = new SyntaxList.Cons(new PT.SyntaxElement.Expression(first.hd), result);
        var second = first.tl as ExprList.Cons;
        // Zero, one or two expressions are accepted. A list of three or more fails here, because
        // the second cell's tail is not `Nil`.
        if (second != null && !(second.tl is ExprList.Nil))
          throw new Nemerle.Core.MatchFailureException();
        // With one argument `[e1]`, `second` is null and `first.tl` is `Nil`, so the result is
        // `[Expression(e1)]`.
        if (second != null)
          result = new SyntaxList.Cons(new PT.SyntaxElement.Expression(second.hd), result);
        else if (!(first.tl is ExprList.Nil))
          throw new Nemerle.Core.MatchFailureException();
      }
      else if (!(trans_p is ExprList.Nil))
      {
        throw new Nemerle.Core.MatchFailureException();
      }
      return NList.Rev(result);
    }

    public PT.PExpr Run(Typer typer, SyntaxList parms)
    {
      var cons = parms as SyntaxList.Cons;
      if (cons != null)
      {
        var expression = cons.hd as PT.SyntaxElement.Expression;
        // Only a single `Expression` element passes. Anything else falls through to the error and
        // `Recovery`; for example, two elements report "got some 2 parameters".
        if (expression != null && cons.tl is SyntaxList.Nil)
          return NewObjectImpl.Run(typer, expression.body);
      }
      Message.Error(Location.Default, "macro `NewObjectExpression' expects following list of arguments: (PExpr) got some " + parms.Length.ToString() + " parameters [" + parms.ToString(", ") + "]");
      throw new Recovery();
    }

    public Nemerle.Builtins.Tuple<GrammarElement, SyntaxTransform> SyntaxExtension()
    {
      // The grammar is the keyword `newobj` followed by one expression. The identity transform
      // passes the parsed elements to `Run` unchanged.
      GrammarElement grammar = new GrammarElement.Keyword(new GrammarElement.Expression(null), "newobj");
      SyntaxTransform transform = new Nemerle.Utility.Identity<SyntaxList, SyntaxList>();
      return new Nemerle.Builtins.Tuple<GrammarElement, SyntaxTransform>(grammar, transform);
    }
  }

  internal static class NewObjectImpl
  {
    // Defines a class with a field for each `name = value` of the body, in order, and expands to the
    // `with` expansion of a new instance of it with the same body.
    public static PT.PExpr Run(Typer typer, PT.PExpr body)
    {
      FieldList fields = FieldList.Nil._N_constant_object;
      for (var cons = Nemerle.Imperative.WithMacroImpl.Statements(body) as ExprList.Cons; cons != null; cons = cons.tl as ExprList.Cons)
      {
        // A statement that is not an assignment, or an assignment whose target is not a plain
        // reference, leaves `name` null.
        var name = (cons.hd as PT.PExpr.Assign)?.target as PT.PExpr.Ref;
        if (name == null)
        {
          Message.Error(Location.Default, "macro `NewObjectExpression' expects statements of the form name = value, got " + cons.hd.ToString());
          throw new Recovery();
        }
        // Names are prepended, so for `a = 1; b = 2` the list is `[b, a]`.
        fields = new FieldList.Cons(name.name, fields);
      }
      // `NList.Rev` turns `[b, a]` back into `[a, b]` before the class is defined. The class is
      // then constructed with an empty argument list.
      var constructor = new PT.PExpr.Call(new PT.PExpr.Ref(typer.DefineClass(NList.Rev(fields))), ExprList.Nil._N_constant_object);
      return Nemerle.Imperative.WithMacroImpl.Run(constructor, body);
    }
  }
}
