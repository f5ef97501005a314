/*
 * Turns an array expression and an index, or a left and right operand, into new expression
 * strings.
 */
namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal interface IMemberAccessExpressionBuilder
    {
        string MakeArrayElementAccessExpression(string arrayExpression, int index);
        string MakeMemberAccessExpression(string left, string right);
    }
}
