/*
 * Example caller: evaluates each command-line argument, or with none each line of standard input,
 * through the library's chained call and prints the value, or the message of what it threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using theShuntingYard;

var sy = new ShuntingYard();

// Arguments come first; standard input is read only when there are none.
foreach (var expression in args.Length > 0 ? args : ReadLines())
{
    try
    {
        // Tokenize and parse are lazy, so ToList runs both before Solve.
        Console.WriteLine(sy.Solve(sy.ShuntingYardParse(sy.Tokenize(new StringReader(expression))).ToList()));
    }
    catch (Exception e)
    {
        // A bad expression prints its message and the next one is still evaluated.
        Console.WriteLine(e.Message);
    }
}

// Yields each line of standard input until it ends.
static IEnumerable<string> ReadLines()
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        yield return line;
    }
}
