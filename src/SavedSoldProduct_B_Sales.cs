/*
 * Holds one saved sale line: the product's identifier and name, quantity, unit price, two sold
 * totals, the save timestamp and a separate month date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen
{
    public class SavedSoldProduct_B_Sales
    {
        public int ID { get; set; }

        public int ProductID { get; set; }

        public string ProductName { get; set; }

        public decimal QuantitySold { get; set; }
        public decimal UnitPrice { get; set; }

        public decimal TotalSoldAmount { get; set; }
        public decimal TotalSoldValue { get; set; }
        public DateTime SavedDate { get; set; }

       
        public DateTime MonthD { get; set; }  
        
    }
}
