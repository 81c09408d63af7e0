/*
 * Evaluates typed arithmetic expressions and computes circle, rectangle and right-triangle
 * measurements. EvaluateExpression runs three stages in order: tokenizing, with unary minus marked
 * as "~" and pi expanded to numeric text; reordering into postfix with an operator stack; and
 * folding that queue on a value stack. The stages share only the OperatorPrecedence table, and
 * each signals bad input with InvalidOperationException. The shape methods reject non-positive or
 * non-finite sizes before computing.
 */
using System.Globalization;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Services;

public sealed class MathToolsService
{
    /// <summary>
    /// Higher numbers bind tighter, and unary "~" ranks above "^". Only operators are looked up
    /// here, so "(", ")" and "sqrt" must be handled before any lookup.
    /// </summary>
    private static readonly Dictionary<string, int> OperatorPrecedence = new(StringComparer.Ordinal)
    {
        ["+"] = 1,
        ["-"] = 1,
        ["*"] = 2,
        ["/"] = 2,
        ["%"] = 2,
        ["^"] = 3,
        ["~"] = 4
    };

    public double EvaluateExpression(string expression)
    {
        if (string.IsNullOrWhiteSpace(expression))
        {
            throw new InvalidOperationException("Enter a math expression to evaluate.");
        }

        // A blank string is rejected first because it would otherwise reach evaluation with an
        // empty stack and give a vaguer message.
        var tokens = Tokenize(expression);
        var rpnTokens = ConvertToReversePolishNotation(tokens);
        return EvaluateReversePolishNotation(rpnTokens);
    }

    public CircleMetrics CalculateCircle(double radius)
    {
        ValidatePositiveValue(radius, "Radius");

        // For radius 2: diameter 4, circumference 4π ≈ 12.566, area 4π.
        return new CircleMetrics
        {
            Radius = radius,
            Diameter = radius * 2,
            Circumference = Math.PI * 2 * radius,
            Area = Math.PI * radius * radius
        };
    }

    public RectangleMetrics CalculateRectangle(double width, double height)
    {
        ValidatePositiveValue(width, "Width");
        ValidatePositiveValue(height, "Height");

        // For 3 by 4: perimeter 14, area 12, diagonal 5.
        return new RectangleMetrics
        {
            Width = width,
            Height = height,
            Perimeter = (width * 2) + (height * 2),
            Area = width * height,
            Diagonal = Math.Sqrt((width * width) + (height * height))
        };
    }

    public RightTriangleMetrics CalculateRightTriangle(double sideA, double sideB)
    {
        ValidatePositiveValue(sideA, "Side A");
        ValidatePositiveValue(sideB, "Side B");

        // The inputs are the legs: sides 3 and 4 give hypotenuse 5, perimeter 12 and area 6.
        var hypotenuse = Math.Sqrt((sideA * sideA) + (sideB * sideB));
        return new RightTriangleMetrics
        {
            SideA = sideA,
            SideB = sideB,
            Hypotenuse = hypotenuse,
            Perimeter = sideA + sideB + hypotenuse,
            Area = (sideA * sideB) / 2
        };
    }

    private static void ValidatePositiveValue(double value, string label)
    {
        // NaN needs its own test because every comparison with NaN is false, so value <= 0 alone
        // would let it through.
        if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
        {
            throw new InvalidOperationException($"{label} must be greater than 0.");
        }
    }

    private static List<string> Tokenize(string expression)
    {
        var tokens = new List<string>();
        var index = 0;

        while (index < expression.Length)
        {
            var current = expression[index];
            if (char.IsWhiteSpace(current))
            {
                index++;
                continue;
            }

            // Digits and dots are grouped into one token, which must read as a number: "1..2" is
            // rejected here.
            if (char.IsDigit(current) || current == '.')
            {
                var start = index;
                index++;
                while (index < expression.Length && (char.IsDigit(expression[index]) || expression[index] == '.'))
                {
                    index++;
                }

                var number = expression[start..index];
                // Only digits and dots are collected, so 1e3 splits into "1" and the letter run
                // "e", which is then rejected as an unsupported name.
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    throw new InvalidOperationException($"'{number}' is not a valid number.");
                }

                tokens.Add(number);
                continue;
            }

            if (char.IsLetter(current))
            {
                var start = index;
                index++;
                while (index < expression.Length && char.IsLetter(expression[index]))
                {
                    index++;
                }

                var functionName = expression[start..index].ToLowerInvariant();
                if (functionName == "pi")
                {
                    // Names are lowercased first, so "PI" also works; the round-trip format keeps
                    // every digit, so later parsing recovers Math.PI exactly.
                    tokens.Add(Math.PI.ToString("R", CultureInfo.InvariantCulture));
                    continue;
                }

                if (functionName == "sqrt")
                {
                    tokens.Add(functionName);
                    continue;
                }

                throw new InvalidOperationException($"Unsupported function or constant '{functionName}'.");
            }

            if (current is '+' or '-' or '*' or '/' or '%' or '^' or '(' or ')')
            {
                var token = current.ToString();
                // Only minus can be unary: "-3+2" gives ~, 3, +, 2, while a leading "+" stays
                // binary and later fails as incomplete.
                if (token == "-" && IsUnaryMinus(tokens))
                {
                    token = "~";
                }

                tokens.Add(token);
                index++;
                continue;
            }

            throw new InvalidOperationException($"Unsupported character '{current}' in the expression.");
        }

