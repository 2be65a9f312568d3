/*
 * Builds an Entity Framework model by reflection over the loaded ProjectManager.Cmn assembly and
 * connects through the configured "MyContext" connection string. Model building registers each
 * table-attributed type whose base table name is usable and ignores every other exported type of
 * that assembly. It then ignores a few named types and maps each type to its base table name.
 * Properties are kept or dropped by their column attributes, and keys come from attributes except
 * for four explicitly keyed types.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Reflection;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Data.Entity.ModelConfiguration.Configuration.Properties.Primitive;
using System.Data.Entity.ModelConfiguration.Configuration.Types;
using System.Data.SqlClient;
using ProjectManager.Cmn;
using Tools.Cmn;
using Tools.ThinCmn;

namespace DAL
{
    public class MyContext : DbContext
    {
        public DbSet<T> GetDbSet<T>() where T : class
        {
            return Set<T>();
        }

        /// <summary>
        /// Passing true gives the context ownership of the new SqlConnection, so disposing the
        /// context disposes it. A missing "MyContext" entry makes the indexer return null and the
        /// constructor throw.
        /// </summary>
        public MyContext() : base(new SqlConnection(ConfigurationManager.ConnectionStrings["MyContext"].ConnectionString), true)
        {
            var adapter = (IObjectContextAdapter)this;
            adapter.ObjectContext.ObjectMaterialized += (sender, e) =>
            {
                if (e.Entity is EntityBase)
                {
                    var entity = (EntityBase)e.Entity;
                }
            };
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            AddEntities(modelBuilder);
            Ignore(modelBuilder);
            modelBuilder.Types().Configure(entity => entity.ToTable(EntityBase.GetBaseTableName(entity.ClrType)));
            SetPrimaryKeys(modelBuilder);
        }

        private static void Test(DbModelBuilder modelBuilder)
        {
        }

        private static void SetPrimaryKeys(DbModelBuilder modelBuilder)
        {
            // CaseParamValue and CaseParam are excluded here because the lines below give them
            // composite keys. Every other property whose column attribute says primary key becomes
            // part of its type's key.
            modelBuilder.Properties().Where(p => !p.DeclaringType.Name.SameText("CaseParamValue")
                                                 && !p.DeclaringType.Name.SameText("CaseParam")
                                                 && (p.GetCustomAttribute<ColumnAttribute>() != null &&
                                                     p.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey)).
                Configure(p => p.IsKey());
            modelBuilder.Entity<CaseParamValue>().HasKey(p => new { p.Value, p.Version, p.CaseParam });
            modelBuilder.Entity<CaseParam>().HasKey(p => new { p.Id, p.Version });
            modelBuilder.Entity<ClassInfo>().HasKey(p => new { p.Id, p.Version });
            modelBuilder.Entity<ProjectManager.Cmn.MethodInfo>().HasKey(p => new { p.Id, p.Version, p.ClassInfo });
        }

        private void AddEntities(DbModelBuilder modelBuilder)
        {
            var entityMethod = typeof(DbModelBuilder).GetMethod("Entity");
            var entityTypes = new List<Type>();
            var toIgnore = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetSimpleName().SameText("ProjectManager.Cmn")).ToList())
            {
                var tablesOfAssembly = assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(TableAttribute), false).Any());
                foreach (var type in tablesOfAssembly)
                {
                    // A type is registered only if its base table name is non-empty, has no '('
                    // and is not "pm.common". Skipped types never reach entityTypes, so the loop
                    // below ignores them.
                    if (!EntityBase.GetBaseTableName(type).IsNullOrEmpty()
                        && !EntityBase.GetBaseTableName(type).Contains('(')
                        && !EntityBase.GetBaseTableName(type).SameText("pm.common"))
                    {
                        entityTypes.Add(type);
                        entityMethod.MakeGenericMethod(type).Invoke(modelBuilder, new object[] { });
                    }
                }

                // entityTypes keeps growing across assemblies and is compared by full name. Any
                // exported type not registered so far, table or not, is ignored.
                foreach (var type in assembly.GetExportedTypes())
                {
                    if (!entityTypes.Any(t => t.FullName.SameText(type.FullName)))
                              toIgnore.Add(type);
                }
            }
            modelBuilder.Ignore(toIgnore);
        }

        private void Ignore(DbModelBuilder modelBuilder)
        {
            modelBuilder.Ignore<MobileDocument>();
            modelBuilder.Ignore<ReleaseVersionSHBTask>();
            modelBuilder.Ignore<MobileDocumentAssignment>();
            modelBuilder.Types().Configure(conf =>
            {
                // A property is kept only when it has a ColumnAttribute that is not DB-generated
                // or is a primary key, and that is not app-generated. For example, a non-key
                // column marked DB-generated is ignored. A property without the attribute is
                // ignored too, and the short-circuit skips the IsAppGenerated read, so no null is
                // dereferenced.
                conf.ClrType.GetProperties().Where(
                    p => !(p.GetCustomAttribute<ColumnAttribute>() != null && (!p.GetCustomAttribute<ColumnAttribute>().IsDBGenerated || p.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey))
                    || p.GetCustomAttribute<ColumnAttribute>().IsAppGenerated)
                    .ToList().ForEach(p => { conf.Ignore(p);  });
            });
        }
    }
}
