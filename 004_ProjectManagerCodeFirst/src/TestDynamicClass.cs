using System;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Linq.Dynamic;
using DynamicExpression = System.Linq.Dynamic.DynamicExpression;
using System.Text.RegularExpressions;
using Tools.Cmn;

namespace ProjectManagerCodeFirst
{
    public class TestDynamicClass
    {

        public static Predicate<T> FilterStrToPredicate<T>(IEntityList entityList, string filter)
            where T : EntityBase, new()
        {
            // Single quotes become double quotes, since Dynamic LINQ reads string literals in
            // double quotes.
            filter = filter.Replace('\'', '"');
            // "is not" is replaced before "is", otherwise the second pattern would turn "x is not
            // y" into "x = not y". Only words outside string literals (an even number of quotes
            // follows) are replaced.
            var regEx = new Regex(@"\s+[i|I][s|S]\s+[n|N][o|O][t|T]\s+(?=([^""]*""[^""]*"")*[^""]*$)");
            string filterRE = regEx.Replace(filter, " != ");//need for empty lookup
            regEx = new Regex(@"\s+[i|I][s|S]\s+(?=([^""]*""[^""]*"")*[^""]*$)");
            filterRE = regEx.Replace(filterRE, " = ");//need for empty lookup

            LambdaExpression lambdaExpression = entityList.GetLambdaExpression<T>(filterRE);

            Delegate lambdaExpressionDelegate = lambdaExpression.Compile();

            // The expression is compiled once here; each call of the predicate only invokes it,
            // through DynamicInvoke.
            return entity => (bool)lambdaExpressionDelegate.DynamicInvoke(entity);

        }


        public static Expression<Func<T, bool>> Test<T>(string predicate, params object[] values)
             where T : EntityBase, new()
        {
            // Any values are bound to @0, @1 and so on placeholders in the predicate text.
            return DynamicExpression.ParseLambda<T, bool>(predicate, values);
        }
    }
}
