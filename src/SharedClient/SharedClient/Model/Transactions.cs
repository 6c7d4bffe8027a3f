/*
 * Describes one row of the SQLite table named Transaction: who sent a message under which
 * application and account, its status and time, and where it came from.
 */
namespace SharedClient
{
    using SQLite.Net.Attributes;
    using System;

    [Table("Transaction")]
    public class Transaction
    {

        /// <summary>
        /// SQLite assigns Id as each row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string UserName { get; set; }
        public string TransactionMessage { get; set; }
        public string AccountName { get; set; }
        public int Status { get; set; }
        public DateTime TransactionDate { get; set; }
        public double Lattitude { get; set; }
        public double Longitude { get; set; }
        public string IpAddress { get; set; }
    }

   
}
