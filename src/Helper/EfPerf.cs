/*
 * Two helpers over the shared My.Entities context. Tracked<T> lists entities of one type already
 * held by the context without a database query. NoAutoDetect switches off automatic change
 * detection for the span of a using block and restores the earlier setting on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace QuateFen.Helper
{
    
    public static class EfPerf
    {
        
        /// <summary>
        /// Reads the ObjectStateManager directly. Deleted and detached entities are left out, and
        /// relationship entries are skipped because they carry no entity object. A null context
        /// gives an empty list.
        /// </summary>
        public static List<T> Tracked<T>() where T : class
        {
            var result = new List<T>();
            DbContext ctx = My.Entities;
            if (ctx == null) return result;
            var objCtx = ((IObjectContextAdapter)ctx).ObjectContext;

            foreach (System.Data.Entity.Core.Objects.ObjectStateEntry e in
                     objCtx.ObjectStateManager.GetObjectStateEntries(
                         System.Data.Entity.EntityState.Added |
                         System.Data.Entity.EntityState.Modified |
                         System.Data.Entity.EntityState.Unchanged))
            {
                if (e.IsRelationship) continue;
                T ent = e.Entity as T;
                if (ent != null) result.Add(ent);
            }
            return result;
        }

        
        public sealed class NoAutoDetect : IDisposable
        {
            private readonly DbContext _ctx;
            private readonly bool _previous;

            /// <summary>
            /// Captures My.Entities at construction, so Dispose restores the same context even if
            /// My.Entities is replaced meanwhile.
            /// </summary>
            public NoAutoDetect() : this(My.Entities) { }
            public NoAutoDetect(DbContext ctx)
            {
                _ctx = ctx;
                if (_ctx == null) return;
                // Saving the prior value lets blocks nest: an inner block restores false and the
                // outermost restores the original true.
                _previous = _ctx.Configuration.AutoDetectChangesEnabled;
                _ctx.Configuration.AutoDetectChangesEnabled = false;
            }

            public void Dispose()
            {
                try { if (_ctx != null) _ctx.Configuration.AutoDetectChangesEnabled = _previous; }
                catch (Exception) { }
            }
        }
    }
}
