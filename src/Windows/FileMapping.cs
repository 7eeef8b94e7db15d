using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;
using System.Data.SQLite;

namespace QuateFen.Windows
{
    public class FileMapping
    {
        /// <summary>
        /// Row key for a mapping from a source path to a destination path.
        /// </summary>
        public int Id { get; set; }
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
    }
}
