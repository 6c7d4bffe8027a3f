/*
 * SQLite table row for a note: its id, owner, amount, password, expiry, creation time, and when
 * and where it was consumed. Id auto-increments on insert.
 */
using System;
using SQLite.Net.Attributes;

namespace SharedClient
{
    [Table("ENotes")]
    public class ENotes
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string NoteId { get; set; }

        public string Owner { get; set; }

        public double Amount { get; set; }

        public DateTime ExpiryDate { get; set; }

        public string Password { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ConsumedDate { get; set; }
        public string ConsumedAt { get; set; }
    }
}
