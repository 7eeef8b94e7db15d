namespace QuateFen.Model
{
    // Each family keeps the same member order: bills of one kind are cast to another's enums.
    public enum OrderTypes { InPlace, Takeaway, Delivery }
    public enum OrderTypesSup { InPlace, Takeaway, Delivery }
    public enum OrderTypesPrice { InPlace, Takeaway, Delivery }
    public enum OrderTypesPuReturns { InPlace, Takeaway, Delivery }
    public enum OrderTypesSalesReturns { InPlace, Takeaway, Delivery }

    public enum BillState { Preparing, Delivering, Finished }
    public enum BillStateSup { Preparing, Delivering, Finished }
    public enum BillStatePrice { Preparing, Delivering, Finished }
    public enum BillStatePuReturns { Preparing, Delivering, Finished }
    public enum BillStateSalesReturns { Preparing, Delivering, Finished }

    public enum BillTypes { Cash, Postpay, Installment }
    public enum BillTypesSup { Cash, Postpay, Installment }
    public enum BillTypesPrice { Cash, Postpay, Installment }
    public enum BillTypesPuReturns { Cash, Postpay, Installment }
    public enum BillTypesSalesReturns { Cash, Postpay, Installment }

    public enum TableStatus { Unknown, Free, Busy, Dirty, Reserved }

    /// <summary>
    /// Stored as int in PermissionEntity.Field and matched by name in PermissionGate; listed in
    /// the order of PermissionEntity.Desp.
    /// </summary>
    public enum PermissionFields
    {
        Perm_Setting, Perm_MGroup, Perm_AddCust, Perm_Kcust, Perm_Mcust, Perm_AddSup, Perm_KSup, Perm_MSup,
        Perm_AddM, Perm_SarfRateb, Perm_MStuff, Perm_TracM, Perm_BillSales, Perm_BillPu, Perm_ReportShift,
        Perm_ReportCashDra, Perm_D_A_Sales, Perm_ReportRRased, Perm_Pu, Perm_AddUser, Perm_Expenses, Perm_Sales,
        Perm_DafterofToday, Perm_Stati, Perm_EditUser, Perm_recipy, Perm_TheMenu, Perm_Disc, Perm_Prod,
        Perm_Charts, Perm_ReturnSales, Perm_ReturnPu, Perm_Backup
    }
}
