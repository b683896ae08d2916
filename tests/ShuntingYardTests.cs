/*
 * Checks each stage of ShuntingYard on its own and then chained as a caller would chain them.
 * Tokenize turns text into typed tokens, ShuntingYardParse reorders them into postfix, and Solve
 * reduces a postfix list to a decimal. The Postfix and Evaluate helpers run that chain so each
 * case can be written as plain text. The culture test changes the thread's current culture and
 * restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using static theShuntingYard.ShuntingYard;

namespace theShuntingYard
{
    public class ShuntingYardTests
    {
        private readonly ShuntingYard sy = new ShuntingYard();

        // Reorders the tokens of the text and joins the postfix values with spaces.
        private string Postfix(string text)
        {
            // Only each token's Value is joined, so token types are not compared here. For
            // example, "1|2+4" becomes "1 2 4 + |".
            return string.Join(" ", sy.ShuntingYardParse(sy.Tokenize(new StringReader(text))).Select(t => t.Value));
        }

        // Evaluates the text through the chained call a caller uses.
        private decimal Evaluate(string text)
        {
            // The parsed sequence is turned into a list before it is passed to Solve.
            return sy.Solve(sy.ShuntingYardParse(sy.Tokenize(new StringReader(text))).ToList());
        }

        [Fact]
        public void TokenizeSplitsParenthesesAndOperatorsButKeepsNumbersAndVariables()
        {
            // Each "(" , ")" and operator is its own token; "a1" and "2.5" stay whole.
            var tokens = sy.Tokenize(new StringReader("((a1 *-2.5))")).ToList();
            Assert.Equal(new[] { "(", "(", "a1", "*", "-", "2.5", ")", ")" }, tokens.Select(t => t.Value));
            Assert.Equal(new[] { TokenType.Parenthesis, TokenType.Parenthesis, TokenType.Variable, TokenType.Operator,
                TokenType.Operator, TokenType.Number, TokenType.Parenthesis, TokenType.Parenthesis }, tokens.Select(t => t.Type));
        }

        /// <summary>
        /// The cases pin down the parse rules. "|" binds looser than "+". "^" groups to the right,
        /// so both carets follow all three operands. "-" and "+" group to the left. A leading "-"
        /// becomes 0 minus its operand.
        /// </summary>
        [Theory]
        [InlineData("1|2+4", "1 2 4 + |")]
        [InlineData("2^3^2", "2 3 2 ^ ^")]
        [InlineData("2-3+4", "2 3 - 4 +")]
        [InlineData("-5", "0 5 -")]
        [InlineData("(1+2)-3", "1 2 + 3 -")]
        public void ParseGivesPostfix(string text, string postfix)
        {
            Assert.Equal(postfix, Postfix(text));
        }

        [Fact]
        public void ParseEmitsCallerBuiltFunctionAfterItsArguments()
        {
            // A Function token is built by the caller; Tokenize never makes one.
            var tokens = new[]
            {
                new Token(TokenType.Function, "max"), new Token(TokenType.Parenthesis, "("),
                new Token(TokenType.Number, "1"), new Token(TokenType.Comma, ","),
                new Token(TokenType.Number, "2"), new Token(TokenType.Parenthesis, ")"),
            };
            Assert.Equal(new[] { "1", "2", "max" }, sy.ShuntingYardParse(tokens).Select(t => t.Value));
        }

        [Fact]
        public void ParseThrowsOnMismatchedParentheses()
        {
            // An unclosed "(" is found at the end; a ")" without "(" empties the stack.
            Assert.Equal("Mismatched parentheses", Assert.Throws<Exception>(() => Postfix("(1+2")).Message);
            // Each parenthesis fault is expected to raise a different exception type.
            Assert.Throws<InvalidOperationException>(() => Postfix(")"));
        }

        /// <summary>
        /// "|" and "&amp;" act bitwise: 6|3 is 110|011 = 111, which is 7, and 6&amp;3 is 010, which
        /// is 2. The int expected value converts to decimal, so Assert.Equal compares decimals.
        /// </summary>
        [Theory]
        [InlineData("6", "3", "|", 7)]
        [InlineData("6", "3", "&", 2)]
        [InlineData("6", "3", "+", 9)]
        [InlineData("7", "2", "-", 5)]
        [InlineData("6", "3", "*", 18)]
        [InlineData("6", "3", "/", 2)]
        [InlineData("2", "3", "^", 8)]
        public void SolveAppliesEachOperator(string left, string right, string op, int expected)
        {
            var postfix = new List<Token>
            {
                new Token(TokenType.Number, left), new Token(TokenType.Number, right), new Token(TokenType.Operator, op),
            };
            Assert.Equal(expected, sy.Solve(postfix));
        }

        [Fact]
        public void SolveThrowsOnDivisionByZeroAndEmptyInput()
        {
            Assert.Throws<DivideByZeroException>(() => Evaluate("1/0"));
            // Empty text gives no tokens, and Solve is expected to throw InvalidOperationException
            // on that empty list.
            Assert.Throws<InvalidOperationException>(() => Evaluate(""));
        }

        /// <summary>
        /// "1|2+4" is 1|6, which is 7, because "+" is applied first. Parentheses nest, so
        /// "2*(3+(4-1))" is 2*6, which is 12.
        /// </summary>
        [Theory]
        [InlineData("1|2+4", 7)]
        [InlineData("-(3+4)*2", -14)]
        [InlineData("2*(3+(4-1))", 12)]
        [InlineData("(4*2)-(1+1)", 6)]
        [InlineData("2*-3", -6)]
        public void EvaluatesExpression(string text, int expected)
        {
            Assert.Equal(expected, Evaluate(text));
        }

        [Fact]
        public void EvaluatesDecimalPointUnderCommaCulture()
        {
            // Under de-DE '.' is a group separator, but the expression's number format must not change.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(2.5m, Evaluate("1.5+1"));
            }
            finally
            {
                // Restoring the culture in finally means a failed assertion cannot leave de-DE in
                // place for later code on this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
