// Stand-in for the interface IAppServer of the outside COM type library "Midas", whose interop
// assembly no registry serves. It holds only the members that KAcPrere implements, so the
// library builds here; it is not the type library itself.
namespace Midas
{
    /// <summary>
    /// The application server calls that KAcPrere forwards to the WCF service.
    /// </summary>
    public interface IAppServer
    {
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);
        object AS_DataRequest(string ProviderName, object Data);
        object AS_GetProviderNames();
        object AS_GetParams(string ProviderName, ref object OwnerData);
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    }
}
