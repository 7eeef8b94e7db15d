/*
 * Groups bill items by the name of their target printer, and builds the named parameters for a
 * waiting-bill RDLC report sent to direct printing. AddToData fills a dictionary keyed by printer
 * name, and PrintData holds each printer's item list.
 */
using Microsoft.Reporting.WinForms;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Reports;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace QuateFen
{
    public class Printer
    {
        /// <summary>
        /// Maps a printer name to the items meant for it.
        /// </summary>
        public Dictionary<string, PrintData> PrintingData;

        public Printer()
        {
            PrintingData = new Dictionary<string, PrintData>();
        }

        /// <summary>
        /// Items with no printer are stamped with the name from a new PrinterSettings, which is the
        /// system default printer, so this changes the item passed in. A missing key yields a null
        /// Value from the default pair, which creates a new group; otherwise the item is appended
        /// to the existing group.
        /// </summary>
        public void AddToData(BillItem data)
        {
            if (data.Printer == null)
            {

                data.Printer = new PrinterSettings().PrinterName;
            }
            var p = PrintingData.FirstOrDefault(i => i.Key == data.Printer).Value;
            if (p == null)
            {
                p = new PrintData();
                p.AddItem(data);
                PrintingData.Add(data.Printer, p);
            }
            else
            {
                p.AddItem(data);
                PrintingData[data.Printer] = p;
            }
        }
        private void PrintMultiple(Model.Bill bill)
        {
        }

        /// <summary>
        /// Needs a saved profile; without one it shows a localized error and prints nothing. The
        /// bill must have a customer, since its name is read directly. Several parameters carry
        /// bill data under contact names: Cmp_City holds the total, To_Address the account
        /// username, To_Phone the discount to one decimal, and To_Email the bill id.
        /// </summary>
        private void PrintWaitingBill(Model.Bill CurrentBill, String notes)
        {
            var p = ProfileManagment.Load_My();
            if (p == null)
            {
                System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"),
                    Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            ReportParameter Cmp_Name = new ReportParameter("Cmp_Name", p.Name);
            ReportParameter ImagePath = new ReportParameter("ImagePath", "file:///" + p.ImagePath);
            ReportParameter Cmp_Address = new ReportParameter("Cmp_Address", p.Address);
            ReportParameter Cmp_City = new ReportParameter("Cmp_City", CurrentBill.TotalPrice.ToString());
            ReportParameter Cmp_Phone = new ReportParameter("Cmp_Phone", p.Phone);
            ReportParameter TaxNum = new ReportParameter("TaxNum", "");
            ReportParameter Date = new ReportParameter("Date", DateTime.Now.ToString());
            ReportParameter To_Name = new ReportParameter("To_Name", CurrentBill.Customer.Name.ToString());
            ReportParameter To_Address = new ReportParameter("To_Address", My.Account.Username.ToString());
            ReportParameter To_Phone = new ReportParameter("To_Phone", CurrentBill.Discount.ToString("F1"));
            ReportParameter To_Email = new ReportParameter("To_Email", CurrentBill.ID.ToString());
            ReportParameter Total = new ReportParameter("Total", "");
            ReportParameter Notes = new ReportParameter("Notes", notes);


            var param = new ReportParameter[]
            {
               Cmp_Name,ImagePath,Cmp_Address,Cmp_City,Cmp_Phone,TaxNum,Date,To_Name,To_Address,To_Phone,To_Email,Total,Notes
            };

            // The parameter names must match those declared in the report; the items are bound to
            // the report's "Sales" dataset.
            new RDCLDirectPrint("SalesWaiting2.rdlc", "Sales", CurrentBill.BillItems, param).Print();

        }
    }

    /// <summary>
    /// List of bill items collected for one printer.
    /// </summary>
    public class PrintData
    {
        public List<BillItem> data;
        public PrintData()
        {
            data = new List<BillItem>();
        }

        public void AddItem(BillItem item)
        {
            data.Add(item);
        }
    }
}
