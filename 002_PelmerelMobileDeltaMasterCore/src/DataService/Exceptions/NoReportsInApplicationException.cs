/*
 * Web service exception that takes no arguments and always carries the message "Application has no
 * reports".
 */
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Exceptions {
    public class NoReportsInApplicationException : WebServiceException
    {
        public NoReportsInApplicationException() :
            base("Application has no reports")
        {

        }
    }
}
