using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Helper;
using QuateFen.Model;
using Xunit;

namespace QuateFen.Tests
{
    [Collection("QuateFen.db")]
    public class PeopleTests
    {
        private static Workers Worker(decimal salary, decimal[] rewards, decimal[] discounts, decimal[] borrows,
            decimal[] salesRatios, decimal[] repairRatios, int attended, int absent)
        {
            return new Workers
            {
                Name = "سامي",
                Code = "7",
                Salary = salary,
                DateAdd = DateTime.Today,
                DateSallary = DateTime.Today.AddMonths(1),
                Rewards = rewards.Select(a => new Reward { Amount = a, DateAdd = DateTime.Today }).ToList(),
                Discounts = discounts.Select(a => new Discount { Amount = a, DateAdd = DateTime.Today }).ToList(),
                Borrows = borrows.Select(a => new Borrow { Amount = a, DateAdd = DateTime.Today }).ToList(),
                SalesRatios = salesRatios.Select(a => new SalesRatio { Amount = a, DateAdd = DateTime.Today }).ToList(),
                RepairRatios = repairRatios.Select(a => new RepairRatio { Amount = a, DateAdd = DateTime.Today }).ToList(),
                TRWorkers = Enumerable.Range(1, attended).Select(d => new TRWorkers { DateAdd = DateTime.Today.AddDays(-d), Day = d }).ToList(),
                Absents = Enumerable.Range(1, absent).Select(d => new Absent { DateAdd = DateTime.Today.AddDays(-d), Day = d, Description = "" }).ToList(),
            };
        }

        [Fact]
        public void RemainSalary_AddsRatiosAndRewards_AndTakesOffDiscountsAndBorrows()
        {
            var w = Worker(3000m, new[] { 60m, 40m }, new[] { 150m }, new[] { 250m, 150m }, new[] { 200m }, new[] { 50m }, 0, 0);
            Assert.Equal(100m, w.totalRewards);
            Assert.Equal(400m, w.totalBorrows);
            Assert.Equal(2800m, w.remainSalary);

            // Borrows above what is left make the net negative; Stuff refuses to pay that out.
            w.Borrows.Add(new Borrow { Amount = 3000m });
            Assert.Equal(-200m, w.remainSalary);

            // A worker whose period rows were never loaded is owed the bare salary.
            Assert.Equal(1500m, new Workers { Salary = 1500m }.remainSalary);
        }

        [Fact]
        public void WorkingDays_CountAttendanceRows_AndDaysNeedBothLists()
        {
            var w = Worker(0m, new decimal[0], new decimal[0], new decimal[0], new decimal[0], new decimal[0], 20, 3);
            Assert.Equal(20, w.workingDays);
            Assert.Equal(3, w.absentDays);
            Assert.Equal(23, w.days);

            w.Absents = null;
            Assert.Equal(20, w.workingDays);
            Assert.Equal(0, w.absentDays);
            Assert.Equal(0, w.days);
        }

        /// <summary>
        /// Stuff reads the rules off workers loaded into the shared context, and pays a salary by
        /// clearing the worker's period lists and saving: the rows stay, no longer the worker's.
        /// </summary>
        [SqliteFact]
        public void SavedWorker_IsReadBackWithItsPeriod_AndClearingThePeriodLeavesTheBareSalary()
        {
            int id;
            using (var db = new MatrixEntities())
            {
                var w = Worker(2000m, new[] { 100m }, new[] { 50m }, new[] { 300m }, new decimal[0], new decimal[0], 4, 1);
                db.Workerss.Add(w);
                db.SaveChanges();
                id = w.ID;
            }

            int rewardRows;
            using (var db = new MatrixEntities())
            {
                Workers w = db.Workerss.Single(x => x.ID == id);
                Assert.Equal(1750m, w.remainSalary);
                Assert.Equal(4, w.workingDays);
                Assert.Equal(1, w.absentDays);

                rewardRows = db.Rewards.Count();
                w.Rewards.Clear();
                w.Discounts.Clear();
                w.Borrows.Clear();
                w.TRWorkers.Clear();
                w.Absents.Clear();
                db.SaveChanges();
            }

            using (var db = new MatrixEntities())
            {
                Workers w = db.Workerss.Single(x => x.ID == id);
                Assert.Equal(2000m, w.remainSalary);
                Assert.Equal(0, w.workingDays);
                Assert.Equal(rewardRows, db.Rewards.Count());
            }
        }

        [Fact]
        public void CustomerWallet_Collecting_MovesADebtTowardsZero_AndTheTextFollowsTheSign()
        {
            // Negative: the customer owes the shop ("عليه"); positive: the shop owes the customer.
            var cust = new Customer { InitialWallet = -100m, CurrentWallet = -100m };
            Assert.True(cust.DoesCustomerOweStore);
            Assert.Equal(100m, cust.ToStore);
            Assert.Equal("100.00 عليه", cust.CurrentWalletRep);

            cust.CurrentWallet += 30m;    // CollectPayment: a collection
            Assert.Equal("70.00 عليه", cust.CurrentWalletRep);
            cust.CurrentWallet += 70m;
            Assert.True(cust.IsCustomerNeutral);
            Assert.Equal("صافى", cust.CurrentWalletRep);
            cust.CurrentWallet -= -12.345m;    // kept to two decimals, half to even
            Assert.Equal(12.34m, cust.CurrentWallet);
            Assert.True(cust.DoesStoreOweCustomer);
            Assert.Equal("12.34 له", cust.CurrentWalletRep);
        }

        [Fact]
        public void CustomerWallet_Change_IsToldToTheBalanceFlags()
        {
            var cust = new Customer();
            var told = new List<string>();
            cust.PropertyChanged += (s, e) => told.Add(e.PropertyName);

            cust.CurrentWallet = -5m;
            Assert.Contains("ToStore", told);
            Assert.Contains("DoesCustomerOweStore", told);

            told.Clear();
            cust.InitialWallet = 5m;
            Assert.Contains("CurrentWallet", told);
        }

        /// <summary>
        /// Only IsAdmin runs under Mono: RequirePositiveAmount and RequireWithinBalance name
        /// MessageBox.Show in their bodies, so Mono cannot compile them at all, on the path that
        /// lets an amount through as on the one that refuses it.
        /// </summary>
        [Fact]
        public void PayoutGuard_OnlyTheManagerRole_MayOverdrawABalance()
        {
            var saved = My.Account;
            try
            {
                My.Account = new Accountant { TypeU = "مدير" };
                Assert.True(PayoutGuard.IsAdmin());
                // Unlike PermissionGate, the guard does not take "Admin" for a manager.
                My.Account = new Accountant { TypeU = "Admin" };
                Assert.False(PayoutGuard.IsAdmin());
                My.Account = new Accountant { TypeU = "كاشير" };
                Assert.False(PayoutGuard.IsAdmin());
                My.Account = null;
                Assert.False(PayoutGuard.IsAdmin());
            }
            finally { My.Account = saved; }
        }
    }
}
