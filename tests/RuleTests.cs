/*
 * Database-free checks of the rules the jobs rely on: table names found through inheritance,
 * ordinal date comparison, Dynamic LINQ parsing of the filter text, conversion of SQL-like filters
 * to predicates, and parse errors on unknown members.
 */
using System;
using System.Linq.Dynamic.Core.Exceptions;
using Example;
using ProjectManager.Cmn;
using ProjectManagerCodeFirst;
using Tools.Cmn;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Carries no Table attribute of its own, so the lookup must climb to Task.
        /// </summary>
        class LateTask : Task
        {
        }

        [Fact]
        public void BaseTableNameComesFromTheNearestTaggedType()
        {
            Assert.Equal("pm.Task", EntityBase.GetBaseTableName(typeof(LateTask)));
            Assert.Null(EntityBase.GetBaseTableName(typeof(object)));
        }

        [Fact]
        public void GreaterComparesDatesByText()
        {
            Assert.True("1390/10/01".Greater("1390/09/05"));
            Assert.False("1390/09/05".Greater("1390/09/05"));
        }

        [Fact]
        public void MainsFilterTextParsesAgainstTask()
        {
            // The same filter text Main uses; Test returns an expression, compiled here into a
            // delegate.
            var filter = TestDynamicClass.Test<Task>("(((FromUser <> 261) and (FromUser <> 99)) and (RequesterCorp <> 24)) and (RequesterCorp = 16)").Compile();
            Assert.True(filter(new Task { FromUser = 1, RequesterCorp = 16 }));
            Assert.False(filter(new Task { FromUser = 99, RequesterCorp = 16 }));
        }

        [Fact]
        public void SqlLikeFilterBecomesAPredicate()
        {
            // "is" works as equality and "is not" as inequality, so FromUser 99 or another date
            // fails.
            var keep = TestDynamicClass.FilterStrToPredicate<Task>(new EntityList(), "ActualBeginDate is '1390/01/01' and FromUser is not 99");
            Assert.True(keep(new Task { ActualBeginDate = "1390/01/01", FromUser = 5 }));
            Assert.False(keep(new Task { ActualBeginDate = "1390/01/01", FromUser = 99 }));
            Assert.False(keep(new Task { ActualBeginDate = "1390/02/01", FromUser = 5 }));
            // Quoted text containing "is not" must stay a literal, so the value still matches
            // itself.
            keep = TestDynamicClass.FilterStrToPredicate<Task>(new EntityList(), "ActualBeginDate is 'this is not it'");
            Assert.True(keep(new Task { ActualBeginDate = "this is not it" }));
        }

        [Fact]
        public void FilterNamingNoMemberThrows()
        {
            Assert.Contains("FromUsr", Assert.Throws<ParseException>(() => TestDynamicClass.Test<Task>("FromUsr <> 261")).Message);
            // Owner belongs to Vacation, not Task, so parsing fails.
            Assert.Throws<ParseException>(() => TestDynamicClass.FilterStrToPredicate<Task>(new EntityList(), "Owner is 1"));
        }
    }
}
