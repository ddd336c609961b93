namespace Pelmerel.Mobile.Commons.Core.Net
{
	/// <summary>
	/// Any HTTP call error will be mapped to this class.
	/// </summary>
	public class ServerError
    {
        /// <summary>
        /// A plain data holder; ServerException reads all three fields when building its message.
        /// </summary>
        public int Code { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
	}
}
