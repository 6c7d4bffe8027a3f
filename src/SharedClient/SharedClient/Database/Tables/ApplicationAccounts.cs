/*
 * SQLite table row linking an application id and description to a local account name and user
 * name; Id is auto-assigned on insert.
 */
using System;
using SQLite.Net.Attributes;

namespace SharedClient
{
    [Table("ApplicationAccounts")]
    public class ApplicationAccounts
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string ApplicationId { get; set; }

        public string UserName { get; set; }

        public string AccountName { get; set; }

        public string ApplicationDescription { get; set; }

    }
}
