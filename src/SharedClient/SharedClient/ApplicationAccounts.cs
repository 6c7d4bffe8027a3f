/*
 * Bindable model tying an application id and account name to a user name; DataLayer stores it as a
 * SQLite table and caches instances for bound views.
 */
using CoreBase;
using System;
using PCLWebAPI;
using Autofac;
using SharedClient;
using Plugin.Connectivity;

namespace SharedClient
{
	public class ApplicationAccounts:ViewModelBase
	{
		private string applicationId;
        private string accountName;
        private string userName;
        public string ApplicationId
        {
            // The name passed to OnPropertyChanged must match the property name exactly, or bound
            // views will not refresh.
            set { applicationId = value;
                OnPropertyChanged("ApplicationId");
            }
            get { return applicationId; }
        }
        public string AccountName
        {
            set
            {
                accountName = value;
                OnPropertyChanged("AccountName");
            }
            get { return accountName; }
        }
        public string UserName
        {
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
            get { return userName; }
        }
    }
}
