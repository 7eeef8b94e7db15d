/*
 * Caches Entity Framework's compiled model as an EDMX file per build and checks whether the SQLite
 * database already has tables. The cache file is named after the running assembly's module version
 * id, so a new build never reads a model saved by an older one. TrySaveEdmxBytes writes the file
 * once per build and removes other builds' files. TryLoad returns null whenever no usable file
 * exists.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Reflection;
using System.Xml;
using QuateFen.Model;

namespace QuateFen.Helper
{
    
    public static class EfModelCache
    {
        private static string CacheDir
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    "QuateFen", "ModelCache");
            }
        }

        private static string CachePathFor(Assembly asm)
        {
            // The module version id is a new GUID for every compilation, so the cache is
            // invalidated by any rebuild. "N" format gives 32 hex digits with no dashes, e.g. a
            // file name of 32 hex characters followed by ".edmx".
            Guid mvid = asm.ManifestModule.ModuleVersionId;
            return Path.Combine(CacheDir, mvid.ToString("N") + ".edmx");
        }

        
        /// <summary>
        /// Returns true only when the database file exists in the current directory and contains
        /// the Accountants table. Open or query failures count as no schema rather than throwing.
        /// </summary>
        public static bool DbFileHasSchema()
        {
            try
            {
                string dbFile = Path.Combine(Environment.CurrentDirectory, "QuateFen.db");
                if (!File.Exists(dbFile)) return false;
                using (System.Data.SQLite.SQLiteConnection conn =
                       new System.Data.SQLite.SQLiteConnection("Data Source=QuateFen.db;"))
                {
                    conn.Open();
                    using (System.Data.SQLite.SQLiteCommand c = conn.CreateCommand())
                    {
                        c.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='Accountants' LIMIT 1";
                        // ExecuteScalar yields null when the query returns no row, so a non-null
                        // result means the table is present.
                        return c.ExecuteScalar() != null;
                    }
                }
            }
            catch (Exception) { return false; }
        }

        
        /// <summary>
        /// Returns null when there is no file for this exact build or when reading it throws. A
        /// non-null result is a compiled model read straight from the EDMX.
        /// </summary>
        public static DbCompiledModel TryLoad()
        {
            try
            {
                string path = CachePathFor(Assembly.GetExecutingAssembly());
                if (!File.Exists(path)) return null;
                using (XmlReader xr = XmlReader.Create(path))
                    return EdmxReader.Read(xr, null);
            }
            catch (Exception) { return null; }
        }

        
        public static void TrySaveEdmxBytes(byte[] edmxUtf8Bytes)
        {
            try
            {
                Directory.CreateDirectory(CacheDir);
                string path = CachePathFor(Assembly.GetExecutingAssembly());
                if (File.Exists(path)) return; // ملف المطابق كاف — لا نكتب فوقه أبداً
                // الكتابة أولاً في ملف مؤقت ثم نسخه فوق الملف النهائي.
                string tmp = path + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmp";
                File.WriteAllBytes(tmp, edmxUtf8Bytes);
                File.Copy(tmp, path, true);
                try { File.Delete(tmp); } catch { }
                // Runs only after this build's file is in place, deleting every other .edmx in the
                // folder. Each deletion failure is ignored individually, so one locked file does
                // not stop the rest.
                CleanupOtherBuilds(path);
            }
            catch (Exception) { }
        }

        private static void CleanupOtherBuilds(string keep)
        {
            try
            {
                foreach (string f in Directory.GetFiles(CacheDir, "*.edmx"))
                    if (!string.Equals(f, keep, StringComparison.OrdinalIgnoreCase))
                        try { File.Delete(f); } catch { }
            }
            catch { }
        }
    }
}
