using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Windows
{
    public class DataCenter
    {
        /// <summary>
        /// This property keeps one helper, while GetDbHelper builds a new one on every call.
        /// </summary>
        public DatabaseHelper DbHelper { get; } = new DatabaseHelper();

        public DatabaseHelper GetDbHelper()
        {
            return new DatabaseHelper();
        }

        public List<Customer> GetCustomersForNewCampaign()
        {
            using (var db = new MatrixEntities())
            {
                return db.Customers.Where(c => !c.Deleted).ToList();
            }
        }

        /// <summary>
        /// A customer is retried only if some log failed and no log ever succeeded; deleted
        /// customers are excluded.
        /// </summary>
        public List<Customer> GetFailedContacts()
        {
            using (var db = new MatrixEntities())
            {
                var successfulContactIds = db.WhatsAppCampaignLogs
                    .Where(log => log.WasSuccessful)
                    .Select(log => log.CustomerId)
                    .Distinct()
                    .ToList();

                var failedContactIds = db.WhatsAppCampaignLogs
                    .Where(log => !log.WasSuccessful)
                    .Select(log => log.CustomerId)
                    .Distinct()
                    .ToList();

                // Except is done in memory on the two id lists, then passed to the query as a
                // Contains filter.
                var contactsToRetryIds = failedContactIds.Except(successfulContactIds).ToList();

                return db.Customers
                    .Where(c => !c.Deleted && contactsToRetryIds.Contains(c.ID))
                    .ToList();
            }
        }

        public List<Customer> GetCustomersFromCustomList(string rawPhoneNumbers)
        {
            var customers = new List<Customer>();
            if (string.IsNullOrWhiteSpace(rawPhoneNumbers)) return customers;
            // One number per line; blank lines and repeats of the same trimmed text are dropped.
            var numbers = rawPhoneNumbers.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                          .Select(p => p.Trim()).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
            using (var db = new MatrixEntities())
            {
                foreach (var rawNumber in numbers)
                {
                    string cleanPhone = new string(rawNumber.Where(char.IsDigit).ToArray());
                    // Takes the first digit off long numbers starting with 2, e.g. "201012345678"
                    // (12 digits) becomes "01012345678".
                    if (cleanPhone.StartsWith("2") && cleanPhone.Length > 11)
                        cleanPhone = cleanPhone.Substring(1);
                    // Unknown numbers get a new customer saved at once, so the next call finds it
                    // instead of adding a duplicate.
                    var existingCustomer = db.Customers.FirstOrDefault(c => c.Numper_Phone == cleanPhone);
                    if (existingCustomer != null)
                        customers.Add(existingCustomer);
                    else
                    {
                        var newCustomer = new Customer
                        {
                            Name = "رقم مخصص (" + cleanPhone + ")",
                            Numper_Phone = cleanPhone
                        };
                        db.Customers.Add(newCustomer);
                        db.SaveChanges();
                        customers.Add(newCustomer);
                    }
                }
            }
            return customers;
        }

        public void LogCampaignResult(Customer customer, string phoneNumber, bool wasSuccessful, string message, string failureReason = "")
        {
            // A failure for a customer that was never saved is not logged.
            if (customer.ID == 0 && !wasSuccessful)
            {
                return;
            }
            using (var db = new MatrixEntities())
            {
                // Logs are written only for customers that still exist in the database.
                var customerExists = db.Customers.Find(customer.ID);
                if (customerExists == null)
                {
                    return;
                }

                if (wasSuccessful)
                {
                    // A success removes that customer's earlier failures, so they no longer appear
                    // in the retry list.
                    var oldFailures = db.WhatsAppCampaignLogs.Where(log => log.CustomerId == customer.ID && !log.WasSuccessful);
                    if (oldFailures.Any())
                    {
                        db.WhatsAppCampaignLogs.RemoveRange(oldFailures);
                    }
                }
                var newLog = new WhatsAppCampaignLog
                {
                    CustomerId = customer.ID,
                    Phone = phoneNumber,
                    SentDate = DateTime.Now,
                    WasSuccessful = wasSuccessful,
                    FailureReason = failureReason,
                    MessageSent = message
                };
                db.WhatsAppCampaignLogs.Add(newLog);
                db.SaveChanges();
            }
        }
    }
}
