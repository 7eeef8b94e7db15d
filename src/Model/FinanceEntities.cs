using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    // Tables of MatrixEntities that no screen reads or writes yet: each holds only its key.
    public class Loan { [Key] public int ID { get; set; } }
    public class LoanInstallment { [Key] public int ID { get; set; } }
    public class BankAccount { [Key] public int ID { get; set; } }
    public class BankDeposit { [Key] public int ID { get; set; } }
    public class BankPull { [Key] public int ID { get; set; } }
    public class BillSuplierReturns { [Key] public int ID { get; set; } }
}
