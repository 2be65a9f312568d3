// Stand-in for the old System.Linq.Dynamic package, which is not served: the one member that the
// project calls, handed on to the parser of the served System.Linq.Dynamic.Core.
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace System.Linq.Dynamic
{
    public static class DynamicExpression
    {
        public static Expression<Func<T, S>> ParseLambda<T, S>(string expression, params object[] values)
        {
            return DynamicExpressionParser.ParseLambda<T, S>(ParsingConfig.Default, false, expression, values);
        }
    }
}
