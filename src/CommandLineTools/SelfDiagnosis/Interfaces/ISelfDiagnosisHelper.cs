namespace Torritix.SupportAssist.Client.SelfDiagnosis.Interfaces
{
    /// <summary>
    /// Interface to define self diagnosis helper properties
    /// </summary>
    public interface ISelfDiagnosisHelper
    {
        /// <summary>
        /// mehtod to perform self diagnosis tests
        /// </summary>
        void StartDiagnosis();
        /// <summary>
        /// Returns the raw JSON response, or an empty string once retries run out.
        /// </summary>
        string GetSelfDiagnosisResults();
    }
}
