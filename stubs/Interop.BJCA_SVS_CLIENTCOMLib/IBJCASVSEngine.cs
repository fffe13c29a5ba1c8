// Stand-in for the BJCA SVS client COM component: the engine interface.
namespace BJCA_SVS_CLIENTCOMLib
{
    public interface IBJCASVSEngine
    {
        int VerifySignedData(string base64Cert, string inData, string signValue);
    }
}
