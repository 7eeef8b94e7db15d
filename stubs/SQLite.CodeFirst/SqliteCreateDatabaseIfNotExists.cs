// Stand-in for the SQLite.CodeFirst package (not served here): only what MatrixEntities calls.
// It writes the SQLite schema from the context's store model when the database has no tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// Creates the SQLite schema on first use. InitializeDatabase opens the context's connection if
    /// it is closed, and when sqlite_master lists no user table, it runs SchemaScript's CREATE
    /// TABLE statements, read from EF's store model, in one transaction; it then calls Seed and
    /// saves.
    /// </summary>
    public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext>
        where TContext : DbContext
    {
        /// <summary>
        /// modelBuilder is the context's own; the schema is read from the store model EF builds
        /// from it, once the context is initialised.
        /// </summary>
        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder)
        {
            // The builder is only checked for null and then dropped. The real package builds the
            // schema from this model builder, while this stub reads it from the context's store
            // model.
            if (modelBuilder == null) throw new ArgumentNullException(nameof(modelBuilder));
        }

        public virtual void InitializeDatabase(TContext context)
        {
            DbConnection connection = context.Database.Connection;
            bool opened = connection.State != ConnectionState.Open;
            if (opened) connection.Open();
            try
            {
                if (HasTables(connection)) return;
                MetadataWorkspace workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
                using (DbTransaction tx = connection.BeginTransaction())
                {
                    foreach (string statement in SchemaScript.Build(workspace))
                        Execute(connection, tx, statement);
                    tx.Commit();
                }
            }
            finally
            {
                if (opened) connection.Close();
            }
            Seed(context);
            context.SaveChanges();
        }

        protected virtual void Seed(TContext context) { }

        private static bool HasTables(DbConnection connection)
        {
            using (DbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%'";
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        private static void Execute(DbConnection connection, DbTransaction tx, string sql)
        {
            using (DbCommand cmd = connection.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// CREATE TABLE statements for every entity set of the store model: columns with their store
    /// types and nullability, the primary key (INTEGER PRIMARY KEY AUTOINCREMENT for a single
    /// store-generated integer key) and the foreign keys of the model's associations.
    /// </summary>
    internal static class SchemaScript
    {
        public static IEnumerable<string> Build(MetadataWorkspace workspace)
        {
            EntityContainer container = workspace.GetItems<EntityContainer>(DataSpace.SSpace).Single();
            Dictionary<EntityType, string> tables = container.EntitySets.ToDictionary(s => s.ElementType, TableName);

            var foreignKeys = new Dictionary<EntityType, List<string>>();
            foreach (AssociationSet set in container.AssociationSets)
            {
                ReferentialConstraint rc = set.ElementType.Constraint;
                if (rc == null) continue;
                var principal = (EntityType)((RefType)rc.FromRole.TypeUsage.EdmType).ElementType;
                var dependent = (EntityType)((RefType)rc.ToRole.TypeUsage.EdmType).ElementType;
                string fk = "FOREIGN KEY (" + Columns(rc.ToProperties) + ") REFERENCES " + Quote(tables[principal])
                    + " (" + Columns(rc.FromProperties) + ")";
                if (rc.FromRole.DeleteBehavior == OperationAction.Cascade) fk += " ON DELETE CASCADE";
                if (!foreignKeys.TryGetValue(dependent, out List<string> list)) foreignKeys[dependent] = list = new List<string>();
                list.Add(fk);
            }

            foreach (EntitySet set in container.EntitySets)
            {
                EntityType type = set.ElementType;
                var keys = type.KeyProperties;
                bool autoIncrement = keys.Count == 1
                    && keys[0].StoreGeneratedPattern == StoreGeneratedPattern.Identity
                    && IsInteger(keys[0].TypeName);

                var parts = new List<string>();
                foreach (EdmProperty p in type.Properties)
                {
                    if (autoIncrement && p == keys[0])
                        parts.Add(Quote(p.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT");
                    else
                        parts.Add(Quote(p.Name) + " " + p.TypeName + (p.Nullable ? "" : " NOT NULL"));
                }
                if (!autoIncrement && keys.Count > 0)
                    parts.Add("PRIMARY KEY (" + Columns(keys) + ")");
                if (foreignKeys.TryGetValue(type, out List<string> fks))
                    parts.AddRange(fks);

                yield return "CREATE TABLE " + Quote(tables[type]) + " (" + string.Join(", ", parts) + ")";
            }
        }

        private static string TableName(EntitySet set) => string.IsNullOrEmpty(set.Table) ? set.Name : set.Table;

        private static bool IsInteger(string storeType)
        {
            switch ((storeType ?? "").ToLowerInvariant())
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "int32": case "int64":
                    return true;
                default:
                    return false;
            }
        }

        private static string Columns(IEnumerable<EdmProperty> properties) => string.Join(", ", properties.Select(p => Quote(p.Name)));

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    }
}
