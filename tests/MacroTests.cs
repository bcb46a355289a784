/*
 * Tests run withMacro and NewObjectExpressionMacro the way the host does: the helpers build PExpr
 * trees, pass them through CallTransform, or through the function in SyntaxExtension's field1,
 * then call Run. Each test checks the printed source text of the expansion. Reported errors end in
 * Recovery, while argument counts that fit no case throw MatchFailureException.
 */
using Nemerle.Compiler;
using Nemerle.Compiler.Parsetree;
using Nemerle.Core;
using Nemerle.Imperative;
using Snippets;
using Xunit;

public class MacroTests
{
  static list<T> List<T>(params T[] items)
  {
    list<T> result = list<T>.Nil._N_constant_object;
    // Consing from the last item back keeps the items in order: List(a, b) conses b onto Nil, then
    // a onto that. An empty array gives Nil.
    for (int i = items.Length - 1; i >= 0; i--)
      result = new list<T>.Cons(items[i], result);
    return result;
  }

  static PExpr Ref(string name) => new PExpr.Ref(name);

  static PExpr Assign(string name, string value) => new PExpr.Assign(Ref(name), Ref(value));

  static PExpr Block(params PExpr[] statements) => new PExpr.Sequence(List(statements));

  static PExpr With(params PExpr[] arguments)
  {
    var macro = new withMacro();
    // Each call gets a fresh Typer, so nothing the expansion defines is kept for the test to
    // check.
    return macro.Run(new Typer(), macro.CallTransform(List(arguments)));
  }

  static PExpr NewObject(Typer typer, params PExpr[] elements)
  {
    // Each expression is wrapped as the SyntaxElement a parser would produce. The caller's typer
    // is used, so a test can read the classes it defines.
    var parsed = List<SyntaxElement>(System.Array.ConvertAll(elements, body => new SyntaxElement.Expression(body)));
    var macro = new NewObjectExpressionMacro();
    return macro.Run(typer, macro.SyntaxExtension().field1.apply(parsed));
  }

  [Fact]
  public void WithSetsBareNamesOnTheObject()
  {
    var block = Block(Assign("X", "a"), new PExpr.Call(Ref("f"), List<PExpr>()), new PExpr.Assign(new PExpr.Member(Ref("q"), "Y"), Ref("b")));
    Assert.Equal("{ def _N_with = p; _N_with.X = a; f(); q.Y = b; _N_with }", With(Ref("p"), block).ToString());
  }

  [Fact]
  public void WithRejectsOtherArgumentCounts()
  {
    Assert.Throws<Recovery>(() => With(Ref("p")));
    Assert.Throws<Recovery>(() => With(Ref("p"), Ref("a"), Ref("b")));
    // One or three arguments are reported and end in Recovery, but four throw
    // MatchFailureException.
    Assert.Throws<MatchFailureException>(() => With(Ref("p"), Ref("a"), Ref("b"), Ref("c")));
  }

  [Fact]
  public void NewObjectDefinesAClassAndSetsItsFields()
  {
    var typer = new Typer();
    Assert.Equal("{ def _N_with = _N_AnonymousObject0(); _N_with.X = a; _N_with.Y = b; _N_with }",
      NewObject(typer, Block(Assign("X", "a"), Assign("Y", "b"))).ToString());
    // The suffix is the typer's class count before the define, so a fresh Typer gives 0. The
    // fields keep the order of the assignments.
    Assert.Equal(new[] { "class _N_AnonymousObject0 { X; Y }" }, typer.classes);
  }

  [Fact]
  public void OneStatementCountsAsABlock()
  {
    // A lone statement with no Sequence around it expands to the same block form.
    Assert.Equal("{ def _N_with = p; _N_with.X = a; _N_with }", With(Ref("p"), Assign("X", "a")).ToString());
    Assert.Equal("{ def _N_with = _N_AnonymousObject0(); _N_with.X = a; _N_with }", NewObject(new Typer(), Assign("X", "a")).ToString());
  }

  [Fact]
  public void NewObjectRejectsOtherStatementsAndArgumentCounts()
  {
    // A plain expression among the statements is rejected here, while with keeps f() as it is.
    Assert.Throws<Recovery>(() => NewObject(new Typer(), Block(Assign("X", "a"), Ref("f"))));
    Assert.Throws<Recovery>(() => NewObject(new Typer(), Ref("a"), Ref("b")));
    Assert.Throws<MatchFailureException>(() => new NewObjectExpressionMacro().CallTransform(List(Ref("a"), Ref("b"), Ref("c"))));
  }
}
