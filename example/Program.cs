// Does the host compiler's part for both macros on a block built from the command line:
// the object's name, then `name=value` assignments or plain expression statements.
using System;
using Nemerle.Collections;
using Nemerle.Compiler;
using Nemerle.Compiler.Parsetree;
using Nemerle.Core;

list<PExpr> statements = list<PExpr>.Nil._N_constant_object;
for (int i = 1; i < args.Length; i++)
{
  string[] parts = args[i].Split('=', 2);
  PExpr statement = new PExpr.Ref(parts[0]);
  if (parts.Length == 2)
    statement = new PExpr.Assign(statement, new PExpr.Ref(parts[1]));
  statements = new list<PExpr>.Cons(statement, statements);
}
PExpr block = new PExpr.Sequence(NList.Rev(statements));
Typer typer = new Typer();
IMacro withCall = new Nemerle.Imperative.withMacro(), newObject = new Snippets.NewObjectExpressionMacro();
Expand(() => withCall.Run(typer, withCall.CallTransform(new list<PExpr>.Cons(new PExpr.Ref(args[0]),
  new list<PExpr>.Cons(block, list<PExpr>.Nil._N_constant_object)))));
Expand(() => newObject.Run(typer, newObject.SyntaxExtension().field1.apply(
  new list<SyntaxElement>.Cons(new SyntaxElement.Expression(block), list<SyntaxElement>.Nil._N_constant_object))));
foreach (string shown in typer.classes)
  Console.WriteLine(shown);

static void Expand(Func<PExpr> expand)
{
  try
  {
    Console.WriteLine(expand());
  }
  catch (Recovery)
  {
    // The error is already reported; go on, as the host does.
  }
}
