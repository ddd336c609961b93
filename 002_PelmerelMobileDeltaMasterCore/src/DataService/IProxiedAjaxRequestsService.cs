/*
 * Forwards raw requests and returns the unprocessed HttpResponseMessage; the arguments are a
 * NameValueCollectionCore, so a name may repeat.
 */
using System.Net.Http;
using System.Threading.Tasks;

using Pelmerel.Mobile.DeltaMaster.Core.Common.Collections;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
  public interface IProxiedAjaxRequestsService
  {
    Task<HttpResponseMessage> GenericAjaxCallBase(string relativeUrl, string httpMethod, byte[] postData, NameValueCollectionCore arguments);
    Task<HttpResponseMessage> CallWebServiceBaseAsync(string method, byte[] postData);
  }
}
