/*
 * Entity row for the Tabless table, storing an identity ID, a numeric Status and a Color string.
 * The unmapped StatusEnum reads the state from Color alone, and its setter writes Color and Status
 * together and raises OPC for itself and every property derived from it. IsBusy, IsFree, IsDirty
 * and StatusTextAr all read StatusEnum, so they follow Color, not Status.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Tabless")]
    public class Tables : NotifyBase
    {
        private int m_ID;
        /// <summary>
        /// Status is written by the StatusEnum setter but never read by its getter, so changing
        /// Status directly leaves StatusEnum as it was.
        /// </summary>
        private int m_Status;
        private string m_Color;

        /// <summary>
        /// The database generates ID on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get => m_ID; set=> SetWithNotif<int>(ref m_ID,value); }
        public int Status { get => m_Status; set=> SetWithNotif<int>(ref m_Status,value); }
        public string Color { get => m_Color; set=> SetWithNotif<string>(ref m_Color,value); }

        // ============ Enum mapping (non-mapped) over existing Status/Color ============
        [NotMapped]
        public TableStatus StatusEnum
        {
            get
            {
                // A null, empty or blank Color means Unknown.
                if (string.IsNullOrWhiteSpace(Color)) return TableStatus.Unknown;
                var c = Color.Trim();
                // Comparison ignores surrounding spaces and case, so " red " maps to Busy.
                if (string.Equals(c, "Green", System.StringComparison.OrdinalIgnoreCase)) return TableStatus.Free;
                if (string.Equals(c, "Red", System.StringComparison.OrdinalIgnoreCase)) return TableStatus.Busy;
                if (string.Equals(c, "Yellow", System.StringComparison.OrdinalIgnoreCase)) return TableStatus.Dirty;
                if (string.Equals(c, "Blue", System.StringComparison.OrdinalIgnoreCase)) return TableStatus.Reserved;
                return TableStatus.Unknown;
            }
            set
            {
                // Each known state pairs a color with a Status code: Free is Green and 1, Busy is
                // Red and 0, Dirty is Yellow and 3, Reserved is Blue and 4.
                switch (value)
                {
                    case TableStatus.Free:
                        Color = "Green"; Status = 1; break;
                    case TableStatus.Busy:
                        Color = "Red"; Status = 0; break;
                    case TableStatus.Dirty:
                        Color = "Yellow"; Status = 3; break;
                    case TableStatus.Reserved:
                        Color = "Blue";  Status = 4; break;
                    default:
                        // Any other value clears Color, so the getter then returns Unknown, and
                        // Status keeps its previous number.
                        Color = null; break;
                }
                // Assigning Color directly goes through SetWithNotif only; these OPC calls for the
                // derived properties happen only when StatusEnum is set.
                OPC(nameof(StatusEnum));
                OPC(nameof(StatusTextAr));
                OPC(nameof(IsBusy));
                OPC(nameof(IsFree));
                OPC(nameof(IsDirty));
            }
        }

        // Convenience booleans for bindings
        [NotMapped] public bool IsBusy  => StatusEnum == TableStatus.Busy;
        /// <summary>
        /// Derived from StatusEnum, and unmapped, so they are never stored.
        /// </summary>
        [NotMapped] public bool IsFree  => StatusEnum == TableStatus.Free;
        [NotMapped] public bool IsDirty => StatusEnum == TableStatus.Dirty;

        // Arabic friendly text (handy for UI)
        [NotMapped]
        public string StatusTextAr
        {
            // Unknown, including an unrecognized or empty Color, shows a dash.
            get
            {
                switch (StatusEnum)
                {
                    case TableStatus.Free:     return "متاحة";
                    case TableStatus.Busy:     return "مشغولة";
                    case TableStatus.Dirty:    return "للتنظيف";
                    case TableStatus.Reserved: return "محجوزة";
                    default:                   return "—";
                }
            }
        }
    }

}
