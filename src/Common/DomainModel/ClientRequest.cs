namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Request that a client sends to the SupportAssist service
    /// </summary>
    public class ClientRequest
    {
        /// <summary>
        /// The kind of work the service is asked to do
        /// </summary>
        public string RequestType { get; set; }
    }
}
