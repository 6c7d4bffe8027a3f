/*
 * SQLite row holding a user's account name with total and active balances and a payment mode; Id
 * auto-increments.
 */
using SQLite.Net.Attributes;

namespace SharedClient
{
    [Table("EWallet")]
	public class EWallet
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

        public string UserName { get; set; }

        public string AccountName { get; set; }

        public double TotalBalance { get; set; }

        public double ActiveBalance { get; set; }

        public PaymentModeType PaymentMode { get; set; }


    }
}
