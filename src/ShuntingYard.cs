/*
 * Converts an expression into a value in three chained stages. Tokenize lazily reads characters
 * from a TextReader and groups runs of one character class into Tokens. ShuntingYardParse reorders
 * that stream into postfix order with an operator stack, and Solve evaluates the postfix list on a
 * stack of decimals. The operators dictionary is the shared state: it decides which characters
 * tokenize as operators and supplies precedence and associativity during parsing. Both earlier
 * stages use yield, so nothing is read or reordered until the result is enumerated, for example by
 * the ToList a caller needs to build Solve's List argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

namespace theShuntingYard
{
    public class ShuntingYard
    {
        /// <summary>
        /// Pairs a token's class with the exact characters it was built from; later stages switch
        /// on Type and match on Value.
        /// </summary>
        public struct Token
        {
            public TokenType Type { get; set; }
            public string Value { get; set; }

            public override string ToString()
            {
                return $"{Type}: {Value}";
            }

            public Token(TokenType type, string value)
            {
                Type = type;
                Value = value;
            }
        }


        /// <summary>
        /// Higher Precedence binds tighter, so | and &amp; at 0 are applied after + and -: "1|2+4"
        /// becomes 1 2 4 + | and evaluates to 1|6 = 7.
        /// </summary>
        private struct Operator
        {
            public string Name { get; set; }
            public int Precedence { get; set; }
            public bool RightAssociative { get; set; }
        }
        public enum TokenType
        {
            Number,
            Variable,
            Function,
            Parenthesis,
            Operator,
            Comma,
            WhiteSpace,
            Invalid
        }
        
        /// <summary>
        /// create the operators we will be using
        /// </summary>
         private IDictionary<string, Operator> operators = new Dictionary<string, Operator>
        {
            {"|", new Operator{ Name = "|", Precedence = 0}},
            {"&", new Operator{ Name = "&", Precedence = 0}},
            {"+", new Operator{ Name = "+", Precedence = 1}},
            {"-", new Operator{ Name = "-", Precedence = 1}},
            {"*", new Operator{ Name = "*", Precedence = 2}},
            {"/", new Operator{ Name = "/", Precedence = 2}},
            {"^", new Operator{ Name = "^", Precedence = 3, RightAssociative = true}},
        };

        /// <summary>
        /// Create the list of valid variable extension characters we might look for.  
        /// The idea here is to allow a multi-digit variable placeholder to be defined
        /// as alphanumeric.   E.g.  if the mem/helper csv has ( O1M4U3!, 1, 4, 6 ), then
        /// the lookup text might be something like "value = offset + (ctrlcode** * 0x100) + value_list[i++] * 0x10".   
        /// The variable placeholder is ctrlcode, but in order to make the lookup searchable
        /// the ctrlcode text is extended to ctrlcode**.  
        /// 
        /// The $@var_ext list is used to determine valid characters in these type of 
        /// extensions.   Note that var_ext must match the actual csv file and is CASE
        /// SENSITIVE.
        /// </summary>
        private List<char> var_ext = new List<char> {'!', '#', '_'};

        /// <summary>
        /// return true if op1 should be emmited before op2
        /// </summary>

        bool CompareOperators(Operator op1, Operator op2) { 
            // The comparison is made between the incoming operator (op1) and the one on top of the
            // stack (op2). A true result pops the stacked operator to the output first. Equal
            // precedence pops for left-associative operators but not for right-associative ones.
            // So "2-3+4" gives 2 3 - 4 +, while "2^3^2" keeps both ^ stacked and gives 2 3 2 ^ ^.
            if ( op1.RightAssociative )
            {
                return (op1.Precedence < op2.Precedence);
            } else 
            {
                return (op1.Precedence <= op2.Precedence);
            }
        }


        /// <summary>
        /// same thing, using a dictionary
        /// </summary>
        /// 
        bool CompareOperators( string op1, string op2 ) { 
            // Looks both names up in operators, so each string must be a key there or the
            // dictionary indexer throws KeyNotFoundException.
            return (this.CompareOperators(this.operators[op1], this.operators[op2]));
        }

        /// <summary>
        /// The checks run in order and the first match wins. Letters and var_ext characters are
        /// variables even at the start of a token. '.' counts as a digit, so "1.5" stays one
        /// Number. Only single-character operator keys can match, and anything unlisted, such as
        /// '[', is Invalid.
        /// </summary>
        TokenType DetermineType(char ch)
        {
            // Letters and variable extension characters are part of a variable
            if (char.IsLetter(ch))
            {
                return TokenType.Variable;
            }
            else if ( this.var_ext.Contains(ch)) {
                return TokenType.Variable;
            } else if (char.IsDigit(ch))
            {
                return TokenType.Number;
            } else if ( ch == '.') 
            {
                return TokenType.Number;
            } else if (char.IsWhiteSpace(ch))
            {
                return TokenType.WhiteSpace;
            } else if (ch == ',')
            {
                return TokenType.Comma;
            } else if (ch == '(' || ch == ')')
            {
                return TokenType.Parenthesis;
            } else if (operators.ContainsKey(Convert.ToString(ch)))
            {
                return TokenType.Operator;
            }
            return TokenType.Invalid;
        }

        /// <summary>
        /// Break the thing down into a set of tokens.
        /// </summary>
        
         public IEnumerable<Token> Tokenize(TextReader reader) // Takes a text string and spits out the next character as a Token, until we just run out of things to say.
         {
            // Characters accumulate here until the next character would start a different type,
            // then the whole run is yielded as one token.
            var token = new StringBuilder(); //this is the current token we are collecting as we process a text string, char by char
            // Whitespace never updates lastType, so a digit after "a " is still folded into a
            // variable, just as in "a1".
            var lastType = TokenType.WhiteSpace;
            
            int nextRead;
            while ((nextRead = reader.Read()) != -1) //While the next char is not void -1
            {
                var ch = (char)nextRead;
                
                // Whitespace is dropped entirely, but it still ends the current token because a
                // peeked space gives a different nextType.
                var type = DetermineType(ch);
                // Normally a a variable is a string of alphas, but hthe variable_ext extention allows
                // A variable to be extended if we have a variable with a sequence of 0s at the end.
                // we want to append these to the end of the variable token. this is done here.
                if (type != TokenType.WhiteSpace)
                {
                    if (type == TokenType.Number && lastType == TokenType.Variable)  /// This will collect E5 as a delimited variable.
                    {
                        type = lastType; // we are in mid variable and find a number, allow it in the variable.
                    }

                    token.Append(ch);
                    
                    // looking at what comes next, create a token for the decoded type.
                    var nextType = reader.Peek() == -1 ? TokenType.WhiteSpace : DetermineType((char)reader.Peek());
                    if (type == TokenType.Variable && nextType == TokenType.Number) /// needed to collect A-0x11####
                        nextType = type;
                    lastType = type;

                    // Consecutive characters of the same type are kept together, except operator
                    // and parenthesis characters, which are each a token of their own.
                    if (type != nextType || type == TokenType.Operator || type == TokenType.Parenthesis)
                    {
                        yield return new Token(type, token.ToString()); // this simply tells C# to keep our returned items alive and available upon request
                        token.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// This is where it gets handed off to SHunting Yard for the actual parsing.
        /// </summary>
        /// 
        public IEnumerable<Token> ShuntingYardParse(IEnumerable<Token> tokens) // Sets up deferrals until we have some resolution on how to handle perceived issues.
        {
            var stack = new Stack<Token>();
            // Starting as Operator makes a leading minus count as unary. "-5" emits 0, stacks '-',
            // emits 5, and the final drain gives 0 5 -, which Solve turns into -5.
            var lasttok = TokenType.Operator;
            // pushtok is a struct, so each yield hands out its own copy of the Number "0" token.
            Token pushtok = default(Token); pushtok.Type = TokenType.Number; pushtok.Value = "0";
                    
            foreach (var tok in tokens)
            {
                switch (tok.Type)
                {
                    case TokenType.Number:
                    case TokenType.Variable:
                    // Variable and Invalid tokens pass straight to the output as operands. Solve
                    // ignores them, since it acts only on Number and Operator tokens.
                    case TokenType.Invalid:
                        lasttok = TokenType.Number;
                        yield return tok;
                        break;

                    case TokenType.Function:
                        lasttok = TokenType.Operator;
                        stack.Push(tok);
                        break;

                    case TokenType.Comma:
                        lasttok = TokenType.Operator;

                        // Operators are drained back to the nearest '(' and that parenthesis is
                        // left in place for the closing ')'. With no '(' on the stack, Stack.Peek
                        // throws InvalidOperationException once the stack is empty.
                        while (stack.Peek().Value != "(")
                        {
                            yield return stack.Pop(); 
                        }
                        break;                      
                        
                    case TokenType.Operator:
                       /// If the tok is a minus and the lasttok is an operator, then we need
                       /// to insert a zero onto our list first.
                       if ( tok.Value == "-" && lasttok == TokenType.Operator )
                        {
                            yield return pushtok;  
                        }


                        // The Type check stops the popping at a '(' (a Parenthesis token), so
                        // operators inside a group are never mixed with those outside it. A unary
                        // minus pops nothing, so "2*-3" gives 2 0 3 - * and binds to its operand.
                        while (lasttok != TokenType.Operator && stack.Any() && stack.Peek().Type == TokenType.Operator && CompareOperators(tok.Value, stack.Peek().Value))
                        {
                            
                            yield return stack.Pop();
                        }

                        stack.Push(tok);
                        lasttok = TokenType.Operator;
                        break;

                    case TokenType.Parenthesis:
                       lasttok = TokenType.Operator;

                        if (tok.Value == "(")
                        {
                            stack.Push(tok);
                            break;
                        } else 
                        {
                            // The matching '(' is popped and discarded, never output. A ')'
                            // without one empties the stack, and then Peek throws
                            // InvalidOperationException.
                            while (stack.Peek().Value != "(")
                                yield return stack.Pop();
                            stack.Pop();

                            // An operand has ended at ')', so a minus after it is binary.
                            lasttok = TokenType.Number;
                        }                        

                        // A function stacked before the group is emitted right after its closing
                        // parenthesis, so it follows its arguments in postfix order.
                        if (stack.Any() && stack.Peek().Type == TokenType.Function)
                            yield return stack.Pop();

                        break;

                    // Only WhiteSpace reaches here. Tokenize never yields it, so this guards
                    // against token streams built elsewhere.
                    default:
                        throw new Exception("Shunting yard parse error on token " + tok.Value);
                }
            }

            // Leftover operators are emitted from the top down. A '(' still on the stack means it
            // was never closed.
            while (stack.Any())
            {
                    var popped = stack.Pop();
                    if (popped.Type == TokenType.Parenthesis)
                        throw new Exception("Mismatched parentheses");
                    yield return popped;
            }
        }


        /// <summary>
        /// Each operator pops its right operand first and then its left, so "7 2 -" gives 7 - 2 =
        /// 5, not -5. Too few operands makes Stack.Pop throw InvalidOperationException.
        /// </summary>
        public decimal Solve(List<Token> thelist) {
            var helpstack = new Stack<decimal>(); // this is for collecting the evaluated integers

            foreach (var curtoken in thelist)
            {
                if (curtoken.Type.Equals(TokenType.Number))
                {
                    // decimal.Parse reads the text with the invariant culture, so '.' is the decimal
                    // point. Text it cannot read, such as "0x11" split into pieces, throws FormatException.
                    helpstack.Push(decimal.Parse(curtoken.Value, System.Globalization.CultureInfo.InvariantCulture));
                }

                if (curtoken.Type.Equals(TokenType.Operator))
                {
                    if (curtoken.Value.Equals("|"))
                    {
                        // The bitwise operators cast each decimal to int, dropping any fraction
                        // toward zero, so 5.9 | 3 is 5 | 3 = 7. Values outside int range throw
                        // OverflowException.
                        int arg2 = (int)helpstack.Pop();
                        int arg1 = (int)helpstack.Pop();
                        helpstack.Push(arg1 | arg2);
                    }
                    if (curtoken.Value.Equals("&"))
                    {
                        int arg2 = (int)helpstack.Pop();
                        int arg1 = (int)helpstack.Pop();
                        // 6 & 3 keeps only the shared bit, giving 2.
                        helpstack.Push(arg1 & arg2);
                    }
                    if (curtoken.Value.Equals("+"))
                    {
                        decimal arg2 = helpstack.Pop();
                        decimal arg1 = helpstack.Pop();
                        helpstack.Push(arg1 + arg2);
                    }

                    if (curtoken.Value.Equals("-"))
                    {
                        decimal arg2 = helpstack.Pop();
                        decimal arg1 = helpstack.Pop();
                        helpstack.Push(arg1 - arg2);
                    }
                    
                    if (curtoken.Value.Equals("*"))
                    {
                        decimal arg2 = helpstack.Pop();
                        decimal arg1 = helpstack.Pop();
                        helpstack.Push(arg1 * arg2);
                    }

                    if (curtoken.Value.Equals("/"))
                    {
                        decimal arg2 = helpstack.Pop();
                        decimal arg1 = helpstack.Pop();
                        // Decimal division by zero throws DivideByZeroException rather than
                        // yielding infinity.
                        helpstack.Push(arg1 / arg2);
                    }

                    if (curtoken.Value.Equals("^"))
                    {
                        decimal arg2 = helpstack.Pop();
                        decimal arg1 = helpstack.Pop();
                        // Power goes through double, so large or fractional results can lose
                        // decimal precision. A result that is NaN or beyond decimal's range makes
                        // the cast back throw OverflowException.
                        helpstack.Push((decimal)Math.Pow((double)arg1,(double)arg2));
                    }
                    
                }
            }
            // Only the top value is returned, so operands left below it do not change the result.
            // An empty list makes Peek throw InvalidOperationException.
            return helpstack.Peek(); // The final intermediate result SHOULD be the result for a simple expression, if our math calculations are correct. It has always seemed to work thus far.
        } 
    }
 }