        return tokens;
    }

    /// <summary>
    /// Minus is unary at the start or right after "(" or another operator, so "3--2" gives 3, -, ~,
    /// 2 and evaluates to 5.
    /// </summary>
    private static bool IsUnaryMinus(IReadOnlyList<string> tokens)
    {
        if (tokens.Count == 0)
        {
            return true;
        }

        var previous = tokens[^1];
        return previous is "(" or "+" or "-" or "*" or "/" or "%" or "^" or "~";
    }

    /// <summary>
    /// Numbers go straight to the output queue; operators wait on the stack until an operator
    /// binding less tightly arrives or a closing parenthesis flushes them.
    /// </summary>
    private static Queue<string> ConvertToReversePolishNotation(IReadOnlyList<string> tokens)
    {
        var output = new Queue<string>();
        var operators = new Stack<string>();

        foreach (var token in tokens)
        {
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            {
                output.Enqueue(token);
                continue;
            }

            // sqrt waits on the stack like an open call and is released once its argument is
            // complete.
            if (token == "sqrt")
            {
                operators.Push(token);
                continue;
            }

            if (token == "(")
            {
                operators.Push(token);
                continue;
            }

            if (token == ")")
            {
                while (operators.Count > 0 && operators.Peek() != "(")
                {
                    output.Enqueue(operators.Pop());
                }

                // A ")" with no "(" left on the stack, as in "2)", is reported as mismatched.
                if (operators.Count == 0 || operators.Pop() != "(")
                {
                    throw new InvalidOperationException("The expression has mismatched parentheses.");
                }

                // A sqrt just before the closed group applies to it, so "sqrt(9)+1" emits 9 sqrt
                // before the + is handled.
                if (operators.Count > 0 && operators.Peek() == "sqrt")
                {
                    output.Enqueue(operators.Pop());
                }

                continue;
            }

            // Pending operators that bind at least as tightly move to output first, so "1+2*3"
            // becomes 1 2 3 * +.
            while (operators.Count > 0 && ShouldPopBeforePushing(token, operators.Peek()))
            {
                output.Enqueue(operators.Pop());
            }

            operators.Push(token);
        }

        // A "(" still stacked here had no closing partner, as in "(1+2".
        while (operators.Count > 0)
        {
            var token = operators.Pop();
            if (token is "(" or ")")
            {
                throw new InvalidOperationException("The expression has mismatched parentheses.");
            }

            output.Enqueue(token);
        }

        return output;
    }

    /// <summary>
    /// An open parenthesis acts as a barrier, and a waiting sqrt always goes first, so "sqrt 9 + 1"
    /// becomes 9 sqrt 1 + = 4.
    /// </summary>
    private static bool ShouldPopBeforePushing(string current, string stackTop)
    {
        if (stackTop == "(")
        {
            return false;
        }

        if (stackTop == "sqrt")
        {
            return true;
        }

        var currentPrecedence = OperatorPrecedence[current];
        var stackPrecedence = OperatorPrecedence[stackTop];

        // "^" and "~" are right-associative and pop only strictly higher entries, so "2^3^2" is
        // 512, while "8-3-2" is 3. Because "~" outranks "^", "-2^2" becomes 2 ~ 2 ^ and evaluates
        // to 4.
        return current is "^" or "~"
            ? currentPrecedence < stackPrecedence
            : currentPrecedence <= stackPrecedence;
    }

    /// <summary>
    /// Each operator checks its operand count before popping, so malformed input is reported as
    /// incomplete instead of failing on an empty stack.
    /// </summary>
    private static double EvaluateReversePolishNotation(Queue<string> rpn)
    {
        var values = new Stack<double>();

        while (rpn.Count > 0)
        {
            var token = rpn.Dequeue();

            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                values.Push(number);
                continue;
            }

            if (token == "~")
            {
                EnsureOperandCount(values, 1);
                values.Push(-values.Pop());
                continue;
            }

            if (token == "sqrt")
            {
                EnsureOperandCount(values, 1);
                var operand = values.Pop();
                if (operand < 0)
                {
                    throw new InvalidOperationException("Square root only supports values greater than or equal to 0.");
                }

                values.Push(Math.Sqrt(operand));
                continue;
            }

            EnsureOperandCount(values, 2);
            // The right operand is on top and is popped first; for 8 2 / this gives 4, not 0.25.
            var right = values.Pop();
            var left = values.Pop();

            // "%" takes the sign of the left operand, as in C#: -7 % 3 is -1.
            double result = token switch
            {
                "+" => left + right,
                "-" => left - right,
                "*" => left * right,
                "/" when right != 0 => left / right,
                "/" => throw new InvalidOperationException("Division by zero is not allowed."),
                "%" when right != 0 => left % right,
                "%" => throw new InvalidOperationException("Modulo by zero is not allowed."),
                "^" => Math.Pow(left, right),
                _ => throw new InvalidOperationException($"Unsupported operator '{token}'.")
            };

            values.Push(result);
        }

        // Leftover values mean operands were never joined, as in "2 3"; none at all happens for
        // "()".
        if (values.Count != 1)
        {
            throw new InvalidOperationException("The expression could not be evaluated.");
        }

        return values.Pop();
    }

    private static void EnsureOperandCount(Stack<double> values, int requiredCount)
    {
        if (values.Count < requiredCount)
        {
            throw new InvalidOperationException("The expression is incomplete.");
        }
    }
}
