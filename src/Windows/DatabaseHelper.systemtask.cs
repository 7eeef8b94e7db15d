using System.Data.SQLite;
using QuateFen.Model;
using System.Windows;
namespace QuateFen.Windows
{
    public partial class
        DatabaseHelper
    {
        public partial class SystemTask
        {
        }
    }
}
