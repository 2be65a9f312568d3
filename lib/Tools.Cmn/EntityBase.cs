using System;
using System.Linq.Expressions;
using Tools.ThinCmn;

namespace Tools.Cmn
{
    public abstract class EntityBase
    {
        [Column(IsPrimaryKey = true)]
        public int Id { get; set; }

        /// <summary>
        /// The Name of the TableAttribute on the type, or on its nearest base type that has one.
        /// </summary>
        public static string GetBaseTableName(Type type)
        {
            return ((TableAttribute)Attribute.GetCustomAttribute(type, typeof(TableAttribute)))?.Name;
        }
    }

    public interface IEntityList
    {
        LambdaExpression GetLambdaExpression<T>(string filter);
    }
}
