/*
 * Attributes read by the mapping: Table gives an entity class its table name, and Column marks a
 * mapped property with its key and generation flags.
 */
using System;

namespace Tools.ThinCmn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsDBGenerated { get; set; }
        public bool IsAppGenerated { get; set; }
    }
}
