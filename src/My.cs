using QuateFen.Model;

namespace QuateFen
{
    /// <summary>
    /// The program's session state: the shared context, the signed-in account and its open shift,
    /// the shop's settings row, and the chosen language and theme.
    /// </summary>
    public static class My
    {
        private static MatrixEntities _entities;

        /// <summary>
        /// The one context every window shares; created on first use, so QuateFen.db is opened
        /// only when something needs it.
        /// </summary>
        public static MatrixEntities Entities
        {
            get { return _entities ?? (_entities = new MatrixEntities()); }
            set { _entities = value; }
        }

        public static Accountant Account { get; set; }
        public static Shift CurrentShift { get; set; }
        public static Config Config { get; set; }
        public static string UserName { get; set; }
        public static string MyLanguage { get; set; } = "ar-EG";
        /// <summary>0 light, 1 dark.</summary>
        public static byte Theme { get; set; }
    }
}
